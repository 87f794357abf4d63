/*
 * Builds the pageable list of items a user can pick from, filtered by category, brand or supplier,
 * and also holds the constructor and the repeat-item setting. LoadSelectItems picks one of three
 * GetItemsBy* methods by its type argument. Each of those starts from GetItemsByBaseWhere, which
 * chains a keyword search, the sale-flag filter and any extra conditions built from the same
 * parameter dictionary, then adds its own id filter. Every step only composes an IQueryable, so
 * nothing runs until LoadSelectItems counts the distinct rows and converts the chosen page to
 * DTOs.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Admin;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 调价单应用层服务。
    /// </summary>
    public partial class PCAppService
    {

        #region 构造函数及属性

        /// <summary>
        /// True only when the system setting pc_order_price_diff equals "1". The default "0" makes
        /// it false when the setting is absent. It is read once, in the constructor, so a later
        /// change to the setting is not seen by an existing instance.
        /// </summary>
        private bool isOrderProceDiff;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public PCAppService()
            : base(new PCValidator())
        {
            _crSetSrv = new CRSetting();
            _sysSetSrv = new SysSettingService();
            _grantSrv = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
            // Must run after _sysSetSrv is assigned above, since it reads the setting through that
            // service.
            isOrderProceDiff = _sysSetSrv.GetSystemValByVarId("pc_order_price_diff", "0", true).Equals("1");
        }

        #endregion

        #region 属性。

        /// <summary>
        /// 调价单是否允许存在重复商品。
        /// </summary>
        public bool CRRepeatItemAllowed
        {
            get
            {
                // Read through the setting service on every access, with no caching here.
                return _crSetSrv.CRRepeatItemAllowed();
            }
        }

        #endregion

        #region 业务处理

        #region 选商品功能
        /// <summary>
        /// 按条件查询商品信息（用于新建单据时选详情商品）。
        /// </summary>
        /// <param name="type">
        /// 类型：cls-按分类查询数据, brand-品牌, supply-供应商。
        /// </param>
        /// <param name="id">
        /// 类型所属的ID。
        /// </param>
        /// <param name="stockNo">
        /// 调出仓。
        /// </param>
        /// <param name="dicQueryParams">
        /// 要查询的参数列表（如替代品查询时传入的关键字）。
        /// </param>
        /// <param name="currentOperId">
        /// 当前操作员ID。
        /// </param>
        /// <param name="currentBranchNo">
        /// 当前门店
        /// </param>
        /// <param name="pageIndex">
        /// 当前页码。
        /// </param>
        /// <param name="pageSize">
        /// 分页大小。
        /// </param>
        /// <param name="total">
        /// 符合条件的记录数。
        /// </param>
        /// <returns>
        /// 可选商品列表。
        /// </returns>
        public virtual List<PCItemDTO> LoadSelectItems(
            string type,
            string id,
            string stockNo,
            Dictionary<string, object> dicQueryParams,
            string currentOperId,
            string currentBranchNo,
            int? pageIndex,
            int? pageSize,
            out int total)
        {
            var rtn = new List<PCItemDTO>();
            total = 0;
            IQueryable<InnerItemInfo> itemsInfo = null;
            // Any type other than "cls", "brand" or "supply" leaves itemsInfo null, and it is
            // passed on as null.
            switch (type)
            {
                case "cls":
                    itemsInfo = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    itemsInfo = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    itemsInfo = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default:
                    break;
            }

            // Duplicates are removed before counting, so total reflects distinct items rather than
            // raw query rows.
            var distinctItemsInfo = DistinctQueryableItems(itemsInfo);

            // Counted on the whole distinct set, before paging, so total is the full match count
            // that a pager needs.
            total = distinctItemsInfo.Count();
            var pageDistinctItemsInfo = distinctItemsInfo;
            // Paging applies only when both values are given; if either is null, every distinct
            // row is returned in no set order. pageIndex is 1-based: with pageSize 20 and
            // pageIndex 3, the query skips 40 rows and takes 20. Ordering by item_no keeps pages
            // stable between calls, and query providers such as Entity Framework require an
            // OrderBy before Skip.
            if (pageIndex != null && pageSize != null)
            {
                pageDistinctItemsInfo = distinctItemsInfo.OrderBy(i => i.item_no).Skip((pageSize.Value) * (pageIndex.Value - 1))
                .Take(pageSize.Value);
            }

            // The database query only executes here, when the DTO sequence is materialized.
            List<PCItemDTO> rtnList = Convert2ItemDTO(pageDistinctItemsInfo).ToList();
            if (rtnList != null && rtnList.Count > 0)
            {
                rtn.AddRange(rtnList);
            }

            return rtn;
        }

        /// <summary>
        /// 按分类获取可选商品列表。
        /// </summary>
        /// <param name="id">
        /// 分类ID。
        /// </param>
        /// <param name="stockNo">
        /// 调出仓。
        /// </param>
        /// <param name="dicQueryParams">
        /// 其他查询参数。
        /// </param>
        /// <param name="curOperId">
        /// 当前操作员ID。
        /// </param>
        /// <param name="curBranchNo">
        /// 当前门店ID。
        /// </param>
        /// <returns>
        /// 查询结果集。
        /// </returns>
        protected virtual IQueryable<InnerItemInfo> GetItemsByClsNo(
            string id,
            string stockNo,
            Dictionary<string, object> dicQueryParams,
            string curOperId,
            string curBranchNo)
        {
            IQueryable<InnerItemInfo> rtn = null;

            rtn = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            // An id made only of spaces counts as empty and adds no filter. The comparison below
            // uses the untrimmed id.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Prefix match on the category code: id "01" keeps items whose item_clsno starts
                // with "01", so "0102" matches and "0201" does not.
                rtn = rtn.Where(i => i.item_clsno.Substring(0, id.Length) == id);
            }

            return rtn;
        }

        /// <summary>
        /// 按品牌获取可选商品列表。
        /// </summary>
        /// <param name="id">
        /// 分类ID。
        /// </param>
        /// <param name="stockNo">
        /// 调出仓。
        /// </param>
        /// <param name="dicQueryParams">
        /// 其他查询参数。
        /// </param>
        /// <param name="curOperId">
        /// 当前操作员ID。
        /// </param>
        /// <param name="curBranchNo">
        /// 当前门店ID。
        /// </param>
        /// <returns>
        /// 查询结果集。
        /// </returns>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBrandNo(
            string id,
            string stockNo,
            Dictionary<string, object> dicQueryParams,
            string curOperId,
            string curBranchNo)
        {
            IQueryable<InnerItemInfo> rtn = null;
            string brandOneLevel6Bit = "";
            rtn = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The setting is read only when an id is given, and it is read on each call.
                brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(brandOneLevel6Bit))
                {
                    // With the setting at "1", the brand code must match exactly.
                    rtn = rtn.Where(i => i.item_brand == id);
                }
                else
                {
                    // Otherwise brand codes match by prefix, as category codes do: id "12" matches
                    // item_brand "1234".
                    rtn = rtn.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }

            }

            return rtn;
        }

        /// <summary>
        /// 按供应商获取可选商品列表。
        /// </summary>
        /// <param name="id">
        /// 分类ID。
        /// </param>
        /// <param name="stockNo">
        /// 调出仓。
        /// </param>
        /// <param name="dicQueryParams">
        /// 其他查询参数。
        /// </param>
        /// <param name="curOperId">
        /// 当前操作员ID。
        /// </param>
        /// <param name="curBranchNo">
        /// 当前门店ID。
        /// </param>
        /// <returns>
        /// 查询结果集。
        /// </returns>
        protected virtual IQueryable<InnerItemInfo> GetItemsBySupplyNo(
            string id,
            string stockNo,
            Dictionary<string, object> dicQueryParams,
            string curOperId,
            string curBranchNo)
        {
            IQueryable<InnerItemInfo> rtn = null;

            rtn = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Suppliers always match exactly on main_supcust, with no prefix matching.
                rtn = rtn.Where(i => i.main_supcust == id);
            }

            return rtn;
        }

        /// <summary>
        /// 按条件查询所有商品列表（用于选择商品功能）。
        /// </summary>
        /// <param name="stockNo">
        /// 库存ID。
        /// </param>
        /// <param name="dicQueryParams">
        /// 其他查询条件。
        /// </param>
        /// <param name="curOperId">
        /// 当前操作员。
        /// </param>
        /// <param name="curBranchNo">
        /// 当前门店
        /// </param>
        /// <returns>
        /// 查询结果集。
        /// </returns>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(
            string stockNo,
            Dictionary<string, object> dicQueryParams,
            string curOperId,
            string curBranchNo)
        {
            // A missing "itemNo" key gives an empty string. A null value also gives an empty
            // string, because Convert.ToString returns String.Empty for null. Either way, no
            // keyword filter is applied.
            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");

            IQueryable<InnerItemInfo> rtn = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo);

            // The sale-flag filter runs after the keyword search and before the caller's extra
            // conditions. All of these are ANDed, so the order changes only the shape of the
            // query.
            rtn = GetValidQueryableItems(rtn);

            // A null or empty list adds nothing. Each expression is appended as its own Where, so
            // every condition must hold (logical AND).
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> listExpr = CreateSelectItemWhereExpr(dicQueryParams);
            if (listExpr != null && listExpr.Count > 0)
            {
                foreach (System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>> expr in listExpr)
                {
                    rtn = rtn.Where(expr);
                }
            }

            return rtn;
        }

        /// <summary>
        /// 用名称搜索时返回查询结果集。
        /// </summary>
        /// <param name="stockNo">
        /// 库存ID。
        /// </param>
        /// <param name="curOperId">
        /// 操作ID
        /// </param>
        /// <param name="itemNo">
        /// 商品No
        /// </param>
        /// <returns>
        /// 查询结果集。
        /// </returns>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            IQueryable<InnerItemInfo> rtn = null;
            rtn = GetAllQueryableItems(stockNo, curOperId);
            // The keyword is ORed across six text fields, and an item matches if any one of them
            // contains it. For example, "123" matches an item whose barcode or name contains
            // "123", even when its item_no does not.
            if (!string.IsNullOrEmpty(itemNo))
            {
                rtn = rtn.Where(i => i.item_no.Contains(itemNo) || i.item_subno.Contains(itemNo) || i.item_supcust.Contains(itemNo)
                    || i.item_rem.Contains(itemNo)
                    || i.item_barcode.Contains(itemNo)
                    || i.item_name.Contains(itemNo));
            }

            return rtn;
        }

        /// <summary>
        /// 用销售标志来过滤可选的商品。
        /// </summary>
        /// <param name="items">
        /// 已经查询出来的可选商品。
        /// </param>
        /// <returns>
        /// 再过滤查询结果集。
        /// </returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            IQueryable<InnerItemInfo> rtn = null;

            // Overrides the inherited filter so that only sale_flag "2" is excluded. Every other
            // flag value stays selectable.
            rtn = items;

            //1允许销售 3买断 5允许无库存销售 6买断 9只读销售
            //去掉禁售的 2

            rtn = rtn.Where(e => e.sale_flag != "2");

            return rtn;
        }

        #endregion

        #endregion
    }
}
