/*
 * Resolves an entered item code at a stock location to one item DTO. GetItems reads its options
 * from queryParams and may rewrite a code starting with the configured fresh prefix through
 * FreshItemParse. It then picks one of two query builders based on requirePlace, chains the
 * expressions from CreateOnItemEnterWhereExpr, caps the rows and passes them through ValidateItems
 * and DistinctQueryableItems. It returns 1 with itemDTO built by getItemsEx when a single item is
 * settled on; otherwise it returns 0 or the number of distinct candidates, leaving itemDTO null.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VSAppService
    {
        public virtual int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out VSItemDTO itemDTO, ref string msg)
        {
            // Set first so every early return leaves the out parameter null; only the two paths
            // that return 1 fill it.
            itemDTO = null;

            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";

            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";

            var requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";

            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";

            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;

            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;

            // The prefix comes from a system setting with "22" as the default; if it is empty,
            // fresh-code parsing is skipped.
            string freshU = _sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);

            string freshItemNo = "";

            bool isFreshU = false, isScale = false;

            decimal aQty = 0, aPrice = 0;

            if (!string.IsNullOrEmpty(freshU) && itemNo.StartsWith(freshU))
            {
                FreshItemParse(freshU, itemNo.Trim(), out freshItemNo, out isFreshU, out isScale, out aQty, out aPrice);

                // The entered code is replaced only when FreshItemParse reports it as a fresh
                // code, so a code that merely starts with the prefix is searched as typed.
                if (isFreshU)
                {
                    itemNo = freshItemNo;
                }
            }

            IQueryable<InnerItemInfo> innerItemInfoQ;

            if (string.IsNullOrEmpty(requirePlace))
            {
                innerItemInfoQ = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
            }
            else
            {
                innerItemInfoQ = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, isItemExactMatch);
            }

            #region 过滤

            var whereList = CreateOnItemEnterWhereExpr(queryParams);

            // A null or empty list leaves the query unchanged; each expression is chained with
            // Where, so a row must satisfy all of them.
            if (whereList != null && whereList.Count > 0)
            {
                foreach (var expr in whereList)
                {
                    innerItemInfoQ = innerItemInfoQ.Where(expr);
                }
            }

            #endregion

            // Take runs after the filters, so the limit (200 unless popPageSizeSet is given)
            // counts only matching rows.
            List<InnerItemInfo> lstInnerItemInfo = innerItemInfoQ.Take(popPageSizeSet).ToList();

            // The item-type exclusion applies only when exactly one row came back; with several
            // rows, rows of the excluded type stay in the list.
            if (lstInnerItemInfo.Count == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    lstInnerItemInfo = lstInnerItemInfo.Where(w => w.ItemNoType != filterItemNoType).ToList();

                    if (lstInnerItemInfo.Count == 0)
                    {
                        string aitemTypeDesc = GetItemNoTypeDesc(filterItemNoType);

                        msg = "该商品【" + itemNo + "】属于【" + aitemTypeDesc + "】,不允许" + aitemTypeDesc + "发生业务！";

                        return 0;
                    }
                }
            }

            List<InnerItemInfo> resultQ = new List<InnerItemInfo>();

            int resultItems = ValidateItems(lstInnerItemInfo, itemNo, out resultQ, ref msg);

            // A zero result from ValidateItems ends the call here with itemDTO still null.
            if (resultItems == 0) return resultItems;

            List<DistinctInnerItemInfo> resultDistinctQ = DistinctQueryableItems(resultQ);

            if (resultDistinctQ.Count == 1)
            {
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, resultDistinctQ.First());

                return 1;
            }
            else
            {
                //从返回的多条记录中，汰除一部分不符合要求的，剩下符合要求的记录。
                List<DistinctInnerItemInfo> filterList = resultDistinctQ.FindAll(delegate (DistinctInnerItemInfo a) { return a.ItemNo == itemNo; });

                // Among several distinct items, one whose ItemNo equals the entered code wins,
                // e.g. entering "100" when "100" and "1001" are returned selects "100".
                if (filterList.Count == 1)
                {
                    //代表有且只有一个SKU匹配才处理，否则得提示
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, filterList[0]);
                }
                else
                {
                    // No single exact match: the count is returned so the caller can treat the
                    // entry as ambiguous.
                    return resultDistinctQ.Count;
                }

                return 1;
            }
        }

        /// <summary>
        /// Overridable hook for the filters applied on item entry; by default it supplies only the
        /// base expressions built from the same query parameters.
        /// </summary>
        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
    }
}
