/*
 * Returns the purchase-order item candidates for a class, brand or supplier selection. The type
 * chooses which helper builds the SQL, and the itemNo filter is turned into a LIKE pattern. The
 * list comes either from a one-shot cache entry or from a database query bound to @branchno
 * (stockNo) and @itemno. Rows with combine_sta "8" are then dropped, the rest pass through
 * Convert2ItemDTO_New and SortList, and total is set to the final count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using System.Net.Http;
using Newtonsoft.Json;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Infrastructure.Cache;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {

        #region public method
        public override List<POItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams,
                                               string currentOperId, string currentBranchNo,
                                               int? pageIndex, int? pageSize, out int total)
        {
            List<POItemDTO> resultList = new List<POItemDTO>();
            total = 0;

            string sql = string.Empty;
            // Any other type leaves sql as an empty string.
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
            }
            //查询条件
            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            bool isItemExactMatch = SIConverter.TryBool(dicQueryParams.ContainsKey("isItemExactMatch") ? dicQueryParams["isItemExactMatch"] : false);
            // A 13-character itemNo with no Chinese characters is kept as it is, so it matches
            // exactly even when isItemExactMatch is false; the length check trims, but the bound
            // value is not trimmed.
            if (!string.IsNullOrEmpty(itemNo) && !itemNo.IsHasChinese() && itemNo.Trim().Length == 13)
            {
            }
            else
            {
                if (!isItemExactMatch)
                {
                    // For a non-exact search, 10 or more characters with no Chinese become a
                    // prefix pattern ("1234567890" gives "1234567890%"), and anything else becomes
                    // a contains pattern ("abc" gives "%abc%", empty gives "%%").
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !itemNo.IsHasChinese())
                    {
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }
            List<POItemDTO> itemList = null;
            // The key uses the already padded pattern and leaves out stockNo; for example, itemNo
            // "abc", id "01" and type "cls" give "PO_%abc%_01_cls_ItemListCache".
            if (_cache.Get("PO_" + itemNo + "_" + id + "_" + type + "_ItemListCache") != null)
            {
                itemList = _cache.Get("PO_" + itemNo + "_" + id + "_" + type + "_ItemListCache") as List<POItemDTO>;
            }
            if (itemList == null)
            {

                //排序条件
                string sortitem = "item_no";
                string order = "";
                if (dicQueryParams.ContainsKey("sort"))
                {
                    sortitem = Convert.ToString(dicQueryParams["sort"] == null ? "item_no" : dicQueryParams["sort"]);
                    order = dicQueryParams["order"] == null ? "" : ((dynamic)dicQueryParams["order"]).ToObject<string>();
                }

                var para = new List<SqlParameter>() {
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", itemNo)
                };
                itemList = Repository.Database.SqlQuery<POItemDTO>(sql, para.ToArray()).ToList();
               
            }
            else {
                // A cached list is used only once: removing it makes the next identical call query
                // the database.
                _cache.Remove("PO_" + itemNo + "_" + id + "_" + type + "_ItemListCache");
            }
            // The filter applies to cached and queried lists alike.
            itemList = itemList.FindAll(x => x.combine_sta != "8");
            itemList = Convert2ItemDTO_New(itemList);

            //表格返回数据时按商品编码子字符串长短排序
            itemList = SortList(itemList, dicQueryParams);


            if (itemList != null && itemList.Count > 0)
            {
                // total is the count of the whole filtered list, and every row is returned.
                total = itemList.Count;
                resultList.AddRange(itemList);

            }

            return resultList;

        }
        #endregion
    }
}
