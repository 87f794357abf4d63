/*
 * Builds the item list for a selection dialog by choosing a query by category, brand or supplier,
 * optionally narrowing it to trial items, then running it with the branch and item-number
 * parameters. A cached list under a key built from the item pattern, id and type is used instead
 * of the query when present, and that cache entry is removed once read. The rows are then
 * converted, sorted and returned whole, with their count in total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Data.SqlClient;
using EVMETOR.ISHOP4.BLL;
using System.IO.Ports;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Transactions;
using System.Net.Http;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService
    {
        public override List<ZIItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams,
                                              string currentOperId, string currentBranchNo,
                                              int? pageIndex, int? pageSize, out int total)
        {

            List<ZIItemDTO> result = new List<ZIItemDTO>();
            total = 0;
            string sql = string.Empty;
            switch (type)
            {
                case "cls":
                    sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default:
                    break;
            }


            // The trial-warehouse system setting defaults to "0"; only the value "1" turns the
            // extra filter on.
            bool bl_Firm_Purchase = _sysSrv.GetSystemValByVarId("pi_trial_warehouse", "0", true).Equals("1");
            if (bl_Firm_Purchase)
            {
                if (!string.IsNullOrEmpty(stockNo))
                {
                    // A stockNo with no matching branch gives an empty trade type, so no filter is
                    // added.
                    string sTrade_type = Repository.t_bd_branch_info.FirstOrDefault(a => a.branch_no == stockNo)?.trade_type ?? string.Empty;
                    if (sTrade_type.Equals("6"))
                    {
                        // Appended as an extra "and" condition, so it relies on the chosen query
                        // text accepting one more condition at its end.
                        sql += " and ii.try_flag='1' ";
                    }
                }
            }

            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");
            bool isItemExactMatch = SIConverter.TryBool(dicQueryParams.ContainsKey("isItemExactMatch") ? dicQueryParams["isItemExactMatch"] : false);
            if (!isItemExactMatch)
            {
                // For example, "A12" becomes "%A12%" and is sent as @itemno.
                itemNo = "%" + itemNo + "%";
            }

            List<ZIItemDTO> list = null;
            // For example, itemNo "%A12%", id "03" and type "cls" give
            // "ZI_%A12%_03_cls_ItemListCache".
            var key = "ZI_" + itemNo + "_" + id + "_" + type + "_ItemListCache";
            if (_cache.Get(key) != null)
                list = _cache.Get(key) as List<ZIItemDTO>;

            if (list == null)
            {
                string sort = "item_no";
                string order = "";
                if (dicQueryParams.ContainsKey("sort"))
                {
                    sort = Convert.ToString(dicQueryParams["sort"] == null ? "item_no" : Convert.ToString(dicQueryParams["sort"]));
                    // The order value is read through a dynamic ToObject call, so it must be a
                    // Json.NET token, and it is read only when a sort key exists.
                    order = dicQueryParams["order"] == null ? "" : ((dynamic)dicQueryParams["order"]).ToObject<string>();
                }

                List<SqlParameter> parameters = new List<SqlParameter>() { 
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo) 
                };
                list = Repository.Database.SqlQuery<ZIItemDTO>(sql, parameters.ToArray()).ToList();
            }
            else
            {
                // A cached list serves one call only; the next call with the same key runs the
                // query again.
                _cache.Remove(key);
            }

            list = Convert2ItemDTO_New(list);
            list = SortList(list, dicQueryParams);
            if (list != null && list.Count > 0)
            {
                // The count covers every returned row, as this method does no paging.
                total = list.Count;
                result.AddRange(list);
            }

            return result;
        }
    }
}
