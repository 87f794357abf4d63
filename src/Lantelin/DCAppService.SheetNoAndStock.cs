/*
 * Lists unapproved check-record sheet numbers for one store or for a set of store prefixes, with
 * paging and a total count, and reads stock for stores and barcodes. The sheet-number queries
 * collect filter expressions, pass them to the repository's paged query ordered by sheet_no, and
 * convert the rows with Convert2SheetNoDTO. Barcode stock is built as a deferred IQueryable,
 * counted, then paged or sorted.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 配送单.
    /// </summary>
    public partial class DCAppService
    {
        #region 属性
        #endregion

        #region 方法

        /// <summary>
        /// 查询可调用的单号列表.
        /// </summary>
        /// <param name="branchNo">门店编码.</param>
        /// <param name="query">查询关键字.</param>
        /// <param name="pageIndex">页码.</param>
        /// <param name="pageSize">每页条数.</param>
        /// <param name="total">返回列表总条数.</param>
        /// <returns></returns>
        public List<object> QuerySheetNoList(string branchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<object>();

            //查询条件.
            var wheres = new List<Expression<Func<t_im_checkrecord_master, bool>>>();

            //查询关键字.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                wheres.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            //门店.
            wheres.Add(e => e.branch_no == branchNo);

            //未审核.
            wheres.Add(m=>m.approve_flag == "0");

            //局调入.
            wheres.Add(m => m.is_quote != "1");

            // total is filled by the repository from the same where list.
            var list = this.Repository.Query(wheres, m=>m.sheet_no, false, pageIndex, pageSize, out total);

            result = this.Convert2SheetNoDTO(list);

            return result;
        }

        /// <summary>
        /// 查询可调用的单号列表.
        /// </summary>
        /// <param name="branchNos">集合.</param>
        /// <param name="query">查询关键字.</param>
        /// <param name="pageIndex">页码.</param>
        /// <param name="pageSize">每页条数.</param>
        /// <param name="total">返回列表总条数.</param>
        /// <returns></returns>
        public List<object> QuerySheetNoList(List<string> branchNos, string query, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<object>();

            //查询条件.
            var wheres = new List<Expression<Func<t_im_checkrecord_master, bool>>>();

            //查询关键字.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                wheres.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            //门店.
            wheres.Add(e => (branchNos ?? new List<string>()).Contains(e.branch_no.Substring(0, 4)));

            //未审核.
            wheres.Add(m => m.approve_flag == "0");

            var list = this.Repository.Query(wheres, m => m.sheet_no, false, pageIndex, pageSize, out total);

            result = this.Convert2SheetNoDTO(list);

            return result;
        }


        /// <summary>
        /// 获取门店商品库存.
        /// </summary>
        /// <param name="itemNo">商品编码.</param>
        /// <param name="branchNo">门店编码.</param>
        /// <returns></returns>
        public decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            // Passes straight through to the branch service; the nullable result is returned
            // unchanged.
            var stock = _branchSrv.GetBranchStock(itemNo, branchNo);
            return stock;
        }

        /// <summary>
        /// 加载条码明细.
        /// </summary>
        /// <param name="branchNo">门店编码.</param>
        /// <param name="dicQueryParams">查询条件.</param>
        /// <param name="pageIndex">页码.</param>
        /// <param name="pageSize">每页条数.</param>
        /// <param name="total">返回总条数.</param>
        /// <returns></returns>
        public virtual IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, object> dicQueryParams, int? pageIndex, int? pageSize, out int total)
        {
            var query = this.Repository.t_im_barcode_stock.Where(p => p.branch_no == branchNo);
            // Each returned expression is applied with its own Where, so all of them must hold for
            // a row to be kept.
            var queryExprs = CreateLoadBarcodeStockWhereExpr(dicQueryParams);
            //增加条码查询功能.
            if (queryExprs != null && queryExprs.Count > 0)
            {
                foreach (var where in queryExprs)
                {
                    query = query.Where(where);
                }
            }

            //这里不能用queryExprs作为条件，取出的数据量可能很大.
            total = query.Count();

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: with pageIndex 3 and pageSize 20, 40 rows are skipped and
                // 20 taken.
                return query.OrderBy(i => i.item_barcode).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            else
            {     
                // Without both paging values, the whole filtered set is returned unpaged, sorted
                // by the date columns instead of barcode.
                query = query.OrderByDescending(e => e.produce_date).OrderByDescending(e => e.valid_date);
                return query;
            }
        }
        #endregion
    }
}
