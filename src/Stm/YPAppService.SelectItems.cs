/*
 * Builds the candidate item list for selection by composing one item query and then evaluating it
 * with Count and ToList in LoadSelectItems. The type argument picks a class, brand or supplier
 * filter, and each of these starts from GetItemsByBaseWhere. That base query adds code or name
 * search, a validity filter, expressions built from the query parameters and a combine_sta
 * exclusion. LoadSelectItems may then narrow it to a shelf place's items, cap or page it, remove
 * duplicates and map the rows to YPItemDTO.
 */
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService
    {
        #region 重写

        /// <summary>
        /// 装载待选商品列表(分页)
        /// </summary>
        public virtual List<YPItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<YPItemDTO> ret = new List<YPItemDTO>();
            total = 0;

            IQueryable<InnerItemInfo> queryable = null;
            // Type values other than "cls", "brand" and "supply" match no case and leave queryable
            // null.
            switch (type)
            {
                case "cls":
                    queryable = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    queryable = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    queryable = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            //按货架商品过滤范围，用于门店商品盘点
            if (IsOpenPalceChoose())
            {
                
                string placeNo = "";
                // The place filter applies only when the option is on and place_no holds a
                // non-empty value.
                if (dicQueryParams.ContainsKey("place_no") && !String.IsNullOrEmpty(Convert.ToString(dicQueryParams["place_no"])))
                {
                    placeNo = (string)dicQueryParams["place_no"];
                
                    List<String> palcelist = QueryPalceItemInfoList(placeNo);
                    IQueryable<InnerItemInfo> innerItems = queryable;
                    queryable = WhereItemRange(innerItems, palcelist);
  
                }
            }
            // When either paging argument is null, the rows are ordered by item_no and capped at
            // the pop_pagesize_set value, default "200". A value of 0 or less leaves them
            // uncapped. A non-numeric setting makes Convert.ToInt32 throw FormatException.
            if (pageIndex == null || pageSize == null)
            {
                string pageSizeStr = _sysSetSrv.GetSystemValByVarId("pop_pagesize_set", "200", true);
                if (Convert.ToInt32(pageSizeStr) > 0)
                {
                    queryable = queryable.OrderBy(p => p.item_no).Take(Convert.ToInt32(pageSizeStr));
                }
            }
            // The cap above is applied before duplicates are removed, so an unpaged call can
            // return fewer rows than the cap.
            IQueryable<DistinctInnerItemInfo> distQueryable = DistinctQueryableItems(queryable);

            // total counts distinct items before paging, so it gives the full match count, not the
            // size of this page.
            total = distQueryable.Count();

            IQueryable<DistinctInnerItemInfo> returnQueryable = distQueryable;
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based. For example, pageIndex 3 and pageSize 20 skip 40 rows and
                // take the next 20, which are rows 41 to 60 by item_no.
                returnQueryable = distQueryable.OrderBy(i=>i.item_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            List<YPItemDTO> result = Convert2ItemDTO(returnQueryable).ToList();
            if (result != null && result.Count > 0)
            {
                ret.AddRange(result);
            }

            return ret;
        }
        /// <summary>
        /// 根据类别编码装载备货商品列表
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsByClsNo(
            string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> queryable;

            var item = new
            {
                id = id
            };

            queryable = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            // A blank or whitespace-only id adds no class filter, so every base-query item is
            // kept.
            if (!string.IsNullOrEmpty(item.id.Trim()))
            {
              
                // Class codes match by prefix, and the comparison uses the untrimmed id. For
                // example, id "01" keeps items with class "0102" and "01".
                queryable = from i in queryable
                            where i.item_clsno.Substring(0, item.id.Length) == item.id
                            select i;
            }

            return queryable;
        }
        /// <summary>
        ///根据品牌编码装载备货商品列表
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBrandNo(
            string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> queryable;

            var item = new
            {
                id = id
            };

            queryable = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            if (!string.IsNullOrEmpty(item.id.Trim()))
            {
                // Brand codes match exactly when brand_one_level_6bit is "1". Otherwise they match
                // by prefix on the id's length, as class codes do.
                string brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(brandOneLevel6Bit))
                {
                    queryable = from i in queryable
                                where i.item_brand == item.id
                                select i;
                }
                else
                {
                    queryable = from i in queryable
                                where i.item_brand.Substring(0, item.id.Length) == item.id
                                select i;
                }
            }

            return queryable;
        }
        /// <summary>
        /// 根据供应商编码装载备货商品列表
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsBySupplyNo(
            string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> queryable;

            var item = new
            {
                id = id
            };

            queryable = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            // Unlike class and brand, the supplier code must equal main_supcust exactly, and a
            // blank id adds no filter.
            if (!string.IsNullOrEmpty(item.id.Trim()))
            {
                queryable = from i in queryable
                            where i.main_supcust == item.id
                            select i;
            }

            return queryable;
        }
        /// <summary>
        /// 根据基本查询条件返回商品库基本IQueryable对象
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(
            string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // The "itemNo" parameter is the code or name search text, and it is empty when the key
            // is absent.
            string queryCode = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";

            var filterItem = new
            {
                filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : ""
            };

            IQueryable<InnerItemInfo> queryable;
            // Search is applied first, then the validity filter, then the extra conditions. Each
            // step narrows the query from the step before.
            queryable = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, queryCode);
            queryable = GetValidQueryableItems(queryable);

            List<Expression<Func<InnerItemInfo, bool>>> whereList = CreateSelectItemWhereExpr(dicQueryParams);
            // Each expression is added with its own Where, so an item must satisfy every one of
            // them.
            if (whereList != null && whereList.Count > 0)
            {
                foreach (var whereExpr in whereList)
                {
                    queryable = queryable.Where(whereExpr);
                }
            }

            if (!string.IsNullOrEmpty(filterItem.filterItemNoType))
            {
                // String.Contains tests for a substring, so an item is dropped when its
                // combine_sta appears inside the filterItemNoType text. For example, "12" excludes
                // items whose combine_sta is "1", "2" or "12".
                queryable = from t in queryable
                            where !filterItem.filterItemNoType.Contains(t.combine_sta)
                            select t;
            }

            return queryable;
        }


        #endregion 重写
    }
}
