/*
 * Looks up one item for a stock location from the user's item text, optionally turning a
 * fresh-produce barcode into an item number, and fills an item DTO with price and fresh-item
 * details. GetItems decides between an exact match and a LIKE pattern, runs the SQL built by
 * GetItemsByBaseWhereSQL, and passes a single hit on to GetItemsEx. When there are several hits,
 * it returns only the count. CompletePriceInfo_new sets an item's prices from two price-type
 * lookups, and static delegates give short accessors and tests on import rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService

    {
        /// <summary>
        /// Returns the number of matching rows when there are several, with itemDTO left null, 0
        /// with msg set when nothing usable is found, and 1 when itemDTO has been built from the
        /// single match.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<String, Object> queryParams, string curOperId, string curBranchNo, out OOItemDTO itemDTO, ref string msg)
        {
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            // Keeps the text as the user typed it, so messages show it without the fresh-barcode
            // conversion or the added wildcards.
            string txtItemNo = itemNo;
            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");
            string itemNoTypeDesc;
            string requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");

            string discount = Convert.ToString(queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "");
            // When set, the item number is sent to the query unchanged, with no wildcards added.
            bool isPopUp = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            itemDTO = null;

            //是否生鲜条码  
            string pos_plu_freshno = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);// 生鲜条码前2位

            bool bStartWithFresh = false;
            string barcodeFresh = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            // A null or empty system value turns off fresh-barcode detection; otherwise a matching
            // prefix lets FreshItemParse swap in the decoded item number and report weight, amount
            // and quantity.
            if (!String.IsNullOrEmpty(pos_plu_freshno))
            {
                if (itemNo.StartsWith(pos_plu_freshno))
                {
                    // 如果是生鲜条码，则需要进行转换
                    FreshItemParse(pos_plu_freshno, itemNo.Trim(), ref barcodeFresh, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                    if (bFreshItem)
                    {
                        itemNo = barcodeFresh;
                    }
                    
                }
                
            }
            // A 13-character number is matched exactly. For example, "6901234567" (10 characters)
            // becomes "6901234567%", a prefix match, while "1234" or text with Chinese becomes
            // "%1234%", a contains match.
            if (string.IsNullOrEmpty(itemNo) || SIConverter.IsHasChinese(itemNo) || itemNo.Trim().Length != 13)
            {
                if (!isPopUp)
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10
                        && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }
            var queryParamss = new List<SqlParameter>()
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo)
            };
            string sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

            List<OOItemDTO> tmpLst = Repository.Database.SqlQuery<OOItemDTO>(sql, queryParamss.ToArray()).ToList();
            // Several hits are not resolved here, so the caller only receives the count.
            if (tmpLst.Count > 1)
            {
                return tmpLst.Count;
            }
            else if (tmpLst.Count == 1)
            {
                // The type filter is applied only to a single hit, and an item whose combine_sta
                // equals the filtered type is rejected with a message naming that type.
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // The match on the item type (combine_sta) is exact. An item of the filtered type is
                    // rejected with a message naming that type.
                    tmpLst = tmpLst.Where(s => s.combine_sta != filterItemNoType).ToList();
                    if (tmpLst.Count == 0)
                    {
                        itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + txtItemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }
            else if (tmpLst.Count == 0)
            {
                msg = "该商品【" + txtItemNo + "】不存在或者无效！";
                return 0;
            }

            // GetItemsEx receives the fresh-barcode results so it can use the parsed amount and
            // quantity.
            var item = tmpLst.First();
            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, item, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
            return 1;
        }


       




        /// <summary>
        /// Prices are set only when price type "3" returns a row. The sale price then comes from
        /// the first price type "2" row, if there is one, and otherwise both fields keep their
        /// earlier values.
        /// </summary>
        private void CompletePriceInfo_new(OOItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {

            var queryBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var queryPriceType = "3";
            var querySalePriceType = "2";
            List <PriceDTO> priceLst = getItemPriceBase(new List<string>(){ item.item_no }, stockNo,queryPriceType);
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, querySalePriceType);
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                var salePrice = salePriceLst.FirstOrDefault();
                if (salePrice != null)
                {
                    item.sale_price = salePrice.price;
                }
            }
            
        }

        #region 改写导入部分
        //////////导入中常用属性获取方法
        private static Func<t_im_sheet_detail, string> fSourceItemNo = e => e.item_no;
        private static Func<t_im_sheet_detail, string> fSourceItemNoEx = e => e.item_no;
        /// <summary>
        /// True when the row's real_qty is zero.
        /// </summary>
        private static Func<t_im_sheet_detail, bool> fSourceQty = x => x.real_qty == 0;
        private static Func<OODetailDTO, decimal?> fRowId = p => p.row_id;

        private static Func<InnerItemInfo, string> mRetItemNo = e => e.item_no;
        /// <summary>
        /// Accepts an item only if its sale_flag is not "2" and either item_stock or combine_sta is
        /// "1".
        /// </summary>
        private static Func<InnerItemInfo, bool> mRetIsItem = e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1");
       
        #endregion

        


        
    }
}
