/*
 * Builds item queries narrowed by category, brand or supplier code, each starting from one of two
 * base queries, GetItemInfoByBaseWhere or GetItemsByBaseWhere, built from the same query
 * parameters, operator and branch. Every method returns a deferred IQueryable, so the filters here
 * only add conditions and nothing runs until the caller enumerates. A blank id leaves the base
 * query unfiltered.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// 取得商品信息-根据类别
        /// </summary>
        protected virtual IQueryable<t_bd_item_info> GetItemInfoByClsNo(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_item_info> queryList = GetItemInfoByBaseWhere(dicQueryParams, curOperId, curBranchNo);
            // id must not be null because Trim is called on it; the trimmed value is only used for
            // this blank check, and the filter below compares the untrimmed id.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Prefix match on the category code, so id "01" keeps items with item_clsno "01",
                // "0102" and "010305".
                queryList = queryList.Where(i => i.item_clsno.Substring(0, id.Length) == id);
            }
            return queryList;
        }

        /// <summary>
        /// 取得商品信息-根据品牌
        /// </summary>
        protected virtual IQueryable<t_bd_item_info> GetItemsByBrandNo(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // Same brand filter as GetItemInfoByBrandNo, but built on the GetItemsByBaseWhere base
            // query.
            IQueryable<t_bd_item_info> queryList = GetItemsByBaseWhere(dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                //品牌是一级还是两级（0 两级  1一级）
                string brand_one_level_6bit = _sysSet.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                // Only the setting value "1" selects exact matching; the default "0" or any other
                // value falls through to prefix matching.
                if ("1".Equals(brand_one_level_6bit))
                {
                    queryList = queryList.Where(i => i.item_brand == id);
                }
                else
                {
                    // Prefix match, so id "12" keeps brands "12" and "1203".
                    queryList = queryList.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }
            }
            return queryList;
        }
        /// <summary>
        /// 取得商品信息-根据品牌
        /// </summary>
        protected virtual IQueryable<t_bd_item_info> GetItemInfoByBrandNo(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_item_info> queryList = GetItemInfoByBaseWhere(dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                //品牌是一级还是两级（0 两级  1一级）
                string brand_one_level_6bit = _sysSet.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(brand_one_level_6bit))
                {
                    queryList = queryList.Where(i => i.item_brand == id);
                }
                else
                {
                    queryList = queryList.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }
            }
            return queryList;
        }

        /// <summary>
        /// 取得商品信息-根据供应商
        /// </summary>
        protected virtual IQueryable<t_bd_item_info> GetItemsBySupplyNo(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_item_info> queryList = GetItemsByBaseWhere(dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Supplier is always an exact match on the main supplier code, with no prefix
                // option.
                queryList = queryList.Where(i => i.main_supcust == id);
            }
            return queryList;
        }
        /// <summary>
        /// 取得商品-根据供应商
        /// </summary>
        protected virtual IQueryable<t_bd_item_info> GetItemInfoBySupplyNo(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_item_info> queryList = GetItemInfoByBaseWhere(dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                queryList = queryList.Where(i => i.main_supcust == id);
            }
            return queryList;
        }
    }
}
