/*
 * Maintains the set of items shown on TV screens for each display group, and feeds the item picker
 * that fills those groups. The base-service overrides project stored rows into list and detail
 * DTOs. Save replaces a group's rows inside one transaction. LoadSelectItems builds one IQueryable
 * step by step: a text or place search, optional exclusions and a sale-flag filter, then a
 * category, brand or supplier filter. The rows are then de-duplicated, capped or paged, converted
 * and sorted in memory. QueryGroups and QueryBranchs give the lists of groups and branches that
 * the screen selects from.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 电视屏商品设置服务类
    /// </summary>
    public partial class ItemTVShowSetAppService
    {


        /// <summary>
        /// Override of the base list projection. The left join (into temp / DefaultIfEmpty) keeps a
        /// show row even when its item_no has no row in t_bd_item_info; item_name is then null
        /// instead of the row being dropped.
        /// </summary>
        protected override IQueryable<ItemShowListDTO> CreateBaseEntityDTO(IQueryable<t_bd_tv_show_item> entities)
        {
            var t = from i in entities
                    join tempa in Repository.t_bd_item_info
                    on i.item_no equals tempa.item_no into temp
                    from item in temp.DefaultIfEmpty()
                    select new ItemShowListDTO()
                    {
                        group_id = i.group_id,
                        item_no = i.item_no,
                        item_name = item.item_name
                    };
            return t;
        }

        /// <summary>
        /// Detail projection carries only item_no, so the detail DTO has no group or name data.
        /// </summary>
        protected override IQueryable<ItemShowDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_tv_show_item> entities)
        {
            var t = from i in entities
                    select new ItemShowDTO()
                    {
                        item_no = i.item_no
                    };
            return t;
        }

        /// <summary>
        /// Default list ordering is by item_no alone; it is wrapped in an anonymous type so the
        /// expression returns object.
        /// </summary>
        protected override Expression<Func<ItemShowListDTO, object>> CreateDefaultOrderByExpression()
        {
            return (t) => new { t.item_no };
        }

        /// <summary>
        /// 保存电视屏商品信息
        /// 重写基础方法
        /// </summary>
        /// <param name="data"></param>
        /// <param name="err"></param>
        /// <param name="focus"></param>
        /// <returns></returns>
        public bool Save(List<ItemShowListDTO> data, ref string err, FocusHelper focus = null)
        {
            // Empty input throws rather than returning false, because this check runs before the
            // try block. The delete below reads data[0], so at least one element is required.
            if (data == null || data.Count == 0)
                throw new ArgumentNullException("data");

            // Entities are collected first and added in one batch, so the delete and all inserts
            // are committed or rolled back together.
            List<t_bd_tv_show_item> entitys = new List<t_bd_tv_show_item>();
            try
            {
                using (var tran = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        //删除,保存(修改)永远都操作group_id=模板编号的数据
                        Repository.Database.ExecuteSqlCommand("delete from t_bd_tv_show_item where group_id=@group_id", new System.Data.SqlClient.SqlParameter("@group_id", data[0].group_id));
                        foreach (ItemShowListDTO dto in data)
                        {
                            var newEntity = new t_bd_tv_show_item()
                            {
                                item_no = dto.item_no,
                                group_id = dto.group_id
                            };
                            entitys.Add(newEntity);
                        }
                        this.Repository.Add(entitys);
                        this.Repository.Save();
                        tran.Commit();
                    }
                    catch (Exception e)
                    {
                        // On any failure the delete is undone too, so the group keeps its old
                        // items. The exception is rethrown to the outer catch.
                        tran.Rollback();
                        throw e;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Callers get failure as false plus the exception message in err, not as an
                // exception, except for the empty-input case above.
                err = e.Message;
                return false;
            }
        }


        /// <summary>
        /// 取电视屏商品分组列表
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="curOperId"></param>
        /// <returns></returns>
        public List<ItemClassDTO> QueryGroups(string pid, string curOperId)
        {
            // Loads every group row (the filter is always true), ordered by group_id through the
            // repository's Query call.
            var result = Repository.Query<t_bd_tv_show_group, decimal>(e => true, e => e.group_id, true);
            // Rows are materialized with ToList before ConvertGroup runs, because a C# method
            // cannot be translated into a LINQ to Entities query.
            return result.ToList().Select(b => ConvertGroup(b)).ToList();
        }

        private ItemClassDTO ConvertGroup(t_bd_tv_show_group c)
        {
            // The display name puts the id in brackets: group 3 named "Snacks" becomes
            // "[3]Snacks". pid is empty, so every group is a top-level node.
            var result = new ItemClassDTO()
            {
                id = c.group_id.ToString(),
                name = "[" + c.group_id.ToString() + "]" + c.group_name,
                pid = ""
            };
            return result;
        }


        #region 加载页面select框商品

        /// <summary>
        /// 根据分类，品牌，供应商加载所属的商品清单
        /// </summary>
        /// <param name="id">分类/品牌/供应商编号</param>
        /// <param name="stockNo">仓库号</param>
        /// <returns></returns>
        public List<ItemTVBaseDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<ItemTVBaseDTO>();
            total = 0;

            IQueryable<InnerItemInfo> resultItems = null;
            // type selects the extra filter: "cls" uses a category prefix, "brand" a brand match
            // and "supply" the main supplier. Each one starts from the same base query.
            switch (type)
            {
                case "cls": //按类型获取商品列表
                    resultItems = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand": //按品牌获取商品列表
                    resultItems = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply": //按供应商获取商品列表
                    resultItems = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            // Without paging, the result is capped by the system value pop_pagesize_set, which
            // defaults to "200". The cap is applied before Distinct, so fewer rows than the cap
            // may come back. A value of 0 or less disables the cap.
            if (!pageIndex.HasValue || !pageSize.HasValue)
            {
                var popPageSize = _sysSetSrv.GetSystemValByVarId("pop_pagesize_set", "200", true);
                if (Convert.ToInt32(popPageSize) > 0)
                {
                    resultItems = resultItems.OrderBy(p => p.item_no).Take(Convert.ToInt32(popPageSize));
                }
            }
            var distinctItems = DistinctQueryableItems(resultItems);
            var finalRs = distinctItems;

            if (pageIndex.HasValue && pageSize.HasValue)
                finalRs = distinctItems.OrderBy(i => i.item_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            List<ItemTVBaseDTO> dtoRs = Convert2ItemDTO(finalRs);

            #region 排序
            // Sorting runs in memory after paging, so it only reorders the rows of the current
            // page. A "sort" key also requires an "order" key, which is read through a dynamic
            // ToObject<string>() call. Any order other than "asc" sorts descending.
            if (dicQueryParams.ContainsKey("sort"))
            {
                Func<ItemTVBaseDTO, object> sort = null;
                var sortName = Convert.ToString(dicQueryParams["sort"]) ?? "";
                dynamic sortOrder = dicQueryParams["order"];
                string sortType = sortOrder != null ? sortOrder.ToObject<string>() : "";
                var sortASC = sortType == "asc" ? true : false; // 是否升序
                if (!string.IsNullOrEmpty(sortName))
                {
                    switch (sortName)
                    {
                        case "item_no":
                            sort = (e) => e.item_no;
                            break;
                        case "item_subno":
                            sort = (e) => e.item_subno;
                            break;
                        case "item_name":
                            sort = (e) => e.item_name;
                            break;
                        case "unit_no":
                            sort = (e) => e.unit_no;
                            break;
                        case "item_size":
                            sort = (e) => e.item_size;
                            break;
                        case "item_rem":
                            sort = (e) => e.item_rem;
                            break;
                        case "price":
                            sort = (e) => e.price;
                            break;
                        case "stock_qty":
                            sort = (e) => e.stock_qty;
                            break;
                        // An unknown sort column falls back to item_no, so a bad column name never
                        // drops the sort.
                        default:
                            sort = (e) => e.item_no;
                            break;
                    }
                    if (sortASC)
                        dtoRs = dtoRs.OrderBy(sort).ToList();
                    else
                        dtoRs = dtoRs.OrderByDescending(sort).ToList();
                }
            }
            #endregion

            // When no rows match, total stays 0 and an empty list is returned.
            if (dtoRs != null && dtoRs.Count > 0)
            {
                // With paging, total is the number of all matching rows; otherwise it is the number
                // of rows in the returned list.
                total = pageIndex.HasValue && pageSize.HasValue ? distinctItems.Count() : dtoRs.Count;
                result.AddRange(dtoRs);
            }
            return result;
        }

        /// <summary>
        /// 按类别取商品
        /// </summary>
        protected IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> resultItems;
            resultItems = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            // Category numbers are matched as a prefix of item_clsno: id "01" matches the
            // categories "01", "0102" and "010305". A blank id applies no category filter.
            if (!string.IsNullOrEmpty(id.Trim()))
                resultItems = resultItems.Where(i => i.item_clsno.Substring(0, id.Trim().Length) == id.Trim());

            return resultItems;
        }

        /// <summary>
        /// 按品牌取商品
        /// </summary>
        protected IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> resultItems;
            resultItems = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // With brand_one_level_6bit set to "1", the brand must match exactly. Otherwise id
                // is a prefix of item_brand, so a parent brand code also returns its sub-brands.
                // Both comparisons use the untrimmed id.
                var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(brand_one_level_6bit))
                {
                    resultItems = resultItems.Where(i => i.item_brand == id);//一级品牌查询
                }
                else
                {
                    resultItems = resultItems.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }

            }

            return resultItems;
        }

        /// <summary>
        /// 按供应商取商品
        /// </summary>
        protected IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> resultItems;
            resultItems = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
                resultItems = resultItems.Where(i => i.main_supcust == id);

            return resultItems;
        }

        /// <summary>
        /// 根据基础条件查询商品
        /// </summary>
        /// <param name="stockNo">仓库号</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <param name="curOperId">当前操作员ID</param>
        /// <param name="curBranchNo">当前门店号</param>
        /// <returns></returns>
        private IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            //规则：
            //1、此处不过滤负库存
            //2、不跟进商品号码规则过滤商品
            //3、过滤掉停售商品

            var itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            var itemNoType = new { filterItemNoType = "" };
            itemNoType = new { filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "" };
            var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            IQueryable<InnerItemInfo> resultItems;
            // A non-empty requirePlace switches to the query that includes storage places. That
            // query is always called with substring matching, not exact matching.
            if (string.IsNullOrEmpty(requirePlace))
                resultItems = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo);
            else
            {
                resultItems = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, false);
            }

            if (!string.IsNullOrEmpty(itemNoType.filterItemNoType))
            {
                // string.Contains here is a substring test on the parameter. With filterItemNoType
                // "12", items whose combine_sta is "1", "2" or "12" are excluded.
                resultItems = resultItems.Where(i => !itemNoType.filterItemNoType.Contains(i.combine_sta));
            }

            resultItems = GetValidQueryableItems(resultItems);
            // Each expression is applied as a separate Where, so all of them must hold (AND).
            var where = CreateSelectItemWhereExpr(dicQueryParams);
            if (where != null && where.Count > 0)
            {
                foreach (var whereExpr in where)
                    resultItems = resultItems.Where(whereExpr);
            }

            return resultItems;
        }

        /// <summary>
        /// 查询条件，带模糊查询商品名称，过滤掉状态不是1的商品
        /// 2019.9.19 资料库添加商品用商品编码+商品名称模糊查询
        /// </summary>
        private IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            var allItems = GetAllQueryableItems(stockNo, curOperId);
            // Whitespace-only search text counts as empty, and the unfiltered query is returned.
            var queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
                return allItems;

            // The search text matches as a substring of the item number, sub-number, supplier item
            // code, remark, barcode or name. Nullable columns are null-guarded, but item_no and
            // item_subno are not.
            allItems = allItems.Where(i => i.item_no.Contains(queryText)
                || i.item_subno.Contains(queryText)
                || ((i.item_supcust != null && i.item_supcust.Contains(queryText))
                               || (i.item_rem != null && i.item_rem.Contains(queryText))
                                || (i.item_barcode != null && i.item_barcode.Contains(queryText))
                                || (i.item_name != null && i.item_name.Contains(queryText))));

            return allItems;
        }

        /// <summary>
        /// 查询条件，带模糊查询商品名称及货位，过滤掉状态不是1的商品
        /// </summary>
        private IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameAndPlaceQuery(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            var allItems = GetAllQueryableItemsWithPlaces(stockNo, curOperId);
            var queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
                return allItems;

            // In exact mode every field is trimmed before it is compared, so "  123 " in the
            // database matches the input "123".
            if (exactMatch)
            {
                allItems = allItems.Where(i => ((i.item_no.Trim() == queryText)
                           || (i.item_subno != null && i.item_subno.Trim() == queryText)
                            || (i.item_supcust != null && i.item_supcust.Trim() == queryText)
                            || (i.item_rem != null && i.item_rem.Trim() == queryText)
                            || (i.item_barcode != null && i.item_barcode.Trim() == queryText)
                            || i.item_name.Trim() == queryText));
            }
            else
            {
                allItems = allItems.Where(i => i.item_no.Contains(queryText)
                || (i.item_subno != null && i.item_subno.Contains(queryText))
                || ((i.item_supcust != null && i.item_supcust.Contains(queryText))
                               || (i.item_rem != null && i.item_rem.Contains(queryText))
                               || (i.item_barcode != null && i.item_barcode.Contains(queryText))
                               || i.item_name.Contains(queryText)));
            }

            return allItems;
        }

        /// <summary>
        /// 对查询到的商品对象去重
        /// </summary>
        private IQueryable<DistinctInnerItemInfo> DistinctQueryableItems(IQueryable<InnerItemInfo> items)
        {
            //要去除重复对象
            var itemsWithoutSuit = items.Select(i => new DistinctInnerItemInfo
            {
                item_no = i.item_no,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_price = i.item_price,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                unit_no = i.unit_no,
                pro_code1 = i.pro_code1,
                pro_code2 = i.pro_code2,
                pro_code3 = i.pro_code3,
                pro_code4 = i.pro_code4,
                pro_code5 = i.pro_code5,
                pro_code6 = i.pro_code6,
                pro_code7 = i.pro_code7,
                pro_code8 = i.pro_code8,
                pro_code9 = i.pro_code9,
                valid_days = i.valid_days,
                main_supcust = i.main_supcust,
                purchase_spec = i.purchase_spec,
                shipment_spec = i.shipment_spec,
                purchase_tax = i.purchase_tax,
                sale_tax = i.sale_tax,
                combine_sta = i.combine_sta,
                item_stock = i.item_stock,
                status = i.status,
                try_flag = i.try_flag,
                stock_type = i.stock_type,
                branch_no = i.branch_no,
                sale_flag = i.sale_flag,
                product_area = i.product_area,
                price = i.price,
                base_price = i.base_price,
                sale_price = i.sale_price,
                vip_price = i.vip_price,
                scheme_price = i.scheme_price,
                vip_price2 = i.vip_price2,
                vip_price3 = i.vip_price3,
                vip_price4 = i.vip_price4,
                vip_price5 = i.vip_price5,
                base_price1 = i.base_price1,
                base_price2 = i.base_price2,
                base_price3 = i.base_price3,
                base_price4 = i.base_price4,
                base_price5 = i.base_price5,
                base_price6 = i.base_price6,
                base_price7 = i.base_price7,
                base_price8 = i.base_price8,
                stock_qty = i.stock_qty,
                avg_cost = i.avg_cost,
                not_sale_days = i.not_sale_days,
                place_no = i.place_no,
                place_name = i.place_name,
                box_conn_qty = i.box_conn_qty
            });
            return itemsWithoutSuit.Distinct();
        }

        /// <summary>
        /// 取可用的商品
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            return items;
        }

        /// <summary>
        /// 构建选择商品的语句
        /// </summary>
        /// <param name="dicQueryParams">传入的数据</param>
        /// <returns></returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Only the sale_flag filter below takes effect. It excludes items whose sale_flag is
            // "2" or "3" and keeps every other value, including null.
            var currentTrade = dicQueryParams.ContainsKey("TradeType") ? Convert.ToString(SIConverter.TryStr(dicQueryParams["TradeType"])) : "0";
            var isbranchleague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? Convert.ToString(SIConverter.TryStr(dicQueryParams["BranchHeader"])) : "0000";
            var currentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? Convert.ToString(SIConverter.TryStr(dicQueryParams["CurrentBranchNo"])) : "";

            var where = new List<Expression<Func<InnerItemInfo, bool>>>();
            where.Add(t => t.sale_flag != "2" && t.sale_flag != "3");
            return where;
        }

        #endregion


        #region 电视屏

        /// <summary>
        /// 取门店列表
        /// </summary>
        /// <returns></returns>
        public List<BranchDTO> QueryBranchs()
        {
            // Branches flagged IsClose "1" or with trade_type "5" are left out. The query runs
            // immediately, and the list holds only the branch number and name.
            var result = Repository.t_bd_branch_info
                .Where(b => b.IsClose != "1" && b.trade_type != "5")
                .Select(b => new BranchDTO()
                {
                    id = b.branch_no,
                    name = b.branch_name
                }).ToList();
            return result;
        }

        #endregion



    }
}
