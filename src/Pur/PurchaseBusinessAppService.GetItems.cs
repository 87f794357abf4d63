/*
 * Turns a typed or scanned item code into one item DTO for a purchase line. GetItems reads the
 * item code and optional filters from queryParams, and unwraps fresh-food PLU barcodes through
 * FreshItemParse. It then builds an item query, narrows it to the branch's own item list and to
 * any extra where-expressions, and loads it. One hit is checked against the main supplier and the
 * excluded item style; other counts go through ValidItemSup. ValidateItems and
 * DistinctQueryableItems then narrow the list, and a single remaining item is priced, converted
 * and adjusted for fresh quantities. With exact matching on, a fuzzy second pass follows whenever
 * the exact pass validates no items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using System.Data.Entity;
using Quartz;
using System.Net.Http;

using EVMETOR.ESHOP5.Common;

using System.Security.Cryptography;
using Entity = EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Gma.QrCodeNet.Encoding;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购业务服务类
    /// </summary>
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>





    {
        #region 录入品种后，查询
        /// <summary>
        /// 录入品种后查询商品信息（差件）
        /// </summary>
        /// <param name="stockNo">仓位编码</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">当前用户编码</param>
        /// <returns></returns>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out TItemDTO itemDTO, ref string msg)
        {
            // Reused by both the exact and the fuzzy pass, so the second pass overwrites whatever
            // the first one loaded.
            List<InnerItemInfo> allDistinctItems;
            int results;
            List<Expression<Func<InnerItemInfo, bool>>> whereExprs;
            // A missing key gives an empty string, so an empty itemNo still reaches the queries
            // below.
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            // Set to null first so that every return other than the single-item path leaves the
            // caller with no DTO.
            itemDTO = null;

            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : "");

            string requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? queryParams["requirePlace"] : "");

            // "22" is the fallback prefix passed to the settings lookup; only codes starting with
            // the configured prefix are treated as fresh-food PLU codes.
            string pluFreshItemNo = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string tempItemNo = "";
            bool isFreshItemSale = false;
            // The flags and quantities stay false and 0 unless FreshItemParse sets them, so
            // ordinary codes pass through FreshItem unchanged.
            bool isFreshStockOut = false;
            decimal wQty = 0;
            decimal rQty = 0;
            if (!string.IsNullOrEmpty(pluFreshItemNo) && itemNo.StartsWith(pluFreshItemNo))
            {
                // The trimmed code is parsed, but itemNo is replaced only when the parse reports a
                // sale code; otherwise the full barcode is used for the lookup.
                FreshItemParse(pluFreshItemNo,itemNo.Trim(), out tempItemNo,out isFreshItemSale, out isFreshStockOut, out wQty, out rQty);
                if (isFreshItemSale)
                {
                    itemNo = tempItemNo;
                }
            }

            //是否精确匹配商品
            _isItemExactMatch = _sysSrv.GetSystemValByVarId("isItemExactMatch", "0", true).Equals("1");

            // Becomes true when the branch restriction below is applied; a restricted lookup then
            // skips the main-supplier check.
            bool isSelfBranch = false;

            //当前登录用户所在门店
            var isSelfStore = (from op in Repository.t_sys_operator
                               join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                               where op.oper_id == curOperId
                               select new { br.branch_header, br.trade_type })
                              .FirstOrDefault();

            // Stays an IQueryable so that every Where below joins one database query, which runs
            // only at ToList.
            IQueryable<InnerItemInfo> itemQueryable;
            // Exact pass: the same steps as the fuzzy pass further down, but with exact matching
            // requested from the query builders.
            if (_isItemExactMatch)
            {
                if (string.IsNullOrEmpty(requirePlace))
                {
                    itemQueryable = this.GetLikeQueryableItems(stockNo, curOperId, itemNo, _isItemExactMatch);
                }
                else
                {
                    itemQueryable = this.GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, _isItemExactMatch);
                }

                // Null when the operator has no joined branch row; the lookup then has no branch
                // restriction.
                if (isSelfStore != null)
                {
                    #region 自营，只限定自己的
                    //如果当前用户所在门店为自营门店，则仅自己门店的商品
                    if (isSelfStore.trade_type == "1" || (isSelfStore.branch_header != "0000" && isSelfStore.branch_header != ""))
                    {
                        // The restricting branch is the current branch when trade_type is "1";
                        // otherwise it is the branch_header of the operator's branch.
                        isSelfBranch = true;

                        //取得本店商品基础数据
                        string branchNoStr = isSelfStore.trade_type == "1" ? curBranchNo : isSelfStore.branch_header;
                        // Loaded into memory first, so the Contains below is sent to the database
                        // as a list of item codes with status "1" for that branch.
                        var supItemLst = (from its in Repository.t_bd_item_self
                                          where its.branch_no == branchNoStr &&
                                             its.status == "1"
                                          select its.item_no).ToList();

                        itemQueryable = itemQueryable.Where(i => supItemLst.Contains(i.item_no));
                    }
                    #endregion
                }

                // A null or empty list adds no filter.
                whereExprs = CreateOnItemEnterWhereExpr(queryParams);
                if (whereExprs != null && whereExprs.Count > 0)
                {
                    foreach (var whereExpr in whereExprs)
                    {
                        itemQueryable = itemQueryable.Where(whereExpr);
                    }
                }
                allDistinctItems = itemQueryable.ToList();

                // Only a single hit is checked against supplier and style here; zero or several
                // hits are checked by ValidItemSup instead.
                if (allDistinctItems.Count == 1)
                {
                    if (_poSetSrv.UseMainSupply() && !isSelfBranch)
                    {
                        var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");
                        // If supplyNo is absent it compares as an empty string. For example,
                        // supplier "S01" selected and main_supper "S02" empties the list and
                        // returns 0 with a message.
                        allDistinctItems = allDistinctItems.Where(x => x.main_supper == supplyNo).ToList();
                        if (allDistinctItems.Count == 0)
                        {
                            msg = $"该商品【{itemNo}】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }

                    if (!string.IsNullOrEmpty(filterItemNoType))
                    {
                        // An item whose item_style equals filterItemNoType is removed, and the
                        // message names that style's description.
                        allDistinctItems = allDistinctItems.Where(x => x.item_style != filterItemNoType).ToList();
                        if (allDistinctItems.Count == 0)
                        {
                            string itemnoTypoDesc = GetItemNoTypeDesc(filterItemNoType);
                            msg = $"该商品【{itemNo}】属于【{itemnoTypoDesc}】,不允许{itemnoTypoDesc}发生业务！";
                            return 0;
                        }
                    }
                }
                else
                {
                    // A result of 0 ends the lookup at once; msg is passed by ref so ValidItemSup
                    // can explain why.
                    if (ValidItemSup(itemNo, curOperId, queryParams, ref msg) == 0)
                    {
                        return 0;
                    }
                }

                //DISTINCT ALL ITEM INFO
                results = ValidateItems(allDistinctItems, itemNo, out List<InnerItemInfo> validItems, ref msg);
                // When validation leaves nothing, the method does not return here but falls
                // through to the fuzzy pass, which may overwrite msg.
                if (results != 0)
                {
                    // Collapses rows describing the same item, so several raw rows can still yield
                    // a single item.
                    List<DistinctInnerItemInfo> distinctInnerItems = DistinctQueryableItems(validItems);
                    if (distinctInnerItems.Count == 1)
                    {
                        var innerItemInfo = distinctInnerItems.First();

                        //只是基础信息的价格
                        CompletePriceInfo(innerItemInfo, stockNo, queryParams, curOperId, curBranchNo);
                        // Converted only after CompletePriceInfo, so the DTO carries the completed
                        // prices.
                        itemDTO = Convert2ItemDTO(innerItemInfo);

                        //处理鲜食品
                        if (isFreshItemSale && isFreshStockOut)
                        {
                            // Set before FreshItem runs, so FreshItem sees the quantity taken from
                            // the barcode.
                            itemDTO.real_qty = rQty;
                        }

                        FreshItem(itemDTO, isFreshItemSale, wQty, isFreshStockOut);

                        RefreshItemDTO(itemDTO);
                        return 1;
                    }
                    else
                    {
                        // Several distinct matches return their count with itemDTO still null.
                        return distinctInnerItems.Count;
                    }
                }
            }

            // Reached when exact matching is off, or when the exact pass validated no items; it
            // repeats every filter with matching set to false.
            if (string.IsNullOrEmpty(requirePlace))
            {
                itemQueryable = this.GetLikeQueryableItems(stockNo, curOperId, itemNo, false);
            }
            else
            {
                itemQueryable = this.GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, false);
            }

            // Same branch restriction as in the exact pass, rebuilt because itemQueryable was
            // replaced above.
            if (isSelfStore != null)
            {
                #region 自营，只限定自己的
                //如果当前用户所在门店为自营门店，则仅自己门店的商品
                if (isSelfStore.trade_type == "1" || (isSelfStore.branch_header != "0000" && isSelfStore.branch_header != ""))
                {
                    isSelfBranch = true;

                    //取得本店商品基础数据
                    string branchNoStr = isSelfStore.trade_type == "1" ? curBranchNo : isSelfStore.branch_header;
                    var supItemLst = (from its in Repository.t_bd_item_self
                                      where its.branch_no == branchNoStr &&
                                         its.status == "1"
                                      select its.item_no).ToList();

                    itemQueryable = itemQueryable.Where(i => supItemLst.Contains(i.item_no));
                }
                #endregion
            }

            whereExprs = CreateOnItemEnterWhereExpr(queryParams);
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var whereExpr in whereExprs)
                {
                    itemQueryable = itemQueryable.Where(whereExpr);
                }
            }
            // Executes the fuzzy query with all restrictions applied.
            allDistinctItems = itemQueryable.ToList();

            if (allDistinctItems.Count == 1)
            {
                if (_poSetSrv.UseMainSupply() && !isSelfBranch)
                {
                    var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");
                    allDistinctItems = allDistinctItems.Where(x => x.main_supper == supplyNo).ToList();
                    if (allDistinctItems.Count == 0)
                    {
                        msg = $"该商品【{itemNo}】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }

                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    allDistinctItems = allDistinctItems.Where(x => x.item_style != filterItemNoType).ToList();
                    if (allDistinctItems.Count == 0)
                    {
                        string itemnoTypoDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = $"该商品【{itemNo}】属于【{itemnoTypoDesc}】,不允许{itemnoTypoDesc}发生业务！";
                        return 0;
                    }
                }
            }
            else
            {
                // Same supplier check as in the exact pass; a result of 0 stops here.
                if (ValidItemSup(itemNo, curOperId, queryParams, ref msg) == 0)
                {
                    return 0;
                }
            }

            // Unlike the exact pass, a result of 0 is final and is returned with whatever message
            // ValidateItems set.
            results = ValidateItems(allDistinctItems, itemNo, out List<InnerItemInfo> validItems2, ref msg);
            if (results == 0)
            {
                return results;
            }
            List<DistinctInnerItemInfo> distinctInnerItems2 = DistinctQueryableItems(validItems2);
            if (distinctInnerItems2.Count == 1)
            {
                var innerItemInfo = distinctInnerItems2.First();

                //只是基础信息的价格
                CompletePriceInfo(innerItemInfo, stockNo, queryParams, curOperId, curBranchNo);
                itemDTO = Convert2ItemDTO(innerItemInfo);

                //处理鲜食品
                if (isFreshItemSale && isFreshStockOut)
                {
                    itemDTO.real_qty = rQty;
                }

                // The weight and stock-out flags parsed from a fresh-food code are applied to the
                // converted DTO.
                FreshItem(itemDTO, isFreshItemSale, wQty, isFreshStockOut);

                RefreshItemDTO(itemDTO);
                return 1;
            }
            else
            {
                // Returns the count of distinct matches; itemDTO stays null.
                return distinctInnerItems2.Count;
            }
        }
        #endregion
    }
}
