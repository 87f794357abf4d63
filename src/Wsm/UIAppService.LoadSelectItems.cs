/*
 * Loads the item list for a selection dialog by picking a SQL builder for the grouping type
 * (category, brand or supplier) and running it with the stock branch and an item-number pattern as
 * parameters. Unless exact matching is asked for, the item number is widened with % wildcards,
 * except for a 13-character value with no Chinese characters. A list found in _cache under a key
 * made from the pattern, id and type is used in place of the query, and that entry is then
 * removed. The rows are filtered, sorted by SortList and reshaped by Convert2ItemDTO_New. When the
 * item_batch_date setting is "1", they also get batch dates from t_im_barcode_stock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System.Web.Caching;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using System.Linq.Expressions;
using Newtonsoft.Json;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UIAppService


    {
        /// <summary>
        /// 加载选择商品列表
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public override List<RIItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {

            List<RIItemDTO> result = new List<RIItemDTO>();

            // total stays 0 when no row survives the filters.
            total = 0;

            //商品查询，根据商品类型分类查询
            string sql = string.Empty;
            var currentBranchNo2 = currentBranchNo;

            // Each builder gets the same id, stock number, query parameters, operator and branch,
            // and only these three type values produce SQL.
            switch (type)
            {
                case "cls": //分类
                    sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo2);
                    break;
                case "brand": //品牌
                    sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo2);
                    break;
                case "supply": //供应商 
                    sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo2);
                    break;
                default:
                    break;
            }


            var itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";

            var isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;

                // A 13-character itemNo with no Chinese characters is passed unchanged, and so is
                // any value when isItemExactMatch is true.
                if ((!String.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13))
                {
                }
                else
                {
                    if (!isItemExactMatch)
                    {
                        // Example: "6901234567" (10 characters) becomes the prefix pattern
                        // "6901234567%", "milk" becomes "%milk%", and an empty value becomes "%%".
                        if ((!String.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo)))
                        {
                            itemNo = itemNo + "%";
                        }
                        else
                        {
                            itemNo = "%" + itemNo + "%";
                        }
                    }
                }



            List<RIItemDTO> list = null;

            // The key is built from itemNo after wildcarding, so it matches only a call that
            // produces the same pattern, id and type.
            if (_cache.Get("RI_" + itemNo + "_" + id + "_" + type + "_" + "ItemListCache") != null)
            {
                list = _cache.Get("RI_" + itemNo + "_" + id + "_" + type + "_" + "ItemListCache") as List<RIItemDTO>;
            }
            if (list == null)
            {
                var parameters = new List<SqlParameter>() { new SqlParameter("@branchno", stockNo), new SqlParameter("@itemno", itemNo) };
                list = this.Repository.Database.SqlQuery<RIItemDTO>(sql, parameters.ToArray()).ToList();
            }
            else  //清除查询的缓存
            {
                // The entry is removed once it has been read, so the next identical call queries
                // the database again.
                _cache.Remove("RI_" + itemNo + "_" + id + "_" + type + "_" + "ItemListCache");
            }

            // Rows with combine_sta "8" are dropped, then only rows whose SeasonalGoods is "1" are
            // kept. Both filters apply to cached lists as well as queried ones.
            list = list.FindAll(x => x.combine_sta != "8");
            list = list.FindAll(x => x.SeasonalGoods == "1");//条款56条淡季商品
            //排序
            list = SortList(list, dicQueryParams);

            list = Convert2ItemDTO_New(list);

            #region 批次日期
            var itemNos = list.Select(t => t.item_no).ToList();
            // Stock rows match when the first four characters of branch_no equal currentBranchNo,
            // so every branch sharing that prefix counts. They are loaded even when the batch-date
            // setting is off.
            var stockList0 = this.Repository.t_im_barcode_stock.Where(t => t.branch_no.Substring(0, 4) == currentBranchNo2 && itemNos.Contains(t.item_no)).ToList();

            if (this.sysSetSrv.GetSystemValByVarId("item_batch_date", "0", true)
                   == "1")  //1启用,0不启用(默认)
                    {
                        foreach (var item in list)
                        {
                            List<EVMETOR.ESHOP5.Entity.t_im_barcode_stock> pdList = null;
                            // Only stock_type "P" items get batch data. The matching row with the
                            // latest valid_date supplies the barcode and the production and expiry
                            // dates as yyyy-MM-dd, and items with no matching row keep their own
                            // values.
                            if (item.stock_type == "P")
                            {
                                pdList = stockList0.Where(t => t.item_no == item.item_no).OrderByDescending(t => t.valid_date).ToList(); //批发调价
                                if (pdList.Count > 0)
                                {
                                    item.item_barcode = pdList[0].item_barcode;
                                    item.produce_date = Convert.ToDateTime(pdList[0].produce_date).ToString("yyyy-MM-dd");
                                    item.valid_date = Convert.ToDateTime(pdList[0].valid_date).ToString("yyyy-MM-dd");
                                }
                            }
                        }
                    }
            #endregion

            if (list != null && list.Count > 0)
            {
                // total is the count of the whole filtered list, and every row is returned.
                total = list.Count;
                result.AddRange(list);
            }

            return result;
        }

    }
}
