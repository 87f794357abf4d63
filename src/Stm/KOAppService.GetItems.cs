/*
 * Looks up the goods for one item entry and reports how many candidates match. It reads options
 * from queryParams, turns a fresh-goods barcode into its item code, and builds a base query, using
 * a place-aware variant only when requirePlace is given. It then applies the extra filter
 * expressions, caps the rows, and validates and de-duplicates them. A return of 1 means itemDTO
 * was filled by getItemsEx; 0 means rejection with msg set; any other count means no single match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.Stm
{

    /// <summary>
    /// 服务：获取缺货单、缺货单明细数据
    /// 重载方法：根据条件，获取缺货单
    /// 重载方法：根据条件，获取缺货单对应的明细
    /// </summary>
    public partial class KOAppService
    {
        #region 商品输入
        /// <summary>
        /// 查找商品
        /// </summary>
        /// <param name="queryParams">查询参数{popQueryParams}</param>
        /// <param name="itemDTO">需要返回的商品DTO</param>
        /// <param name="msg">需要返回的错误消息</param>
        /// <returns></returns>
        /// queryParams查询数据形式如下：
        /// [
        ///     {"sLike":"商品编码/名称","stockNo":1,"priceTypeApply":"门店定价","showStockTyp":"ALL","isItemExactMatch":"0/1","popPageSizeSet":200,"itemTypeApply":["1/2","3"]}
        /// ]
        public override int GetItems(string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo, out KOItemDTO itemDTO, ref string msg)
        {
            // itemDTO is null on every path that does not return 1.
            itemDTO = null;

            #region 属性设置
            // Absent keys fall back to defaults: not exact match, 200 rows and empty strings.
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            string requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";

            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";
            // The configured fresh-goods barcode prefix, read with "22" as the fallback argument.
            string fresh_itemno = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string freshItemCode = "";
            bool freshItem = false;
            bool freshBarWeigh = false;
            decimal barWeighAmt = 0;
            decimal freshAmt = 0;
            // Parsing only happens when a prefix is configured and the raw input starts with it.
            if (!string.IsNullOrEmpty(fresh_itemno) && itemNo.StartsWith(fresh_itemno))
            {
                FreshItemParse(fresh_itemno, itemNo.Trim(), out freshItemCode, out freshItem, out freshBarWeigh, out barWeighAmt, out freshAmt);
                if (freshItem)
                {
                    // From here on the parsed code replaces the scanned barcode, both in matching
                    // and in the error message.
                    itemNo = freshItemCode;
                }
            }
            #endregion

            #region 查询数据逻辑
            IQueryable<InnerItemInfo> queryableItems = null;
            // Only whether requirePlace is empty matters here; its value is not passed on.
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryableItems = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
            }
            else
            {
                queryableItems = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, isItemExactMatch);
            }

            List<Expression<Func<InnerItemInfo, bool>>> filterExpLst = CreateOnItemEnterWhereExpr(queryParams);
            if (filterExpLst != null && filterExpLst.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> filterExp in filterExpLst)
                {
                    // Each Where is chained, so all filter expressions must hold together.
                    queryableItems = queryableItems.Where(filterExp);
                }
            }

            // The row cap is applied to the query before ToList, so at most popPageSizeSet rows
            // are loaded.
            List<InnerItemInfo> queriedItemLst = queryableItems.Take(popPageSizeSet).ToList();

            if (queriedItemLst.Count == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // filterItemNoType is a string, so Contains is a substring test of combine_sta
                    // against it; this check runs only when exactly one row came back.
                    queriedItemLst = queriedItemLst.Where(p => filterItemNoType.Contains(p.combine_sta) == false).ToList();
                    if (queriedItemLst.Count == 0)
                    {
                        var itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }

            //校验
            List<InnerItemInfo> queriedItemLstEx = null;

            // ValidateItems returning 0 means it rejected the rows and left its reason in msg.
            int retCode = ValidateItems(queriedItemLst, itemNo, out queriedItemLstEx, ref msg);
            if (retCode == 0) return 0;

            List<DistinctInnerItemInfo> queriedItemLstCheckd = DistinctQueryableItems(queriedItemLstEx);

            // With zero or several rows, an exact match on item_no, item_subno or item_rem can
            // still single out one item; otherwise the raw count is returned with itemDTO null.
            if (queriedItemLstCheckd.Count != 1)
            {
                List<DistinctInnerItemInfo> specificItemLst = queriedItemLstCheckd.FindAll(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (specificItemLst.Count == 1)
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, freshItem, freshBarWeigh, freshAmt, specificItemLst[0]);
                    return 1;
                }
                return queriedItemLstCheckd.Count;
            }
            else
            {
                var item = queriedItemLstCheckd.First();
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, freshItem, freshBarWeigh, freshAmt, item);
                return 1;
            }
            #endregion
        }

        #endregion
    }
}
