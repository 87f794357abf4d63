/*
 * Fills the stock figures on one reference row: stock_qty from the dBranchNo branch, other_stock
 * from branchNo only under the head-office test, and, for other-store lookups, StoreStock without
 * the dBranchNo branch.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 标题：出库单应用层服务类（自动生成代码）
    /// 功能：出库单应用层服务类
    /// 日期：20150624
    /// </summary>
    public partial class DOAppService
    {
        #region 更新审核关联数据（重写）
        /// <summary>
        /// 更新审核关联数据（重写）
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Missing keys give empty branch codes, which are passed to getBranchStockQty as they
            // are.
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            dynamic dbranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            obj.stock_qty = this.getBranchStockQty(obj.item_no, dbranchNo);
            // loginBranchNo needs at least four characters; a "0000" prefix there, a branchNo of
            // exactly "0000", or the Show_Othor_Stock setting unlocks other_stock.
            var isHeadBranch = loginBranchNo.Substring(0, 4) == "0000" || branchNo == "0000" || _sysSetSrv.ShowSysVarId("Show_Othor_Stock");
            if (isHeadBranch)
            {
                obj.other_stock = this.getBranchStockQty(obj.item_no, branchNo);
            }
            else
            {
                obj.other_stock = 0;
            }
            // An empty dBranchNo leaves StoreStock unfiltered.
            if (!string.IsNullOrWhiteSpace(dbranchNo) && obj.isOtherStore)
            {
                obj.StoreStock = obj.StoreStock.Where(m => m.branch_no != dbranchNo).ToList();
            }
        }
        #endregion
    }
}
