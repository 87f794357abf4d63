/*
 * Builds an SQL condition fragment that decides whether a scanned item may be bought from the
 * given supplier, and builds a single totals row for a list of purchase orders. The scanned code
 * first passes through GetScanDetailBefore. If it starts with the configured fresh-item prefix, it
 * may be swapped for the code that FreshItemParse returns. It is then checked against the
 * head-office or branch main-supplier rule, whichever setting is on.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购业务
    /// </summary>
    public partial class POAppService

    {

        #region 变量取值

        /// <summary>
        /// 使用主供应商时采购查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        public string ValidateSupByOneMulti(Dictionary<string, dynamic> dicQueryParams, string curOperId, string curBranchNo)
        {
            // The "itemNo" key must be present, because the dictionary indexer throws when it is
            // missing.
            dynamic oitemNo = dicQueryParams["itemNo"].ToObject<string>();
            oitemNo = GetScanDetailBefore(dicQueryParams, oitemNo, curOperId, curBranchNo);

            string supplyNo, fre_item_no, targetPlu;
            bool isExits, flag;
            decimal minLossQty, lossRate;

            #region 生鲜商品
            //生鲜商品
            fre_item_no = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            targetPlu = "";
            isExits = false;
            flag = false;
            minLossQty = 0;
            lossRate = 0;

            // When the prefix setting is empty, the fresh-item step is skipped entirely. Otherwise
            // only codes that start with the prefix are parsed.
            if (!string.IsNullOrEmpty(fre_item_no)
                        && oitemNo.StartsWith(fre_item_no))
            {
                FreshItemParse(fre_item_no, oitemNo.Trim(), out targetPlu, out flag,
                    out isExits, out minLossQty, out lossRate);
                // Only a successful parse replaces the code. A failed parse leaves the scanned
                // code to be checked as it is.
                if (flag)
                {
                    oitemNo = targetPlu;
                }
            }
            #endregion



            #region 主供应商设置

            string itemNo = oitemNo;

            string filterItemNoType = "";

            // A missing supplier key becomes an empty string, which is then passed to the
            // validators.
            supplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";

            // The head-office rule takes precedence, and the branch rule is checked only when it
            // is off.
            if (_poSetSrv.UseMainSupplyHead())
            {
                if (!ValidateMainSupplyHead(supplyNo, itemNo, ref filterItemNoType))
                {
                    // Appended to a WHERE clause, this makes the query return no rows, while " and
                    // 1=1 " leaves the query unchanged.
                    return " and 1=2 ";
                }
            }
            else if (_poSetSrv.UseMainSupplyBranch())
            {
                // The branch number from the query is used as the stock number for the
                // branch-level check.
                string stockNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
                if (!ValidateMainSupplyBranch(stockNo, supplyNo, itemNo, ref filterItemNoType))
                {
                    return " and 1=2 ";
                }
            }
            #endregion

            return " and 1=1 ";
        }
        
        /// <summary>
        /// 获取采购单合计
        /// </summary>
        /// <param name="orders"></param>
        /// <returns></returns>
        public List<POOrderDTO> GetOrderFooterDTO(List<POOrderDTO> orders)
        {
            List<POOrderDTO> orderFoot = new List<POOrderDTO>();
            if (orders != null && orders.Count > 0)
            {
                decimal sheet_amt = 0m;
                foreach (POOrderDTO item in orders)
                {
                    // Null amounts count as zero, so amounts of 10, null and 5.5 give a total of
                    // 15.5.
                    sheet_amt += item.sheet_amt ?? 0;
                }
                POOrderDTO dr = new POOrderDTO();
                dr.sheet_no = "合计";
                dr.sheet_amt = sheet_amt;
                orderFoot.Add(dr);
            }
            // A null or empty list still yields one totals row, with sheet_amt left unset.
            if (orderFoot.Count == 0)
            {
                POOrderDTO dr = new POOrderDTO();
                dr.sheet_no = "合计";
                orderFoot.Add(dr);
            }
            return orderFoot;
        }

        /// <summary>
        /// 收货信息
        /// </summary>
        public class RefInfoDto
        {
            /// <summary>
            /// 收货数量
            /// </summary>
            public decimal? real_qty { get; set; }
            /// <summary>
            /// 收货价格
            /// </summary>
            public decimal? valid_price { get; set; }

            /// <summary>
            /// 收货日期
            /// </summary>
            public DateTime? work_date { get; set; }
        }
        #endregion
    }
}
