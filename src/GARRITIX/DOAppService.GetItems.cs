/*
 * Looks up one item by a typed or scanned code and fills in its details, and extends an imported
 * detail table with item master columns. GetItems rewrites the code through fresh-barcode parsing
 * and LIKE wildcards, then runs the SQL from GetItemsByBaseWhereSQL. When setting exact_or_vague
 * is "1" it narrows the rows by regex, or retries a wildcard search. If several rows remain, it
 * caches them and returns the count; one remaining row goes through GetItemsEx for price, cost and
 * fresh-quantity handling. Convert2ItemDetailExportDataTable runs the base conversion first, then
 * fills name, unit, size and supplier from t_bd_item_info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using System.Data;
using EVMETOR.ESHOP5.Infrastructure.Cache;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 送货单服务类
    /// </summary>
    public partial class DOAppService
    {
        /// <summary>
        /// Returns 0 with msg set when nothing usable matched, the match count when several matched
        /// (itemDTO stays null), or 1 with itemDTO filled. queryParams must be non-null, and it may
        /// be changed by the exact-match retry below.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out DOItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            var itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // Keeps the code as entered for the error messages, because itemNo is rewritten below.
            var sItemNo = itemNo;
            var filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            var discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            // Codes starting with this configured prefix go to FreshItemParse; "22" is the default
            // passed to the lookup.
            string pos_plu_freshno = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string item_new = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            if (!string.IsNullOrEmpty(pos_plu_freshno) && itemNo.StartsWith(pos_plu_freshno))
            {
                // On success, FreshItemParse yields the code to search with, plus whether the item
                // is weighed and its parsed amount and quantity. These values are carried to
                // GetItemsEx.
                FreshItemParse(pos_plu_freshno, itemNo.Trim(), ref item_new, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                if (bFreshItem)
                {
                    itemNo = item_new;
                }
            }
            // A non-empty 13-character code with no Chinese characters is searched as is. Any
            // other code gets wildcards unless exact matching was requested.
            if (!string.IsNullOrEmpty(itemNo) && !itemNo.IsHasChinese() && itemNo.Trim().Length == 13)
            {
            }
            else
            {
                //模糊搜索
                if (!isItemExactMatch)
                {
                    // Example: "6901234567" (10 characters) becomes "6901234567%", a prefix match;
                    // "abc" becomes "%abc%"; an empty code becomes "%%".
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !itemNo.IsHasChinese())
                        itemNo = itemNo + '%';
                    else
                        itemNo = '%' + itemNo + '%';
                }

            }
            // @itemno carries the possibly wildcarded code and is also used by the ORDER BY added
            // below.
            var paras = new List<SqlParameter>()
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno",itemNo)
            };
            var sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

            //20190621 优先匹配首位
            if (itemNo != "")
            {
                // A row whose item_no equals @itemno sorts as '' and so comes first; the rest
                // follow in item_no order. With a wildcarded value no row is equal, so this is
                // plain item_no order.
                sql = sql + " order by case when ii.item_no = @itemno then '' else ii.item_no END ";
            }
            var list = Repository.Database.SqlQuery<DOItemDTO>(sql, paras.ToArray()).ToList();
            // "1" turns on the regex narrowing below; the default passed is "0".
            var int_exact_or_vague = base.sysSetSrv.GetSystemValByVarId("exact_or_vague", "0", true);
            if (!string.IsNullOrEmpty(int_exact_or_vague) && int_exact_or_vague == "1")
            {
                string tempItemNo = itemNo.Replace("%", "");
                // The code without % is used as a regex against the item_no part before the first
                // '-', matching anywhere in it. Example: "690" keeps "6901-2" but drops "5690"
                // only if it lacks "690" (it does not, so it is kept).
                var newList= list.Where(a => System.Text.RegularExpressions.Regex.IsMatch(a.item_no.Split('-')[0], tempItemNo)).ToList();
                // The regex result replaces the list only when it is non-empty, so a filter with
                // no hits never empties the SQL result by itself.
                if (newList.Count > 0)
                {
                    list = newList;
                }
                else
                {
                    // Only an exact-match request is retried. The flag is set to false in the
                    // caller's dictionary, so GetItemsEx and the caller see it too. The new
                    // pattern wraps the current code in %.
                    if (isItemExactMatch)
                    {
                        queryParams["isItemExactMatch"] = false;
                        sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

                        paras = new List<SqlParameter>()
                        {
                            new SqlParameter("@branchno", stockNo),
                            new SqlParameter("@itemno","%" + itemNo + "%")
                        };
                        list = Repository.Database.SqlQuery<DOItemDTO>(sql, paras.ToArray()).ToList();
                    }
                }
            }

            if (list.Count > 1)
            {
                // The key uses the rewritten code, wildcards included, so a later lookup must
                // build the same string to find this list.
                _cache.Add("DO_" + itemNo + "__cls_ItemListCache", list);
                return list.Count;
            }
            else if (list.Count == 1)
            {
                // This filter only runs for a single match: the item is rejected when its
                // combine_sta equals the requested type, and msg names that type.
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    list = list.Where(a => a.combine_sta != filterItemNoType).ToList();
                    if (list.Count == 0)
                    {
                        var itemName = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + sItemNo + "】属于【" + itemName + "】,不允许" + itemName + "发生业务！";
                        return 0;
                    }
                }
            }
            else if (list.Count == 0)
            {
                // Covers both an empty SQL result and a retry that also found nothing.
                msg = "该商品【" + sItemNo + "】不存在或者无效！";
                return 0;
            }
            // Exactly one row is left here, since the other counts have already returned.
            DOItemDTO rtnItemDTO = list.First();

            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, rtnItemDTO, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);

            return 1;
        }

        /// <summary>
        /// The order matters: prices and code names are filled before conversion, and fresh
        /// handling and RefreshItemDTO run on the object Convert2ItemDTO_New returns.
        /// </summary>
        private DOItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, DOItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName_new(itemDTO);

            itemDTO = Convert2ItemDTO_New(itemDTO);

            //生鲜重算条码
            if (bFreshItem && bFreshWgt)
            {
                // For a weighed fresh barcode, the parsed quantity replaces real_qty before
                // FreshItem applies the amount.
                itemDTO.real_qty = decFreshQty;
            }
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            RefreshItemDTO(itemDTO);

            return itemDTO;

        }
        /// <summary>
        /// Reads the price of type "2" and the average cost for this one item and takes the first
        /// row of each; a field stays unchanged when its lookup returns nothing.
        /// </summary>
        private void CompletePriceInfo_new(DOItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var priceInfo = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            var avgCost = GetAvgCost(new List<string> { item.item_no }, stockNo);
            if (priceInfo.Any())
            {
                item.sale_price = priceInfo.First().price;
            }
            if (avgCost.Any())
            {
                item.avg_cost = avgCost.First().price;
            }
        }
        /// <summary>
        /// 使用Base表的导入详细模板【base_im_您的模块操作号_detail.xls】 
        /// </summary>
        /// <returns></returns>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, System.Data.DataTable dt, ref string error)
        {
            // Stops with false when the base conversion fails; error is left as the base set it.
            var flag = base.Convert2ItemDetailExportDataTable(sheetNo, dt, ref error);
            if (!flag)
                return false;

            // Enrichment only runs when the table has an item_no column; otherwise the table is
            // returned as converted.
            if (dt != null && dt.Columns.Contains("item_no"))//判断导入的明细数据包含item_no列
            {
                //本实例，约定，导入的明细excel数据包含指定列，获取了一个值，根据这个值，从t_bd_item_info中获取其他基础列来扩充当前的动态列
                DataColumn dtItemName = new DataColumn("item_name");
                //增加列
                if (!dt.Columns.Contains("item_name"))
                {
                    dt.Columns.Add(dtItemName);
                }
                else
                {
                    // An existing column is reused, so an import that already carries it is filled
                    // in place, not duplicated.
                    dtItemName = dt.Columns["item_name"];//取得该列
                }
                //增加列
                DataColumn dtUnitNo = new DataColumn("unit_no");
                if (!dt.Columns.Contains("unit_no"))
                {
                    dt.Columns.Add(dtUnitNo);
                }
                else
                {
                    dtUnitNo = dt.Columns["unit_no"];//取得该列
                }
                //增加列
                DataColumn dtItemSize = new DataColumn("item_size");
                if (!dt.Columns.Contains("item_size"))
                {
                    dt.Columns.Add(dtItemSize);
                }
                else
                {
                    dtItemSize = dt.Columns["item_size"];//取得该列
                }
                //增加列
                DataColumn dtItemSupCust = new DataColumn("item_supcust");
                if (!dt.Columns.Contains("item_supcust"))
                {
                    dt.Columns.Add(dtItemSupCust);
                }
                else
                {
                    dtItemSupCust = dt.Columns["item_supcust"];//取得该列
                }
                //循环列
                for (int t = 0; t < dt.Columns.Count; t++)
                {
                    // Moves item_name to the position right after item_no.
                    if (dt.Columns[t].ColumnName == "item_no")
                        dtItemName.SetOrdinal(t + 1);
                    if (dt.Columns[t].ColumnName == "item_no")
                        dtItemName.SetOrdinal(t + 1);
                }
                //循环数据
                var itemNos = new List<string>();
                foreach (DataRow dataRow in dt.Rows)
                {
                    // Gathers each distinct non-blank code once, so the master table is queried in
                    // a single round trip.
                    if (dataRow["item_no"] != null && !string.IsNullOrWhiteSpace(dataRow["item_no"].ToString()) && !itemNos.Contains(dataRow["item_no"].ToString()))
                        itemNos.Add(dataRow["item_no"].ToString());
                }

                //物理查询
                var items = Repository.t_bd_item_info.Where(p => itemNos.Contains(p.item_no)).Select(p => new { p.item_name, p.item_no, p.unit_no, p.item_size, p.item_supcust }).ToList();
                // When no code matches, the added columns stay empty and the method still
                // succeeds.
                if (items != null && items.Count > 0)
                {
                    foreach (DataRow dataRow in dt.Rows)
                    {
                        //显式每行的实际业务开始
                        if (dataRow["item_no"] != null && !string.IsNullOrWhiteSpace(dataRow["item_no"].ToString()))
                        {
                            var item = items.FirstOrDefault(p => p.item_no == dataRow["item_no"].ToString());
                            // A row is filled only when its master record has a non-blank name;
                            // unit, size and supplier are copied with it.
                            if (item != null && !string.IsNullOrWhiteSpace(item.item_name))
                            {
                                dataRow["item_name"] = item.item_name;
                                dataRow["unit_no"] = item.unit_no;
                                dataRow["item_size"] = item.item_size;
                                dataRow["item_supcust"] = item.item_supcust;
                            }
                        }
                    }
                }
            }
            // Returns true even when no row was enriched.
            return true;
        }

    }

}
