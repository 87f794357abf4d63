/*
 * When the "check_aprove_goods" setting is on, looks for the given items on approved, unprocessed,
 * still-valid purchase sheets of the branch; on a match it narrows and converts the caller's list,
 * fills msg and returns false.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {
        /// <summary>
        /// 对比这次添加的商品是否之前有单据在制作
        /// </summary>
        /// <param name="itemnos">商品集合</param>
        /// <param name="branch_no">门店流水号</param>        
        /// <returns>有则返回false，否则返回true</returns>

        public bool CheckApproveGoods(ref List<POItemDTO> itemnos, string branch_no, ref string msg)
        {
            // Only the exact value "1" enables the check; the default "0" skips the query and
            // returns true.
            bool isApproveGoodsAlert = _sysSetSrv.GetSystemValByVarId("check_aprove_goods", "0", isCache: true).Equals("1");
            if (isApproveGoodsAlert)
            {
                var ItemNoArr = itemnos.Select(a => a.item_no).ToList();
                var valieTime = DateTime.Now;
                // A detail row counts only if its master sheet has approve_flag "1", order_status
                // "0", the same branch_no and valid_date not before now; item numbers are not
                // deduplicated.
                string[] ItemList = Repository.t_pm_sheet_detail
                    .Where
                    (
                        a => ItemNoArr.Contains(a.item_no) &&
                        Repository.t_pm_sheet_master.Where
                        (
                            b => b.sheet_no == a.sheet_no && b.approve_flag == "1" && b.order_status == "0" && b.branch_no == branch_no && b.valid_date >= valieTime
                        ).Count() > 0
                    )
                    .Select(a => a.item_no).ToList().ToArray();

                if (ItemList.ToList().Count > 0)
                {
                    // Through ref the caller keeps only the conflicting items: with A, B and C
                    // where only B is open, itemnos becomes [B].
                    itemnos = itemnos.Where(a => ItemList.ToList().Contains(a.item_no)).ToList();

                    itemnos = Convert2ItemDTO_New(itemnos);

                    string listStr = string.Join(",", ItemList);

                    msg = "商品编码为[" + listStr + "]检测到有已审核未处理的采购订单,是否允许重复？";
                    return false;

                }
            }
            // Reached when the check is off or nothing matched; itemnos and msg are left
            // unchanged.
            return true;

        }
    }
}
