/*
 * Looks up a sales-order item by code for a stock location and, when exactly one row matches,
 * fills in its prices and display details. GetItems normalizes the entered code by parsing
 * fresh-scale barcodes and adding wildcards for fuzzy search. It then runs the base SQL, keeps
 * non-seasonal rows, and may narrow or re-run the search depending on a system setting. Several
 * matches are put in the shared _cache and only their count is returned. A single match passes
 * through getItemsEx, which calls CompletePriceInfo_new and the other enrichment steps in a fixed
 * order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService

    {
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out SOItemDTO itemDTO, ref string msg)
        {
            // Every path that returns 0 or a count above 1 leaves the out value null; only the
            // single-match path replaces it.
            itemDTO = null;
            //判断是否有ItemCache  
            String itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            // Keeps the code as typed, before fresh parsing and wildcards change itemNo, so the
            // error messages show what the user entered.
            String tmpItemNo = itemNo;


            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");
            string requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");
            string discount = Convert.ToString(queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "");
            bool isItemExactMatch = SIConverter.TryBool(queryParams.ContainsKey("isItemExactMatch") ? Convert.ToString(queryParams["isItemExactMatch"]) : "", false);
            int popPageSize = SIConverter.TryInt(queryParams.ContainsKey("popPageSizeSet") ? Convert.ToString(queryParams["popPageSizeSet"]) : "", 200);

            // Prefix that marks fresh-scale barcodes; it comes from setting pos_plu_freshno, with
            // "22" as the fallback.
            string freshItemNo = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string realItemNo = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0, decFreshQty = 0;

            // FreshItemParse splits such a code into the real item number plus weight or amount;
            // if bFreshItem stays false, the original code is searched unchanged.
            if (!string.IsNullOrEmpty(freshItemNo) && itemNo.StartsWith(freshItemNo))
            {
                FreshItemParse(freshItemNo, itemNo.Trim(), ref realItemNo, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                if (bFreshItem)
                {
                    itemNo = realItemNo;
                }
            }


            // A 13-character code without Chinese characters is queried exactly as typed, whatever
            // isItemExactMatch says.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {
            }
            else
            {
                //如果是模糊查询，添加百分号，如果是精确查询不添加百分号
                if (!isItemExactMatch)
                {
                    // Codes of 10 or more characters get only a trailing % (prefix match); shorter
                    // codes, or codes with Chinese, are wrapped on both sides, e.g. "123" becomes
                    // "%123%" and an empty code becomes "%%".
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
            List<SqlParameter> sqlParams = new List<SqlParameter> {
                        new SqlParameter("@branchno", stockNo),
                        new SqlParameter("@itemno", itemNo)
                    };
            _curBranchNo = curBranchNo;
            string sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            // A row whose item_no equals the parameter sorts as '' and so comes first; all other
            // rows follow in code order.
            if (itemNo != "")
            {
                sql += " order by case when ii.item_no = @itemno then '' else ii.item_no END ";
            }

            List<SOItemDTO> items = this.Repository.Database.SqlQuery<SOItemDTO>(sql, sqlParams.ToArray()).ToList(); ;
            // Only rows whose SeasonalGoods is "0" are kept.
            items = items.Where(t => t.SeasonalGoods.Equals("0")).ToList();

            // When exact_or_vague is "1", rows whose code equals the search text without % replace
            // the list; if none match and exact matching was requested, the search is re-run as a
            // fuzzy one.
            string iswhole = base.sysSetSrv.GetSystemValByVarId("exact_or_vague", "0", true);
            if (!string.IsNullOrEmpty(iswhole) && iswhole == "1")
            {
                string tempItemNo = itemNo.Replace("%", "");
                List<string> itemNoList = items.Select(t => t.item_no).ToList();
                string itemNoStr = string.Join("|", itemNoList.ToArray());
                var currentItem = items.Where<SOItemDTO>(t => t.item_no.Equals(tempItemNo)).ToList();
                if (currentItem.Count > 0)
                {
                    items = currentItem;
                }
                else
                {
                    if (isItemExactMatch)
                    {
                        // This writes into the caller's dictionary, so the caller sees
                        // isItemExactMatch as false after this call.
                        queryParams["isItemExactMatch"] = false;
                        sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

                        // The pattern becomes "%code%", so the re-run finds the code anywhere in
                        // item_no.
                        List<SqlParameter> sqlParams1 = new List<SqlParameter> {
                        new SqlParameter("@branchno", stockNo),
                        new SqlParameter("@itemno", "%" + itemNo + "%")
                    };
                        items = this.Repository.Database.SqlQuery<SOItemDTO>(sql, sqlParams1.ToArray()).ToList();
                        items = items.Where(t => t.SeasonalGoods.Equals("0")).ToList();
                    }
                }
            }
            if (items.Count > 1)
            {
                // The cache key contains the search pattern with its wildcards, e.g.
                // "SO_%123%__cls_ItemListCache".
                _cache.Add("SO_" + itemNo + "__cls_ItemListCache", items);
                return items.Count;
            }
            else if (items.Count == 1)
            {
                {
                    // A single match whose item_no_type differs from the requested filter is
                    // rejected with a message naming the type.
                    if (!string.IsNullOrEmpty(filterItemNoType))
                    {
                        items = items.Where(t => t.item_no_type.Equals(filterItemNoType)).ToList();
                        if (items.Count == 0)
                        {
                            string itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                            msg = "该商品【" + tmpItemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                            return 0;
                        }
                    }
                }
            }
            else if (items.Count == 0)
            {
                msg = "该商品【" + tmpItemNo + "】不存在或者无效！";
                return 0;
            }
            // Reached only with exactly one row, so First cannot fail here.
            SOItemDTO currentInfo = items.First();
            itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, currentInfo, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
            return 1;
        }
        /// <summary>
        /// Prices and names are filled before the discount and the conversion. The object returned
        /// by Convert2ItemDTO_New replaces itemDTO, so the fresh-item and refresh steps work on
        /// that returned object.
        /// </summary>
        private SOItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, SOItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {

           

            //获取价格信息  
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);

            //获取商品档案中定义的品牌名称、价格性质、供应商  
            CompleteProCodeName_new(itemDTO);
            if (!string.IsNullOrEmpty(discount))
            {
                // Convert.ToDecimal throws on text that is not a number, so discount must hold a
                // numeric string when it is given.
                itemDTO.num1 = Convert.ToDecimal(discount);
            }
            itemDTO = Convert2ItemDTO_New(itemDTO);
            if (bFreshItem && bFreshWgt)
            {
                // For weighed fresh items, the quantity parsed from the barcode is set as real_qty
                // before FreshItem runs.
                itemDTO.real_qty = decFreshQty;
            }
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }
        /// <summary>  
        /// 获取价格信息  
        /// </summary>  
        /// <param name="item">商品信息</param>  
        /// <param name="stockNo">转入方编码(frmbh)</param>  
        /// <param name="queryParams">查询参数</param>  
        /// <param name="curOperId">curOperId</param>  
        /// <param name="curBranchNo">curBranchNo</param>  
        private void CompletePriceInfo_new(SOItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The indexer throws if the "supplyNo" key is absent, and the cast throws if the value
            // is not a string.
            string supplyNo = (string)queryParams["supplyNo"];
            // Each lookup covers only this one item code; "2" selects the price base used for
            // sale_price.
            List<PriceDTO> basePriceDTOs = GetBasePrice(stockNo, supplyNo, new List<string> { item.item_no });
            List<PriceDTO> basePrice2DTOs = base.getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            List<PriceDTO> avgCostDTOs = base.GetAvgCost(new List<string> { item.item_no }, stockNo);

            // Only the first returned price is used; an empty list leaves the field as the query
            // filled it.
            if (basePriceDTOs.Any())
            {
                item.base_price = basePriceDTOs.First().price;
            }

            if (basePrice2DTOs.Any())
            {
                item.sale_price = basePrice2DTOs.First().price;
            }

            if (avgCostDTOs.Any())
            {
                item.avg_cost = avgCostDTOs.First().price;
            }
        }

    }
}
