/*
 * Looks up sale items in a stock location by the item code in queryParams. GetItems first decodes
 * a fresh-item barcode when the code carries the configured prefix, then widens the code with %
 * wildcards unless an exact match is requested. It runs the SQL from GetItemsByBaseWhereSQL, and
 * with the exact_or_vague setting it can narrow the hits by the par and pcode columns or retry
 * with wildcards. Several hits are cached and only counted, while a single hit is completed by
 * getItemsEx. CompletePriceInfo_new and Convert2ItemDTO_New fill price and cost fields on item
 * objects in place.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Wsm;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;

using EVMETOR.ESHOP5.Common;

using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.Application.Core;
using System.Transactions;

using System.Data.Entity.Validation;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        /// <summary>
        /// Returns the hit count when there are several, with the list cached and itemDTO left
        /// null. Returns 1 with itemDTO filled, or 0 with msg set.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out SOItemDTO itemDTO, ref string msg)
        {
            string strItemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            // Keeps the code as typed for the messages, before fresh-barcode parsing and wildcards
            // change strItemNo.
            string strPreItemNo = strItemNo;
            var filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");
            string requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");
            string discount = Convert.ToString(queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "");

            bool isItemExactMatch = Convert.ToBoolean(queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false);
            int popPageSize = Convert.ToInt32(queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200);
            itemDTO = null;

            // The pos_plu_freshno setting, defaulting to "22", is the prefix that marks a
            // fresh-item barcode.
            string freshItemHead = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string freshItemNo = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt =0, decFreshQty=0;

            if (!string.IsNullOrEmpty(freshItemHead) && strItemNo.StartsWith(freshItemHead))
            {
                // The ref arguments receive the decoded item code, the flags, the amount and the
                // quantity. Only a successful parse replaces the code, and the flags and values go
                // on to getItemsEx for a single hit.
                FreshItemParse(freshItemHead, strItemNo.Trim(), ref freshItemNo, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                if (bFreshItem)
                {
                    strItemNo = freshItemNo;
                }
            }
            // A 13-character code without Chinese is sent as typed, with no wildcards.
            if (!string.IsNullOrEmpty(strItemNo) && !SIConverter.IsHasChinese(strItemNo) && strItemNo.Trim().Length == 13)
            {
                //不需要处理
            }
            else
            {
                if (!isItemExactMatch)
                {
                    // For example, "6901234567" (10 characters) becomes the prefix pattern
                    // "6901234567%", while "abc" becomes "%abc%" and an empty code becomes "%%".
                    if (!string.IsNullOrEmpty(strItemNo) && strItemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(strItemNo))
                    {
                        strItemNo += "%";
                    }
                    else
                    {
                        strItemNo = "%" + strItemNo + "%";
                    }
                }
            }
            SqlParameter[] paras = new List<SqlParameter>{
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", strItemNo)
            }.ToArray();
            _curBranchNo = curBranchNo;
            string sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            // The CASE gives '' for a row whose item_no equals @itemno literally, so that row
            // sorts first. This only applies when no wildcard was added.
            if (strItemNo != "")
            {
                sql = sql + @" order by case when ii.item_no = @itemno then '' else ii.item_no END ";
            }
           List<SOItemDTO> result = this.Repository.Database.SqlQuery<SOItemDTO>(sql, paras).ToList();
           // Only rows with SeasonalGoods "1" are kept, here and after the retry below.
           result = result.Where(t => t.SeasonalGoods.Equals("1")).ToList();

            // When the exact_or_vague setting is "1", hits are narrowed to rows whose par or any
            // pcode column holds the bare code.
            string exactOrVague = base.sysSetSrv.GetSystemValByVarId("exact_or_vague", "0", true);
            if (!string.IsNullOrEmpty(exactOrVague) && exactOrVague == "1")
            {
                // Strips the wildcards to get the bare code for comparing with par and the pcode
                // values.
                string tempItemNo = strItemNo.Replace("%", "");
                var itemCodeList = result.Select(t => t.item_no).ToList();
                var strAllItemCode = string.Join("|", itemCodeList.ToArray());
                // Each pcode column holds codes separated by "|". For example, "A1|A2" matches the
                // bare code "A2" but not "A".
                var resultTem = result.Where(
                    t => t.par == tempItemNo 
                    || t.pcode1.Split('|').Contains(tempItemNo) 
                    || t.pcode2.Split('|').Contains(tempItemNo)
                    || t.pcode3.Split('|').Contains(tempItemNo)
                    || t.pcode4.Split('|').Contains(tempItemNo)
                    || t.pcode5.Split('|').Contains(tempItemNo)
                    || t.pcode6.Split('|').Contains(tempItemNo)
                    || t.pcode7.Split('|').Contains(tempItemNo)
                    || t.pcode8.Split('|').Contains(tempItemNo)
                    || t.pcode9.Split('|').Contains(tempItemNo)
                    || t.pcode10.Split('|').Contains(tempItemNo)
                    ).ToList();
                // The narrowed list replaces the result only when it is non-empty. Otherwise the
                // full result stays, unless an exact match allows the retry below.
                if (resultTem.Count > 0)
                {
                    result = resultTem;
                }
                else
                {
                    // The retry sets isItemExactMatch to false in the caller's dictionary, so
                    // getItemsEx later sees it as false too. The pattern wraps the unchanged exact
                    // code in % on both sides.
                    if (isItemExactMatch)
                    {
                        //先精准匹配，如果没有再模糊匹配(只有在精确匹配时起作用)
                        queryParams["isItemExactMatch"] = false;
                        sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
                        var paras2 = new List<SqlParameter>{
                            new SqlParameter("@branchno", stockNo),
                            new SqlParameter("@itemno",  "%" + strItemNo + "%")
                        }.ToArray();
                        result = this.Repository.Database.SqlQuery<SOItemDTO>(sql, paras2).ToList();
                        result = result.Where(t => t.SeasonalGoods.Equals("1")).ToList();
                    }
                }
            }
            if (result.Count > 1)
            {
                // The cache key uses the search pattern, for example
                // "SO_%abc%__cls_ItemListCache", not the item code as typed.
                _cache.Add("SO_" + strItemNo + "__cls_ItemListCache", result);
                return result.Count;
            }
            if (result.Count == 1)
            {
                //queryParams中有filterItemNoType参数时，暂定其值为0表示单品，其商品类型为1是返回，否则提示错误消息
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // Any non-empty filterItemNoType keeps only rows whose item_no_type is "1".
                    // Its own value is used only to describe the type in the message.
                    result = result.Where(r => r.item_no_type == "1").ToList();
                    if (result.Count == 0)
                    {
                        var strFilterItemNoType = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + strPreItemNo + "】属于【" + strFilterItemNoType + "】,不允许" + strFilterItemNoType + "发生业务！";
                        return 0;
                    }
                }
                // Builds the full DTO from the single remaining row, passing along the
                // fresh-barcode values.
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, result.First(), discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
                return 1;
            }
            else if (result.Count == 0)
            {
                msg = "该商品【" + strPreItemNo + "】不存在或者无效！";
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// 补充商品的零售、进货和成本价信息
        /// </summary>
        /// <param name="item">商品对象</param>
        /// <param name="stockNo">仓库编号</param>
        /// <param name="queryParams">查询参数</param>
        private void CompletePriceInfo_new(SOItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The dictionary indexer throws KeyNotFoundException when supplyNo is absent, so
            // callers must supply it.
            string curSupplyNo = (string)queryParams["supplyNo"];
            List<PriceDTO> priceList = GetBasePrice(stockNo, curSupplyNo, new List<string>() { item.item_no });
            List<PriceDTO> salePriceList = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            List<PriceDTO> avgCostList = GetAvgCost(new List<string>() { item.item_no }, stockNo);//价格平均成本
            //base_price
            if (priceList.Any())
            {
                item.base_price = priceList.First().price;
            }
            if (salePriceList.Any())
            {
                item.sale_price = salePriceList.First().price;
            }
            if (avgCostList.Any())
            {
                item.avg_cost = avgCostList.First().price;
            }
        }


        private List<SOItemDTO> Convert2ItemDTO_New(List<SOItemDTO> items)
        {
            foreach (var item in items)
            {
                // Cost falls back to 0 when there is no average cost.
                item.cost_price = item.avg_cost ?? 0;
                item.tax = item.sale_tax;
                
                item.cost_amt = 0;
                // spec must be set from purchase_spec before com_price uses it.
                item.spec = item.purchase_spec;
                // For example, a valid_price of 12.5 and a spec of 6 give 75. A null price counts
                // as 0 and a null spec as 1.
                item.com_price = item.valid_price.GetValueOrDefault(0)*item.spec.GetValueOrDefault(1);
                
            }
            // The items are changed in place, and the same list is returned.
            return items;
        }

    }
}
