/*
 * Builds the item queries for stock count sheets and handles sheet deletion. Brand and supplier
 * lookups both start from the shared base query in GetItemsByBaseWhere, then add their own filter.
 * The base query combines the stock number, an optional check number, item-number text, the result
 * of GetValidQueryableItems, per-detail expressions and an exclusion by combine status. Before a
 * sheet is deleted, the check record it references has its quote flag reset.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 存货盘点单
    /// </summary>
    public partial class CRAppService
    {
        /// <summary>
        /// The id must not be null, because Trim is called on it; an empty or whitespace-only id
        /// leaves the base query unfiltered by brand.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> result;

            // 基于公共查询条件
            result = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            // 品牌
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // A setting value of "1" gives an exact brand match; any other value, including
                // the default "0", matches by prefix. For example, id "01" then matches brands
                // "0101" and "0199".
                string oneLevel = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(oneLevel))
                {
                    result = result.Where(i => i.item_brand == id);

                }
                else
                {
                    // The prefix is compared against the untrimmed id. This is the id's length
                    // from the start of the item brand.
                    result = result.Where(i => i.item_brand.Substring(0, id.Length) == id);

                }

            }
            return result;
        }

        protected virtual IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> result;

            // 基于公共查询条件
            result = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Only the main supplier is compared, by exact equality.
                result = result.Where(i => i.main_supcust == id);
            }
            return result;
        }


        /// <summary>
        /// 获取 基于公共的查询条件
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            string strItemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            string strCheckNo = dicQueryParams.ContainsKey("checkNo") ? Convert.ToString(dicQueryParams["checkNo"]) : "";

            //需要排除的款号组合状态
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            IQueryable<InnerItemInfo> result;

            if (!string.IsNullOrEmpty(strCheckNo))
            {
                // The check number is appended to the stock number with a "|" separator. For
                // example, "S01" and "C9" become "S01|C9" before being passed to the item query.
                stockNo = stockNo + "|" + strCheckNo;
            }

            result = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, strItemNo);
            // 基于通用基础查询
            result = GetValidQueryableItems(result);

            // 按单身条件查询条件
            var selectWhereExprs = CreateSelectItemWhereExpr(dicQueryParams);
            if (selectWhereExprs != null && selectWhereExprs.Count > 0)
            {
                // Each expression is applied in turn, so an item must satisfy all of them.
                foreach (var exp in selectWhereExprs)
                {
                    result = result.Where(exp);
                }
            }
            if (!string.IsNullOrEmpty(filterItemNoType))
            {
                // This is a substring test on the filter string. For example, a filter of "12"
                // excludes items whose combine_sta is "1", "2" or "12".
                result = result.Where(t => !filterItemNoType.Contains(t.combine_sta));
            }

            return result;
        }



        //删除单据_Begin
        protected override void BeforeDelete(string sheetNo, string operId, string branchNo)
        {
            // The count sheet's voucher_no links it to a check record. If that field is set, the
            // record's is_quote flag is set back to "0".
            var former = Repository.t_im_check_master.FirstOrDefault(p => p.sheet_no == sheetNo);

            t_im_checkrecord_master master = new t_im_checkrecord_master();
            if (!string.IsNullOrEmpty(former.voucher_no))
            {
                master = Repository.t_im_checkrecord_master.FirstOrDefault(p => p.sheet_no == former.voucher_no);
                master.is_quote = "0";
                Repository.Update(master);
            }
            // Save runs even when no record was updated.
            Repository.Save();
        }


        #region 储值卡价

        /// <summary>
        /// 获取档位价
        /// </summary>
        /// <param name="toBranchNo">门店编号</param>
        /// <param name="fromBranchNo">批发业态客户门店（收货）</param>
        /// <param name="itemNos">选款条件</param>
        /// <param name="queryParams">其它的查询参数</param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            return null;
        }
        #endregion

        #region 计算表尾


        #endregion

    }
}
