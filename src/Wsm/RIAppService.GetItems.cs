/*
 * GetItems looks up the purchasable items for a stock location by an item code taken from the
 * query parameters. A fresh-product scan code may first be turned into its item code, and the code
 * is usually widened into a LIKE pattern. The base SQL comes from GetItemsByBaseWhereSQL and is
 * ordered so that the exact code sorts first. Rows whose SeasonalGoods is not "0" are dropped, and
 * the system variable exact_or_vague can narrow the hits or trigger a fuzzy re-query. Several hits
 * are cached and their count is returned, a single hit is enriched through GetItemsEx, and the
 * helpers below fill prices and map rows to RIItemDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService
    {
        #region 采购商品查询

        /// <summary>
        /// Returns the hit count when there is more than one match, leaving itemDTO null; returns 1
        /// with itemDTO filled for a single match; returns 0 with msg set when nothing usable is
        /// found. queryParams must not be null.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out RIItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            // A missing key yields an empty string, and the other condition parameters below
            // follow the same pattern.
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            // Keeps the code exactly as entered for the user messages, because itemNo is rewritten
            // by the fresh-code and wildcard steps below.
            string hzbItemNo = itemNo;
         
            #region 条件参数
            string FilterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");
            string requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");
            string discount = Convert.ToString(queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "");
            bool isItemExactMatch = (queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false);
            // Falls back to 200 when the caller sends no page size.
            int PopPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            #endregion
            //系统变量控制，扫码枪扫描生鲜，前段系统变量转成4位PLU发送
            string freshset = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string freshItemNo = "";
            bool isFreshCode = false;
            bool bFreshWgt = false;
            decimal freshAmt = 0;
            decimal freshQty = 0;
            // The prefix comes from pos_plu_freshno and defaults to "22"; the empty check keeps an
            // empty prefix from matching every code.
            if (!string.IsNullOrEmpty(freshset) && itemNo.StartsWith(freshset))
            {
                // FreshItemParse reports its results through the ref arguments; the scanned code
                // is replaced only when it is recognised as a fresh code.
                FreshItemParse(freshset, itemNo.Trim(), ref freshItemNo, ref isFreshCode, ref bFreshWgt, ref freshAmt, ref freshQty);
                if (isFreshCode)
                {
                    itemNo = freshItemNo;
                }
            }

            //按货主编码查询。提供给客户接口用，如果商品为13条码，按精确匹配
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {

            }
            else
            {
                if (!isItemExactMatch)
                {
                    // For example, "6901234567" (10 characters) becomes "6901234567%", a prefix
                    // match, while "abc" becomes "%abc%", a contains match.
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

            List<SqlParameter> parameter = new List<SqlParameter>
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo)
            };
            // The instance field is overwritten on every call, so it always holds the branch of
            // the latest request.
            _curBranchNo = curBranchNo;
            var sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            // itemNo is empty here only when exact match was requested with no code, since
            // otherwise an empty code becomes "%%". The CASE sorts the exact code first because ''
            // precedes any item number.
            if (itemNo != "")
            {
                sql += " order by case when ii.item_no = @itemno then '' else ii.item_no END ";
            }
            
            List<RIItemDTO> items = Repository.Database.SqlQuery<RIItemDTO>(sql, parameter.ToArray()).ToList();
            //去掉沽清的商品
            items = items.Where(t => t.SeasonalGoods.Equals("0")).ToList();
            //1.商品资料，1条码，是否精确查询，应该是精确查询。查询无商品，采购应该不能批发出库
            var exact_or_vague = base.sysSetSrv.GetSystemValByVarId("exact_or_vague", "0", true); //1.精确查找商品 0.模糊查找商品
            // Value "1" selects exact lookup and "0" selects fuzzy lookup.
            if (!string.IsNullOrEmpty(exact_or_vague) && exact_or_vague == "1")
            {
                // Strips the wildcards added above, so "abc%" is compared as "abc".
                string tempItemNo = itemNo.Replace("%", "");
                var allLike = items.Select(t => t.item_no).ToList();
                var queryLike = string.Join("|", allLike.ToArray());
                var exactMatch = items.Where(t => t.item_no == tempItemNo).ToList();
                // When some hit matches the code exactly, only those hits are kept; otherwise the
                // fuzzy list stays as it is, unless the re-query below runs.
                if (exactMatch.Count > 0)
                {
                    items = exactMatch;
                }
                else
                {
                    if (isItemExactMatch)
                    {
                        // Writes into the caller's dictionary so that GetItemsByBaseWhereSQL
                        // builds the non-exact condition; the change stays visible to the caller
                        // afterwards.
                        queryParams["isItemExactMatch"] = false;
                        sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

                        List<SqlParameter> parameter2 = new List<SqlParameter>
                    {
                        new SqlParameter("@branchno", stockNo),
                        new SqlParameter("@itemno", "%" + itemNo + "%")
                    };
                        items = Repository.Database.SqlQuery<RIItemDTO>(sql, parameter2.ToArray()).ToList();
                        items = items.Where(t => t.SeasonalGoods.Equals("0")).ToList();
                    }
                }
            }


            if (items.Count > 1)
            {
                // The cache key includes any wildcards, for example "RI_abc%__cls_ItemListCache",
                // so a later lookup has to build the key from the same pattern.
                _cache.Add("RI_" + itemNo + "__cls_ItemListCache", items);
                return items.Count;
            }
            else if (items.Count == 1)
            {
                if (!string.IsNullOrEmpty(FilterItemNoType))
                {
                    // Keeps the single hit only if its item_prop equals the requested type;
                    // otherwise the call is rejected with a message naming that type.
                    items = items.Where(t => t.item_prop == FilterItemNoType).ToList();
                    if (items.Count == 0)
                    {
                        var FilterItemNoTypeStr = GetItemNoTypeDesc(FilterItemNoType);
                        msg = "该商品【" + hzbItemNo + "】属于【" + FilterItemNoTypeStr + "】,不允许" + FilterItemNoTypeStr + "发生业务！";
                        return 0;
                    }
                }
            }
            else if (items.Count == 0)
            {
                msg = "该商品【" + hzbItemNo + "】不存在或者无效！";
                return 0;
            }

            // At this point exactly one item remains, because the multi-hit and empty cases have
            // already returned.
            var item = items.First();
            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, item, discount, isFreshCode, bFreshWgt, freshAmt, freshQty);
            return 1;
        }


        #region  获取商品价格信息——GetItems和FuzzyMatchItems方法共用
        private void CompletePriceInfo_new(RIItemDTO item,string stockNo, Dictionary<string, object> queryParams, string curOperId, String curBranchNo)
        {
            // Requires a "supplyNo" entry holding a string; without one the indexer throws
            // KeyNotFoundException, and a value of another type fails the cast.
            string supplyNo = (string)queryParams["supplyNo"];
            List<PriceDTO> basePriceList = GetBasePrice(stockNo, supplyNo, new List<string> { item.item_no });
            List<PriceDTO> salePriceList = getItemPriceBase(new List<string> { item.item_no },stockNo, "2");
            List<PriceDTO> costPriceList = GetAvgCost(new List<string> { item.item_no }, stockNo);
            // Each price uses the first entry of its list, and a field is left unchanged when its
            // lookup returns nothing.
            if (basePriceList.Any())
            {
                item.base_price = basePriceList.First().price;
            }
            if (salePriceList.Any())
            {
                item.sale_price = salePriceList.First().price;
            }
            if (costPriceList.Any())
            {
                item.avg_cost = costPriceList.First().price;
            }
        }

        /// <summary>
        /// 动态的商品码管理
        /// </summary>
        private List<RIItemDTO> ConvertToDTO(System.Data.DataTable data)
        {

            List<RIItemDTO> items = new List<RIItemDTO>();

            // Every column read below must exist in the table. Convert.ToDecimal and
            // Convert.ToInt32 throw on DBNull, so the numeric columns must be non-null.
            foreach (System.Data.DataRow r in data.Rows)
            {
                RIItemDTO item = new RIItemDTO();
                item.item_no = r["item_no"].ToString();
                item.item_name = r["item_name"].ToString();
                item.item_subno = r["item_subno"].ToString();
                item.item_rem = r["item_rem"].ToString();
                item.unit_no = r["unit_no"].ToString();
                item.item_size = r["item_size"].ToString();
                // purchase_spec is turned into a string and parsed as a decimal under the current
                // culture.
                item.spec = Convert.ToDecimal(r["purchase_spec"].ToString());
                item.base_price = Convert.ToDecimal(r["base_price"]);
                item.tax = Convert.ToDecimal(r["sale_tax"]);
                item.sale_price = Convert.ToDecimal(r["sale_price"]);
                item.pro_code1 = r["pro_code1"].ToString();
                item.pro_code2 = r["pro_code2"].ToString();
                item.pro_code3 = r["pro_code3"].ToString();
                item.pro_code4 = r["pro_code4"].ToString();
                item.pro_code5 = r["pro_code5"].ToString();
                item.pro_code6 = r["pro_code6"].ToString();
                item.pro_code7 = r["pro_code7"] == null ? "" : r["pro_code7"].ToString();
                item.pro_code8 = r["pro_code8"] == null ? "" : r["pro_code8"].ToString();
                item.pro_code9 = r["pro_code9"] == null ? "" : r["pro_code9"].ToString();
                item.stock_type = r["stock_type"].ToString();
                item.stock_qty = Convert.ToDecimal(r["stock_qty"]);
                item.item_clsno = r["item_clsno"].ToString();
                item.item_brand = r["item_brand"].ToString();
                item.cost_price = Convert.ToDecimal(r["avg_cost"]);
                // The cost amount always starts at zero here, whatever the row holds.
                item.cost_amt = 0;
                item.main_supcust = r["main_supcust"].ToString();
                item.valid_days = Convert.ToInt32(r["valid_days"]);
                // not_sale_days must lie in the Int16 range, or Convert.ToInt16 throws
                // OverflowException.
                item.not_sale_days = Convert.ToInt16(r["not_sale_days"]);
                item.place_no = r["place_no"].ToString();
                item.place_name = r["place_name"].ToString();
                item.vip_price = Convert.ToDecimal(r["vip_price"]);
                item.combine_sta = r["combine_sta"].ToString();

                items.Add(item);
            }


            return items;
        }

        /// <summary>
        /// Modifies the given items in place and returns the same list instance.
        /// </summary>
        private List<RIItemDTO> Convert2ItemDTO_New(List<RIItemDTO> items)
        {

            foreach (var item in items)
            {
                item.cost_price = item.avg_cost ?? 0;
                item.tax = item.sale_tax;
                item.cost_amt = 0;
                item.spec = item.purchase_spec;
                // A null valid_price counts as 0 and a null spec as 1; for example, 2.5 × 12 gives
                // a com_price of 30, and 2.5 with no spec gives 2.5.
                item.com_price = (item.valid_price ?? 0) * (item.spec.GetValueOrDefault(1));
              
            }

            return items;
        }
        #endregion
        #endregion
    }
}
