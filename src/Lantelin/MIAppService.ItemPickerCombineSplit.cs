/*
 * Finds items for a sheet by matching text against item number, sub-number or name, and filters
 * them by combine status according to the sheet type. QuerySheetNoList pages the item query
 * through the repository, left-joins each item to its barcode stock rows at the given branch,
 * projects the rows to MIDetailDTO, and then fetches base prices for the paged items at that
 * branch. CreateBaseWhereExpr builds a filter list for InnerItemInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 多品种调价 应用层实现
    /// </summary>
    public partial class MIAppService
    {

        #region 导入模板/导入明细


        #endregion

        #region 数据库查询

        /// <summary>
        /// Returns a new, empty filter list whatever dicQueryParams holds.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();
            return whereExprs;
        }

        /// <summary>
        /// 商品查询_基本信息通过条码匹配商品明细
        /// </summary>
        /// <param name="type">单据类型</param>
        /// <param name="tradeType">业务类型</param>
        /// <param name="branchNo">店号</param>
        /// <param name="query">货号/条码/款式名称</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="total">总记录数</param>
        /// <returns></returns>
        public List<MIDetailDTO> QuerySheetNoList(string type, string tradeType, string branchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<MIDetailDTO> lstDetailDtos = new List<MIDetailDTO>();
            List<Expression<Func<t_bd_item_info, bool>>> whereExprs = new List<Expression<Func<t_bd_item_info, bool>>>();
            // The trimmed text is matched as a substring of any of the three fields, so
            // whitespace-only input adds no text filter.
            if (!string.IsNullOrEmpty(query.Trim()))
                whereExprs.Add(m => (m.item_no.Contains(query.Trim()) || m.item_subno.Contains(query.Trim()) || m.item_name.Contains(query.Trim())));
            // A "+" type keeps items with combine_sta "3" and a "-" type keeps items with
            // combine_sta "2". Any other type adds no status filter.
            if ("+".Equals(type)) whereExprs.Add(m => m.combine_sta == "3");
            else if ("-".Equals(type)) whereExprs.Add(m => m.combine_sta == "2");
            // The repository sets total from the item query before the stock join, so it counts
            // items, not the joined rows returned.
            var iQ = this.Repository.Query(whereExprs, m => m.item_no, false, pageIndex, pageSize, out total);
            // The anonymous keys need matching property names and types. Because branchNo is fixed
            // on the item side, only stock rows at that branch match. DefaultIfEmpty turns this
            // into a left join: an item with no stock row still yields one DTO, and an item with
            // two stock rows at the branch yields two.
            var resq = iQ.GroupJoin(Repository.t_im_barcode_stock,
                                    i => new { item_no = i.item_no, branch_no = branchNo },
                                    barcode => new { item_no = barcode.item_no, branch_no = barcode.branch_no },
                                    (i, leftB) => new { i = i, leftB = leftB })
                          .SelectMany(m => m.leftB.DefaultIfEmpty(), (i, c) => new MIDetailDTO
                          {
                              item_no = i.i.item_no,
                              item_name = i.i.item_name,
                              item_subno = i.i.item_subno,
                              item_size = i.i.item_size,
                              stock_type = i.i.stock_type
                          });
            var iQList = resq.ToList<MIDetailDTO>();
            // Prices are requested for the same paged item numbers, with "0" passed through as the
            // third argument.
            var priceLst = _priceSrv.GetItemPriceBase(iQ.Select(p => p.item_no).ToList(), branchNo, "0");
            iQList.ForEach(m =>
            {
                // A price row must match both the item and the requested branch.
                var priceInfo = priceLst.FirstOrDefault(p => p.item_no == m.item_no && p.branch_no == branchNo);
                if (priceInfo != null)
                {
                }
            });
            lstDetailDtos.AddRange(iQList);
            return lstDetailDtos;
        }

        #endregion
    }


}
