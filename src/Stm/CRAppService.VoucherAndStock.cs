/*
 * Serves stocktake screens. It builds an OR-of-equals filter and imports a voucher's check-record
 * detail rows as paged DTOs. It lists unapproved master sheet numbers for one branch or a set of
 * branch prefixes, and fills each detail's sale total. It also reads single-item branch stock and
 * pages barcode stock rows. The query methods build lists of predicate expressions and hand them
 * to the repository's paged Query, which also fills the out total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Transactions;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点单应用
    /// </summary>
    public partial class CRAppService
    {
        #region 表达式树合并建造

        /// <summary>
        /// 获取Contains表达式树
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="valueSelector"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static Expression<Func<TElement, bool>> BuildContainsExpression<TElement, TValue>(Expression<Func<TElement, TValue>> valueSelector, string propertyName, IEnumerable<TValue> values)
        {
            // The lambda's single parameter; the same instance must be used in the body and in the
            // Lambda call at the end, or the expression will not bind.
            ParameterExpression p = Expression.Parameter(typeof(TElement));

            MethodInfo startsWithMethod = typeof(string).GetMethod("StartsWith", new Type[] { typeof(string) });



            // The compared member is looked up by propertyName through reflection, so it must name
            // a public property of TElement whose type can be compared with TValue.
            MemberExpression param = Expression.Property(p, typeof(TElement).GetProperty(propertyName));

            // One equality node per value, each with the value as a constant typed as TValue, so
            // nullable TValue constants stay nullable.
            IEnumerable<Expression> equals = values.Select(value =>
                (Expression)Expression.Equal(param, Expression.Constant(value, typeof(TValue))));
            // Values are joined left to right, so for values 1, 2, 3 the body is ((x == 1) Or (x
            // == 2)) Or (x == 3); Aggregate with no seed throws InvalidOperationException when
            // values is empty.
            var body = equals.Aggregate<Expression>((accumulate, equal) => Expression.Or(accumulate, equal));
            return Expression.Lambda<Func<TElement, bool>>(body, new[] { p });
        }
        #endregion

        public List<CRDetailDTO> ImportVoucherOrderDetails(string check_no, string voucherNo, string operRange,
            string clsBrand, int? pageIndex, int? pageSize, out int total)
        {
            // An empty voucher number is rejected up front, so every query below is filtered by
            // sheet_no.
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            // Page index 0 passes this check and only negatives are rejected, while pageSize must
            // be at least 1; both may be null.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }


            List<CRDetailDTO> details = new List<CRDetailDTO>();


            var whereExpr = new List<Expression<Func<t_im_checkrecord_detail, bool>>>();
            if (!string.IsNullOrEmpty(voucherNo))
            {
                whereExpr.Add(d => d.sheet_no == voucherNo);
            }

            // Detail rows of the voucher are ordered by row_id and paged by the repository, which
            // also sets total from the full filtered count.
            var rows = Repository.Query<t_im_checkrecord_detail, decimal?>(whereExpr, d => d.row_id, true, pageIndex, pageSize, out total);

            // The raw rows are converted together with the stocktake number, operating range and
            // brand filter; a null or empty result leaves the returned list empty rather than
            // null.
            List<CRDetailDTO> listDetails = ConvertVoucher2DetailDTO(check_no, rows, operRange, clsBrand);
            if (listDetails != null && listDetails.Count > 0)
            {
                details.AddRange(listDetails);
            }


            return details;
        }




        /// <summary>
        /// 计算出售金额
        /// </summary>
        public void CalcSaleTotal(List<CRDetailDTO> details)
        {
            foreach (var detailDTO in details)
            {
                // Missing quantity or price counts as zero, so 3 × 2.5 gives 7.5, and a null price
                // gives 0; each DTO is changed in place.
                var saleTotal = detailDTO.real_qty.GetValueOrDefault(0) * detailDTO.sale_price.GetValueOrDefault(0);
                detailDTO.sale_total = saleTotal;
            }
        }

        /// <summary>
        /// 查询单号列表
        /// </summary>
        public List<object> QuerySheetNoList(string branchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<object> list = new List<object>();


            // Filters collected here are applied together as a conjunction: exact branch,
            // approve_flag "0" and is_quote not "1".
            var where = new List<Expression<Func<t_im_checkrecord_master, bool>>>();

            // A null or blank query adds no sheet-number filter.
            if (!string.IsNullOrWhiteSpace(query))
            {
                where.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            where.Add(e => e.branch_no == branchNo);
            where.Add(m => m.approve_flag == "0");

            where.Add(m => m.is_quote != "1");

            var rows = Repository.Query<t_im_checkrecord_master, string>(where, m => m.sheet_no, false, pageIndex, pageSize, out total);


            list = Convert2SheetNoDTO(rows);


            return list;
        }


        /// <summary>
        /// 查询单号列表
        /// </summary>
        public List<object> QuerySheetNoList(List<string> branchNos, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<object> list = new List<object>();


            var where = new List<Expression<Func<t_im_checkrecord_master, bool>>>();

            if (!string.IsNullOrWhiteSpace(query))
            {
                where.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            where.Add(e => branchNos.Contains(e.branch_no.Substring(0, 4)));
            where.Add(m => m.approve_flag == "0");

            // This overload matches branches by the first four characters of branch_no, so "0101"
            // in branchNos selects branch "0101001", and it has no is_quote filter.
            var rows = Repository.Query<t_im_checkrecord_master, string>(where, m => m.sheet_no, false, pageIndex, pageSize, out total);


            list = Convert2SheetNoDTO(rows);


            return list;
        }


        #region 商品、售价、库存
        #endregion

        #region 商品库存
        /// <summary>
        /// 获取商品库存
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            // Delegates to the branch service; a null result is passed through unchanged.
            return _branchSrv.GetBranchStock(itemNo, branchNo);
        }

        /// <summary>
        /// 条码库存
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, object> dicQueryParams, int? pageIndex, int? pageSize, out int total)
        {
            // Rows are always limited to the given branch before any query parameters are applied.
            var queryable = Repository.t_im_barcode_stock.Where(p => p.branch_no == branchNo);
            // Each predicate built from the parameter dictionary is added with its own Where, so
            // they combine with AND.
            var queryPredicate = CreateLoadBarcodeStockWhereExpr(dicQueryParams);
            if (queryPredicate != null && queryPredicate.Count > 0)
            {
                foreach (var exper in queryPredicate)
                {
                    queryable = queryable.Where(exper);
                }
            }
            // The total is counted before paging, so it reflects every matching row rather than
            // the page size.
            total = queryable.Count();
            IQueryable<t_im_barcode_stock> rows;
            // Paging takes effect only when both values are given; pages are numbered from 1, so
            // pageIndex 2 with pageSize 20 skips 20 rows and takes 20, ordered by barcode.
            if (pageIndex != null && pageSize != null)
            {
                rows = queryable.OrderBy(i => i.item_barcode)
                 .Skip((pageSize.Value) * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            else
            {
                // Unpaged results are ordered newest production date first, then latest validity
                // date, and the query is returned unexecuted.
                queryable = queryable.OrderByDescending(e => e.produce_date).ThenByDescending(e => e.valid_date);
                rows = queryable;
            }
            return rows;
        }
        #endregion
    }
}
