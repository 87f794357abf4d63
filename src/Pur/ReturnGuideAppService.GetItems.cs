/*
 * Looks up items in a stock location by a typed code and returns how many matched. The code is
 * first run through ItemConvert and, if it starts with the fresh-item prefix, through
 * FreshItemParse. Unless exact matching is requested, it is wrapped in wildcards before the SQL
 * from GetItemsByBaseWhereSQL runs. Several matches are cached and their count returned. One match
 * is checked against the requested item type and passed to GetItemsEx to fill the DTO, and no
 * match sets msg and returns 0. The operator's branch sets the instance flag isJiaMengPurchase,
 * and _curOperId and _curBranchNo are stored before the query builder is called.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ReturnGuideAppService
    {
        /// <summary>
        /// The return value is the match count: above 1 means the list is cached and itemDTO stays
        /// null, 1 means itemDTO is filled, and 0 means msg holds the reason.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out ROItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            var isProCodeOpen = base.SysSettingSrv.IsProCodeOpen();
            var useMainSup = _poSetSrv.UseMainSupply();
            var freshItemPre = _poSetSrv.PosPluFreshNo();
            // A missing key means fuzzy matching.
            var isItemExactMatch = Convert.ToBoolean(queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false);


            var popPageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            // itemNoCurrent keeps the raw input for messages, because itemNo is rewritten below.
            var itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : ""); var itemNoCurrent = itemNo;
            var filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : "");
            var requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? queryParams["requirePlace"] : "");
            // An empty conversion result leaves the raw code in place.
            var parseItemNo = ItemConvert(itemNo);
            if (!string.IsNullOrEmpty(parseItemNo))
                itemNo = parseItemNo;
            var freshItemPreInput = freshItemPre;
            var resultItemNo = "";
            var actualSalesOccur = false;
            var legalFreshItem = false;
            var storePrice = 0M;
            var amtScaleRate = 0M;
            // Only codes that begin with a non-empty fresh prefix are parsed. resultItemNo
            // replaces the code only when actualSalesOccur is set, and the price and scale outputs
            // are passed on to GetItemsEx.
            if (!string.IsNullOrEmpty(freshItemPreInput) && itemNo.StartsWith(freshItemPreInput))
            {
                FreshItemParse(freshItemPreInput, itemNo.Trim(), ref resultItemNo, ref actualSalesOccur, ref legalFreshItem, ref storePrice, ref amtScaleRate);
                if (actualSalesOccur)
                    itemNo = resultItemNo;
            }

            // For fuzzy search, "123" is sent as "%123%", the SQL wildcard form.
            if (!isItemExactMatch)
                itemNo = "%" + itemNo + "%";
            var parames = new List<SqlParameter>
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo)
            };

            // The flag is reset on each call and stays false when no operator row is found.
            isJiaMengPurchase = false;
            _curOperId = curOperId;
            _curBranchNo = curBranchNo;
            var isJia = Repository.t_sys_operator.Join(Repository.t_bd_branch_info, op => op.branch_no, br => br.branch_no, (op, br) => new { op = op, br = br }).Where(p => p.op.oper_id == curOperId).Select(p => new { branch_header = p.br.branch_header, trade_type = p.br.trade_type }).FirstOrDefault();
            if (isJia != null)
            {
                // Because && binds tighter than ||, the flag is set for trade_type "1", or for a
                // branch_header that is neither "0000" nor empty.
                if (isJia.trade_type == "1" || isJia.branch_header != "0000" && isJia.branch_header != "")
                {
                    isJiaMengPurchase = true;
                }
            }

            var sqlSelect = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            var itemList = Repository.Database.SqlQuery<ROItemDTO>(sqlSelect, parames.ToArray())
                .ToList();
            if (itemList.Count > 1)
            {
                // The cache key uses itemNo after wrapping, for example "%123%_ItemListCache".
                _cache.Add(itemNo + "_ItemListCache", itemList);
                return itemList.Count;
            }
            else
            {
                if (itemList.Count == 1)
                {
                    if (!string.IsNullOrEmpty(filterItemNoType))
                    {
                        // combine_sta is read before filtering so the message can still describe
                        // the item after it is filtered out.
                        var combineSta = itemList[0].combine_sta;
                        itemList = itemList.Where(p=>p.ItemNoType == filterItemNoType ||
                                                 (filterItemNoType == "7" && p.IsBigPackageItem))
                            .ToList();
                        if (itemList.Count == 0) 
                        {
                            var type = GetItemNoTypeDesc(combineSta);
                            msg = "该商品【" + itemNoCurrent + "】属于【" + type + "】,不允许" + type + "发生业务！";
                            return 0;
                        }
                    }
                }
                else
                {
                    // This branch is reached only with zero matches. Supplier validation runs
                    // first, and when it returns 0 its own msg is kept.
                    if (ValidItemSup(itemNoCurrent, curOperId, queryParams, ref msg) == 0)
                    {
                        return 0;
                    }
                    if (itemList.Count == 0)
                    {
                        msg = "该商品【" + itemNoCurrent + "】不存在或者无效！";
                        return 0;
                    }
                }
            }

            // At this point itemList holds exactly one item.
            var item = itemList.First();
            GetItemsEx(ref itemDTO, ref msg, isProCodeOpen, actualSalesOccur,
                legalFreshItem, storePrice, amtScaleRate, item);
            return 1;
        }
    }
}
