/*
 * Checks a scanned item against a supplier and builds a totals footer for return order lists.
 * ValidateSupByOneMulti turns the request's item code into a plain item number, using the
 * fresh-item prefix when it applies. It then runs the head-office or store supplier check,
 * depending on the purchase settings. It returns a SQL condition fragment that callers can append
 * to a query. GetOrderFooterDTO always returns a single "合计" row with the summed sheet amount.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 退货单服务层
    /// </summary>
    public partial class ROAppService
    {


        #region 查询处理

        #region 供应商商品校验扩展
        /// <summary>
        /// 供应商商品校验扩展
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        public string ValidateSupByOneMulti(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // The item code comes in as a dynamic token and is converted to a string, then
            // GetScanDetailBefore may replace it before any checks run.
            dynamic popItem = ((dynamic)dicQueryParams["itemNo"]).ToObject<string>();
            popItem = GetScanDetailBefore(dicQueryParams, popItem, curOperId, curBranchNo);
            string freshItemSet = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);

            string freshNo = "";
            bool isFreshItem = false;
            bool stopEmptyBarcode = false;
            decimal sumDetailAmt = 0;
            decimal sumPreferAmt = 0;

            // Fresh parsing runs only when the configured prefix is non-empty and the code starts
            // with it, and the code is replaced only if FreshItemParse reports a fresh item.
            if (!String.IsNullOrEmpty(freshItemSet) && popItem.StartsWith(freshItemSet))
            {
                FreshItemParse(freshItemSet, popItem.Trim(), out freshNo, out isFreshItem, out stopEmptyBarcode, out sumDetailAmt, out sumPreferAmt);
                if (isFreshItem)
                {
                    popItem = freshNo;
                }
            }

            string items = popItem;
            string message = "";

            string supplyNo = "";
            if (dicQueryParams.ContainsKey("supplyNo"))
            {
                supplyNo = Convert.ToString(dicQueryParams["supplyNo"]);
            }

            // The head-office check takes priority over the store check. If neither is enabled, no
            // check runs and the result is " and 1=1 ".
            if (_poSetSrv.UseMainSupplyHead())
            {
                //总部
                if (!ValidateMainSupplyHead(supplyNo, items, ref message)) return " and 1=2 "; ;
            }
            else if (_poSetSrv.UseMainSupplyBranch())
            {
                //门店
                string mainShopNo = "";
                // The store number is optional, so a missing key passes an empty string to the
                // store check.
                if (dicQueryParams.ContainsKey("branchNo"))
                {
                    mainShopNo = SIConverter.TryStr(dicQueryParams["branchNo"]);
                }

                if (!ValidateMainSupplyBranch(mainShopNo, supplyNo, items, ref message)) return " and 1=2 ";
            }

            return " and 1=1 ";
        }
        #endregion 供应商商品校验扩展

        /// <summary>
        /// EvmetorMVC专用
        /// headFooterDTO
        /// </summary>
        /// <param name="orders"></param>
        /// <returns></returns>
        public List<ROOrderDTO> GetOrderFooterDTO(List<ROOrderDTO> orders)
        {
            List<ROOrderDTO> arrheadFooterDTO = new List<ROOrderDTO>();

            if (orders != null && orders.Count > 0)
            {
                decimal? sheet_amt = 0;
                foreach (var d in orders)
                {
                    // A null amount counts as zero. For example, 10, null and 5.5 sum to 15.5.
                    sheet_amt += d.sheet_amt ?? 0;
                }

                ROOrderDTO orderHisDTOFooter = new ROOrderDTO()
                {
                    sheet_no = "合计",
                    sheet_amt = sheet_amt
                };

                arrheadFooterDTO.Add(orderHisDTOFooter);
            }


            // A null or empty input still gets one footer row, with no amount set.
            if (arrheadFooterDTO.Count == 0)
            {
                ROOrderDTO orderHisDTOFooter = new ROOrderDTO()
                {
                    sheet_no = "合计"
                };

                arrheadFooterDTO.Add(orderHisDTOFooter);
            }
            return arrheadFooterDTO;
        }
        #endregion

    }
}
