/*
 * Resolves a scanned or typed item code to one item record for a document line, and builds the
 * reference-price panel for an item. GetItems reads its options from queryParams and rewrites
 * fresh-item barcodes that start with the configured prefix. It then queries, filters, caps,
 * validates and de-duplicates the matches, and builds an item DTO only when a single candidate can
 * be chosen. LoadReferenceInfo fetches stock prices and enriches them with stock and price data,
 * passing along queryParams, which it may extend with the target branch of a DO sheet. It then
 * zeroes any price the operator has no grant to see.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class CHAppService
    {
        /// <summary>
        /// Returns 1 with itemDTO filled when one item is resolved. Returns 0 when validation or
        /// the item-number-type filter rejects the match, with msg holding the reason. Otherwise it
        /// returns the number of distinct candidates and leaves itemDTO null.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo, out CHItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            // Defaults to 200 when popPageSizeSet is absent; this caps how many candidate rows are
            // fetched below.
            int itemRetrieveCount = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            // Fresh-item barcode prefix from system settings, falling back to 22 when unset.
            string promotionStarNo = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string tempItemNo = ""; bool pfisFreshCoupon = false, pfisFreshWeigh = false;
            decimal pfweightCoupon = 0, pweightCoupon = 0;

            #region 商品优化
            var itemNo1 = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            var filterItemNoType1 = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            var requirePlace1 = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            var discount1 = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";

            #region 生鲜商品处理
            // Only codes starting with the prefix are parsed. When the parse reports a coupon-type
            // fresh code, the extracted item number replaces the scanned code for every later
            // lookup and comparison. The parsed flags and weights are passed on to getItemsEx.
            if (!string.IsNullOrEmpty(promotionStarNo) && itemNo1.StartsWith(promotionStarNo))
            {
                FreshItemParse(promotionStarNo, itemNo1.Trim(), ref tempItemNo, ref pfisFreshCoupon,
                    ref pfisFreshWeigh, ref pfweightCoupon, ref pweightCoupon);
                if (pfisFreshCoupon == true)
                {
                    itemNo1 = tempItemNo;
                }
            }
            #endregion
            //s_item_ex.method822层级关系调整
            IQueryable<InnerItemInfo> tempItems;

            // A non-empty requirePlace switches to the query that also matches on item name and
            // place.
            if (string.IsNullOrEmpty(requirePlace1))
            {
                //isItemExactMatch    精确匹配 910001
                tempItems = GetLikeQueryableItems(stockNo, curOperId, itemNo1, isItemExactMatch);
            }
            else
            {
                tempItems = this.GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo1, isItemExactMatch);
            }

            //s_item_ex.method822
            var onItemEnterWhereExpr = CreateOnItemEnterWhereExpr(queryParams);
            // Each extra filter is appended as another Where, so they combine as AND before Take
            // limits the rows.
            if (onItemEnterWhereExpr != null && onItemEnterWhereExpr.Count > 0)
            {
                foreach (var expr in onItemEnterWhereExpr)
                {
                    tempItems = tempItems.Where(expr);
                }
            }
            //s_item_ex.method822
            List<InnerItemInfo> rs0 = tempItems.Take(itemRetrieveCount).ToList();
            // The type filter applies only when exactly one row came back, so with several rows
            // items of the excluded type stay in the list. Example: the code matches one item
            // whose item_no_type equals filterItemNoType, the list empties, and the message is set
            // with a return of 0.
            if (rs0.Count == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType1))
                {
                    rs0 = rs0.Where(p => p.item_no_type != filterItemNoType1).ToList();
                    if (rs0.Count == 0)
                    {
                        string strItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType1);
                        msg = "该商品【" + itemNo1 + "】属于【" + strItemNoTypeDesc + "】,不允许" + strItemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }

            List<InnerItemInfo> queryableItems = null;
            // A result of 0 stops the lookup; otherwise queryableItems holds the rows used for
            // de-duplication.
            int returnC = ValidateItems(rs0, itemNo1, out queryableItems, ref msg);
            if (returnC == 0) return 0;

            //去重
            List<DistinctInnerItemInfo> distinctQueryableItems = DistinctQueryableItems(queryableItems);
            // With several distinct items, an exact item_no match wins: input 1001 matching 1001
            // and 10012 resolves to 1001. With no distinct items, FindAll finds nothing and 0 is
            // returned.
            if (distinctQueryableItems.Count != 1)
            {
                List<DistinctInnerItemInfo> sameDistinctItems = (distinctQueryableItems.FindAll(p => p.item_no == itemNo1));

                if (sameDistinctItems.Count == 1)
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount1,
                        pfisFreshCoupon, pfisFreshWeigh, pfweightCoupon, sameDistinctItems[0]);
                    return 1;
                }
                else
                {
                    return distinctQueryableItems.Count;
                }
            }
            else
            {
                // Exactly one distinct item remains, so it is used even if its item_no differs
                // from the input.
                var item = distinctQueryableItems.First();
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount1,
                    pfisFreshCoupon, pfisFreshWeigh, pfweightCoupon, item);
                return 1;
            }

            #endregion

        }




        public override ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, string loginBranchNo,
            string operId, Dictionary<string, object> queryParams)
        {
            //参考信息的显示：1、本分店的零售价 2、商品所在门店的零售价，包含商品没有先分发到门店（st in 1,2)重分发到门店的情况。
            POItemService itemService = new POItemService();
            ReferenceInfoDTO dto = new ReferenceInfoDTO();
            // Both settings must equal "1" for true to be passed to GetItemStockPrice; any other
            // value passes false.
            if (base.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0", true) == "1" && base.SysSettingSrv.GetSystemValByVarId("LoadReferenceByStock", "0", true) == "1")
            {
                //参考信息的显示：1、本分店的零售价 2、商品所在门店的零售价，包含商品没有先分发到门店（st in 1,2)重分发到门店的情况。            
                dto = itemService.GetItemStockPrice(itemNo, branchNo, true);
            }
            else {
                dto = itemService.GetItemStockPrice(itemNo, branchNo, false);
            }
          
            // VoucherNo must be present in queryParams, since the indexer is read directly.
            var doSheetNo = queryParams["VoucherNo"] as string;

            t_im_sheet_master thisSheet = base.Repository.t_im_sheet_master.FirstOrDefault(e => e.trans_no == "DO" && e.sheet_no.Trim() == doSheetNo);
            if (thisSheet != null)
            {
                // dBranchNo must not already be in queryParams, because Add is used.
                queryParams.Add("dBranchNo", thisSheet.d_branch_no.Trim());
            }
            IOperGrantService operGrantSrv = new OperGrantService();
            List<PriceGrantType> grantInfo = operGrantSrv.GetPriceRights(operId);

            // These updates run after dBranchNo is added, so they receive the extended dictionary.
            UpdateStockInfoForReferenceInfo(dto, loginBranchNo, queryParams);
            UpdatePriceInfoForReferenceInfo(dto, loginBranchNo, queryParams);
            var combiItem = base.Repository.t_bd_item_combsplit.Where(x => x.item_no == itemNo).FirstOrDefault();
            if (combiItem != null)
            {
                // The price is overridden only for a combination item whose comb_item_no equals
                // itemNo and whose combine_sta is "4".
                var itemInfo = base.Repository.t_bd_item_info.Where(x => x.item_no == itemNo && combiItem.comb_item_no == x.item_no && x.combine_sta == "4").FirstOrDefault();
                if (itemInfo != null)
                {
                    dto.price = itemInfo.price;
                }
            }

            // AllGrant satisfies this check on its own; without either right, the promotional
            // price column is hidden.
            if (!grantInfo.Contains(PriceGrantType.ActivityPriceUnAudited) && !grantInfo.Contains(PriceGrantType.AllGrant))
            {
                //下面赋值为0，界面上就隐藏了参考信息里面，促销零售价那一列 0097735: [ESHOP-5.0 GARRITIX] 活动价授权模式未勾选，点销售时还是显示促销零售价
                dto.sale_price = 0;
            }

            // Without the store-center price right or AllGrant, all four regular price fields are
            // zeroed.
            if (!grantInfo.Contains(PriceGrantType.StoreCenterPriceManage) && !grantInfo.Contains(PriceGrantType.AllGrant))
            {
                dto.price = 0;
                dto.top_price = 0;
                dto.bottom_price = 0;
                dto.last_price = 0;
            }

            return dto;

        }
    }
}
