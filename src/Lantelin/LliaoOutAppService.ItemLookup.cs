/*
 * Resolves an entered or scanned item code into one fully priced item record for a stock location.
 * GetItems reads its options from queryParams, may unwrap a store-generated barcode through
 * FreshItemParse, and turns the code into an exact value or a LIKE pattern. It then runs the SQL
 * from GetItemsByBaseWhereSQL with @branchno and @itemno. Several matches return their count so
 * the caller can offer a choice. A single match is optionally checked against combine_sta and then
 * completed by GetItemsEx, which adds prices and names, converts the record, applies the
 * fresh-barcode values and refreshes it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 理货出
    /// </summary>
    public partial class LliaoOutAppService
    {
        /// <summary>
        /// 获取单品信息
        /// </summary>
        /// <returns>
        /// ret=1 获取成功
        /// ret>1 弹出单品详细选择
        /// ret=0 获取失败
        /// </returns>
        /// <remarks>
        /// 内调各配销存重写GetItemsByBaseWhereSQL
        /// </remarks>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out LliaoOutItemDTO itemDTO, ref string msg)
        {
            // itemDTO is an out parameter, so it is cleared first; every return of 0 or of a count
            // above one leaves it null.
            itemDTO = null;

            // beforeItemNo keeps the code as entered for the messages below, while itemNo may be
            // rewritten.
            string beforeItemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            var itemNo = beforeItemNo;

            var filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : "");


            string requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? queryParams["requirePlace"] : "");

            var discount = Convert.ToString(queryParams.ContainsKey("discount") ? queryParams["discount"] : "");

            bool isItemExactMatch = SIConverter.TryBool(queryParams.ContainsKey("isItemExactMatch") ? queryParams["isItemExactMatch"] : false);
            int popPageSizeSet = SIConverter.TryInt(queryParams.ContainsKey("popPageSizeSet") ? queryParams["popPageSizeSet"] : 200);
            #region 条码配置串

            // Codes beginning with this configured prefix, default "22", are treated as
            // store-generated barcodes that may embed an item code together with an amount or
            // weight.
            string confItemBarcodePrefix = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string item_barcode = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            if (!String.IsNullOrEmpty(confItemBarcodePrefix) && itemNo.StartsWith(confItemBarcodePrefix))
            {
                // itemNo is replaced only when FreshItemParse sets bFreshItem; the flags and
                // amounts it fills are passed on to GetItemsEx.
                this.FreshItemParse(confItemBarcodePrefix, itemNo.Trim(), ref item_barcode, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                if (bFreshItem)
                {
                    itemNo = item_barcode;
                }
            }
            #endregion

            // A non-empty 13-character code with no Chinese characters, the length of an EAN-13
            // barcode, is left unchanged for an exact match.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {

            }
            else
            {
                if (!isItemExactMatch)
                {
                    // Example: "6901234567" (10 characters) becomes "6901234567%", a prefix match,
                    // while "abc" becomes "%abc%". An empty code becomes "%%".
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }

            // These two are the only parameters sent with the SQL text returned by
            // GetItemsByBaseWhereSQL.
            var queryItemNoParam = new List<SqlParameter>
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo)
            };

            string sql = this.GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

            List<LliaoOutItemDTO> items = this.Repository.Database.SqlQuery<LliaoOutItemDTO>(sql, queryItemNoParam.ToArray()).ToList();

            // With several matches itemDTO stays null and the count is returned so the caller can
            // show the detail selection list.
            if (items.Count > 1)
            {
                return items.Count;
            }
            else
            {
                if(items.Count ==1 )
                {
                    if(!string.IsNullOrEmpty(filterItemNoType ))
                    {
                        // combine_sta is saved before filtering, so that if the single row is
                        // removed by filterItemNoType the message can still name the type the item
                        // actually has.
                        var combineSta = items[0].combine_sta;
                        items = items.Where(e => e.combine_sta == filterItemNoType).ToList();
                        if (items.Count == 0)
                        {
                            string itemNoTypeDesc = this.GetItemNoTypeDesc(combineSta);
                            msg = "该商品【" + beforeItemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                            return 0;
                        }
                    }
                }
                else if(items.Count == 0)
                {
                    msg = "该商品【" + beforeItemNo + "】不存在或者无效！";
                    return 0;
                }
                // Execution reaches this point only with exactly one remaining row.
                var first = items.First();
                itemDTO = this.GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, first, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
                return 1;
            }
        }

        private LliaoOutItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, LliaoOutItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            // Prices and names are filled on the queried row before conversion.
            // Convert2ItemDTO_New may return a different object, so the later steps use its
            // result, and that result is what the method returns.
            this.CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            this.CompleteProCodeName_new(itemDTO);
            itemDTO = this.Convert2ItemDTO_New(itemDTO);


            this.FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            this.RefreshItemDTO(itemDTO);
            return itemDTO;
        }



        private void CompletePriceInfo_new(LliaoOutItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");

            // Two price lookups are made for this one item at stockNo: type "3" supplies price and
            // valid_price, and type "2" supplies sale_price.
            var priceLst = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "3");

            var salePriceLst = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");      //提取零售价
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                item.valid_price = priceLst.First().price;
                // sale_price is set only when a type "3" price also exists. Without one, the item
                // keeps the prices that came back from the query.
                if (salePriceLst.Any())
                {
                    item.sale_price = salePriceLst.First().price;
                }
            }
        }
    }
}
