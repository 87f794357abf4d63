/*
 * Builds deferred item queries for the PA service and completes price data for detail lines. The
 * category, brand and supplier lookups each start from the shared base query returned by
 * GetItemsByBaseWhere and add one filter when the given code is not blank. The keyword search
 * starts from GetAllQueryableItems instead. CreateSelectItemWhereExpr supplies a list of filter
 * expressions for callers to apply. The CompletePriceInfo overloads fetch branch prices for the
 * lines' item numbers and stop early when none are found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PAAppService
    {
        /// <summary>
        /// 根据品类编号获取商品
        /// </summary>
        protected IQueryable<InnerItemInfo> GetItemsByClsNo(
            string id,
            string stockNo,
            Dictionary<string, object> dicQueryParams,
            string curOperId,
            string curBranchNo)
        {
            var queryByClsNo = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            // id must not be null, since Trim is called on it. An id of only spaces adds no
            // filter, so the whole base query is returned.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Matches by prefix. For id "01", an item_clsno of "0102" passes because its first
                // two characters equal "01".
                queryByClsNo = queryByClsNo.Where(i => (i.item_clsno.Substring(0, id.Length) == id));
            }
            return queryByClsNo;
        }
        /// <summary>
        /// 根据品牌编号获取商品
        /// </summary>
        protected IQueryable<InnerItemInfo> GetItemsByBrandNo(
            string id,
            string stockNo,
            Dictionary<string, object> dicQueryParams,
            string curOperId,
            string curBranchNo)
        {
            var queryByBrandNo = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Reads a system setting that defaults to "0". Only the value "1" switches brand
                // matching from prefix to exact. With id "A1", "A105" matches in prefix mode but
                // not in exact mode.
                string brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(brand_one_level_6bit))
                {
                    queryByBrandNo = queryByBrandNo.Where(i => i.item_brand == id);
                }
                else
                {
                    queryByBrandNo = queryByBrandNo.Where(i => (i.item_brand.Substring(0, id.Length) == id));
                }
            }
            return queryByBrandNo;
        }
        /// <summary>
        /// 根据供应商编号获取商品
        /// </summary>
        protected IQueryable<InnerItemInfo> GetItemsBySupplyNo(
            string id,
            string stockNo,
            Dictionary<string, object> dicQueryParams,
            string curOperId,
            string curBranchNo)
        {
            var queryBySupplyNo = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Unlike category and brand, supplier codes are compared for exact equality only.
                queryBySupplyNo = queryBySupplyNo.Where(i => i.main_supcust == id);
            }
            return queryBySupplyNo;
        }
        /// <summary>
        /// 根据门店编号、用户所属品牌和商品关键字模糊查询商品
        /// </summary>
        /// <param name="stockNo">门店编号</param>
        /// <param name="curOperId">用户编号</param>
        /// <param name="itemNo">商品关键字</param>
        /// <returns>商品集合</returns>
        protected IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(
            string stockNo,
            string curOperId,
            string itemNo)
        {
            var items = GetAllQueryableItems(stockNo, curOperId);
            // A null or empty keyword returns every item from the source query. Otherwise an item
            // is kept if any of six text fields contains the keyword. For example, "123" matches a
            // barcode of "6901234".
            if (!string.IsNullOrEmpty(itemNo))
            {
                items = items.Where(i => i.item_no.Contains(itemNo)
                                             || i.item_subno.Contains(itemNo)
                                             || i.item_supcust.Contains(itemNo)
                                             || i.item_rem.Contains(itemNo)
                                             || i.item_barcode.Contains(itemNo)
                                             || i.item_name.Contains(itemNo));
            }
            return items;
        }
        /// <summary>
        /// 获取有效的商品集合
        /// </summary>
        /// <param name="items">商品集合</param>
        /// <returns>商品集合</returns>
        protected virtual IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Virtual hook: the base version returns the query unchanged, and an override can
            // narrow it.
            return items;
        }
        /// <summary>
        /// 创建商品查询筛选条件
        /// </summary>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>筛选条件列表</returns>
        protected List<Expression<System.Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<System.Func<InnerItemInfo, bool>>> itemSelectWheres = new List<Expression<System.Func<InnerItemInfo, bool>>>();
            // Each expression is a separate condition for the caller to apply. Items with
            // combine_sta "1" or sale_flag "2" fail these checks.
            itemSelectWheres.Add(t => t.combine_sta != "1");
            itemSelectWheres.Add(t => t.sale_flag != "2");
            return itemSelectWheres;
        }
        /// <summary>
        /// 完成商品明细中的价格等其他只读信息(重载)
        /// </summary>
        /// <param name="items">商品明细集合</param>
        /// <param name="stockNo">门店编号</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">当前操作员编号</param>		
        public void CompletePriceInfo(List<PADetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<string> itm_nos = items.Select(p => p.item_no).ToList();
            // The branch code is the first four characters of stockNo, so "0001A" gives "0001". A
            // null or empty stockNo gives "". A non-empty stockNo shorter than four characters
            // makes Substring throw.
            string branchNo = !string.IsNullOrEmpty(stockNo) ? stockNo.Substring(0, 4) : "";
            var lst_itm_price = this.GetPriceList(itm_nos, branchNo);
            // When no prices are found, the method returns before any per-item lookups.
            if (0 == lst_itm_price.Count)
                return;
            List<ReferenceInfoDTO> lst_itm = new List<ReferenceInfoDTO>();
            foreach (var itm_no in itm_nos)
            {
                // Calls GetItemByNo once for each item number, in the same order as the detail
                // lines.
                lst_itm.Add(this.GetItemByNo(itm_no));
            }
        }
        public void CompletePriceInfo(List<PADetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, List<string> customColumns)
        {
            List<string> itm_nos = items.Select(p => p.item_no).ToList();
            string branchNo = !string.IsNullOrEmpty(stockNo) ? stockNo.Substring(0, 4) : "";
            var lst_itm_price = this.GetPriceList(itm_nos, branchNo);
            if (0 == lst_itm_price.Count)
                return;
            // A null column list is replaced with an empty list, so later code in this method can
            // use it without a null check.
            if (customColumns == null)
            {
                customColumns = new List<string>();
            }
        }


    }
}
