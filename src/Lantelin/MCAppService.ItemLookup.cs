/*
 * Looks up a single item for a stock location from a typed item number or a scanned code, and
 * returns it as an MCItemDTO. GetItems first lets FreshItemParse split any code that starts with
 * the configured fresh prefix. It then turns the number into an exact or LIKE pattern, runs the
 * SQL built by GetItemsByBaseWhereSQL, and hands a single match to GetItemsEx to finish. The two
 * Convert2ItemDTO_New overloads copy query rows into new DTOs, and CompletePriceInfo_new
 * overwrites an item's price and sale price from price lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using System.Data;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MCAppService
    { 


        /// <summary>
        /// Returns the row count when several rows match, 0 with msg set when nothing usable is
        /// found, and 1 with itemDTO filled when exactly one row is left; itemDTO stays null in the
        /// first two cases.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out MCItemDTO itemDTO, ref string msg)
        {
            // Missing keys fall back to an empty string, a page size of 200 and non-exact
            // matching; itemNo_b keeps the input as typed so the user messages show it.
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            string itemNo_b = itemNo;

            var filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : "");
            var requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? queryParams["requirePlace"] : "");
            var discount = Convert.ToString(queryParams.ContainsKey("discount") ? queryParams["discount"] : "");
            bool bIsExact = (queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false);
            int popPageSizeSet = (queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200);

            itemDTO = null;

            // When this setting comes back empty, the fresh-code branch below is skipped.
            var prefreshitemno = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22",true);

            string itemNoTrue = "";
            bool bFreshItem = false, bFreshWgt = false;
            decimal decFreshAmt = 0, decFreshQty = 0;
            if (!string.IsNullOrEmpty(prefreshitemno) && itemNo.StartsWith(prefreshitemno))
            {
                // On a recognised fresh code, the embedded item number replaces the scanned code,
                // and the weight flag, amount and quantity go on to GetItemsEx.
                FreshItemParse(prefreshitemno, itemNo.Trim(), out itemNoTrue, out bFreshItem, out bFreshWgt, out decFreshAmt, out decFreshQty);
                if (bFreshItem)
                {
                    itemNo = itemNoTrue;
                }
            }

            // A 13-character number with no Chinese characters is searched as is. Otherwise,
            // unless exact matching was asked for, a number of 10 or more characters becomes a
            // prefix pattern ("1234567890" gives "1234567890%"), and anything else becomes a
            // contains pattern ("abc" gives "%abc%", an empty number gives "%%").
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {
                //完全匹配
            }
            else
            {
                if (!bIsExact)
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo += "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }

            List<SqlParameter> sqlParams = new List<SqlParameter>()
            {
                 new SqlParameter("@branchno", stockNo)
                 ,new SqlParameter("@itemno", itemNo)
            };

            
            // The query text comes from GetItemsByBaseWhereSQL and runs with these two parameters;
            // result columns map by name onto MCItemDTO.
            string sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            var itemList = Repository.Database.SqlQuery<MCItemDTO>(
                sql,
                sqlParams.ToArray())
                .ToList();

             // Several matches are not resolved here; only the count goes back, so the caller has
             // to narrow the search.
             if (itemList.Count > 1)
            {
                    return itemList.Count;
            }
            else if (itemList.Count == 1)
            {
                // The stock type filter applies only to a single match; a mismatch ends the lookup
                // with a message naming the item and the type description and saying that type may
                // not take part in the business.
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    itemList = itemList.Where(e => SIConverter.TryStr(e.stock_type) == filterItemNoType).ToList();
                    if (itemList.Count == 0)
                    {
                        var itemTypeName = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo_b + "】属于【" + itemTypeName + "】,不允许" + itemTypeName + "发生业务！";
                        return 0;
                    }
                }

            }
            else if (itemList.Count == 0)
            {
                // The message says the item does not exist or is invalid.
                msg = "该商品【" + itemNo_b + "】不存在或者无效！";
                return 0;
            }

            MCItemDTO item = itemList.First();

            // Exactly one row is left here, and GetItemsEx turns it into the returned DTO together
            // with the discount and the fresh-code values.
            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, item, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
            return 1;
        }


        /// <summary>
        /// Builds new DTOs instead of returning the query rows, renaming purchase_spec to spec,
        /// purchase_tax to tax and avg_cost to cost_price; unlike the single-item overload, it
        /// copies build_date but not product_area.
        /// </summary>
        private List<MCItemDTO> Convert2ItemDTO_New(List<MCItemDTO> items)
        {
            IEnumerable<MCItemDTO> items_new = items.Select(item => new MCItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                valid_days = item.valid_days,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                combine_sta = item.combine_sta,
                stock_qty=item.stock_qty,
                box_conn_qty=item.box_conn_qty,
                build_date=item.build_date
            });
            return items_new.ToList();
        }

        /// <summary>
        /// Same mapping for one item, except that it copies product_area instead of build_date.
        /// </summary>
        private MCItemDTO Convert2ItemDTO_New(MCItemDTO item)
        {
            var itemdto = new MCItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                combine_sta = item.combine_sta,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty=item.stock_qty,
                box_conn_qty=item.box_conn_qty


            };
            return itemdto;
        }

        private void CompletePriceInfo_new(MCItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            Object branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            // Fetches price type "3" and then type "2" for this item at stockNo; only the first
            // row of each list is used.
            var priceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "3");

            var salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");

            // When no type "3" row exists, the item keeps both its existing prices, even if a type
            // "2" row was found.
            if (priceLst.Any()) {
                item.price = priceLst.First().price;
                if (salePriceLst.Any())
                    item.sale_price = salePriceLst.First().price;
            }
        }


    }
}
