/*
 * Builds a list of items for selection. A SQL text is chosen by the type string and narrowed when
 * the stock branch is a trial branch. It is then run with the branch and an item-number pattern as
 * parameters, or replaced by a cached list. The rows are then filtered, completed with units and
 * prices, and sorted. The paging arguments are not applied, so the whole list is returned, and
 * total is its count.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService
    {

        public override List<PIItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            var items = new List<PIItemDTO>();
            total = 0;

            var sql = string.Empty;
            // Any type other than the three cases leaves sql as an empty string.
            switch (type)
            {
                case "cls": sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo); break;
                case "brand": sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo); break;
                case "supply": sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo); break;
            }

            //是否启用试销
            bool isUseTrial = _sysSrv.GetSystemValByVarId("pi_trial_warehouse", "0", true).Equals("1");
            if (isUseTrial)
            {
                var trade_type = string.Empty;
                // The trial filter needs a stock branch; with no stockNo the setting has no
                // effect.
                if (!string.IsNullOrEmpty(stockNo))
                {
                    trade_type = Repository.t_bd_branch_info.FirstOrDefault(a => a.branch_no == stockNo)?.trade_type ?? string.Empty;
                    if (trade_type.Equals("6"))
                    {
                        // Appended text must continue the WHERE clause built by the chosen SQL
                        // method, so it starts with "and".
                        sql += $" and ii.try_flag='1' ";
                    }
                }
            }
            // A missing itemNo key gives an empty string, which the else branch turns into "%%"
            // unless exact match is requested.
            var itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");
            var isItemExactMatch = (dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false);


            // A 13-character text with no Chinese is kept exactly as typed, whatever
            // isItemExactMatch says.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {
                //13位条码，扫描精确查询

            }
            else
            {
                if (!isItemExactMatch)
                {
                    // Example: "12345678901" (11 characters) becomes "12345678901%", a prefix
                    // match, while "abc" becomes "%abc%".
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo += "%";//大于10位（非中文），代表条码，按照inlike模式查询
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }


            List<PIItemDTO> _items = null;
            //优先使用Cache
            if (_cache.Get("PI_" + itemNo + "_" + id + "_" + type + "_ItemListCache") != null)
            {
                _items = _cache.Get("PI_" + itemNo + "_" + id + "_" + type + "_ItemListCache") as List<PIItemDTO>;
            }
            if (_items == null)
            {
                string orderBy = "item_no";
                string order = "";
                if (dicQueryParams.ContainsKey("sort"))
                {
                    orderBy = Convert.ToString(dicQueryParams["sort"] == null ? "item_no" : dicQueryParams["sort"]);
                    order = dicQueryParams["order"] == null ? "" : ((dynamic)dicQueryParams["order"]).ToObject<string>();
                }
                var paramList = new List<SqlParameter>
                {
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", itemNo),
                };
                _items = Repository.Database.SqlQuery<PIItemDTO>(sql, paramList.ToArray()).ToList();
            }
            else
            {
                // A cached list serves one call only; the next identical call queries the database
                // again.
                _cache.Remove("PI_" + itemNo + "_" + id + "_" + type + "_ItemListCache");
            }

            //过滤掉作废的商品信息
            _items = _items.FindAll(x => x.combine_sta != "8");

            //（单位，商品价格）赋值
            _items = Convert2ItemDTO_New(_items);

            //sort
            _items = SortList(_items, dicQueryParams);
            if (_items != null && _items.Count > 0)
            {
                // total counts every row after filtering, not a page.
                total = _items.Count;
                items.AddRange(_items);
            }
            return items;
        }
    }
}
