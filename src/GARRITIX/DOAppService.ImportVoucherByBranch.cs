/*
 * Loads the detail rows of an existing voucher and turns them into DODetailDTO items so they can
 * be pulled into another document. The sheetType code decides which detail table is read
 * (t_im_sheet_detail or t_pm_sheet_detail). Rows are filtered by sheet number, keyed on row_id and
 * optionally paged through Repository.Query, which also reports the total. The rows are then
 * converted by ConvertVoucher2DetailDTO using branchNo. An unknown sheet type yields an empty list
 * and a total of zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.AutoMapper;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        #region 引单 2020\10\23
        /// <summary>
        /// 采购入库引单 20201023
        /// </summary>
        /// <param name="voucherNo">凭证号</param>
        /// <param name="sheetType">类型</param>
        /// <returns>明细列表</returns>
        public List<DODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            #region == 验证参数 ==
            // voucherNo and sheetType must both be non-empty. branchNo is not checked here and is
            // passed unchanged to the conversion.
            if (string.IsNullOrEmpty(voucherNo)) throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType)) throw new ArgumentNullException("sheetType");
            // Paging is optional, so a null pageIndex or pageSize is forwarded as is. A pageIndex
            // of 0 passes, while a pageSize of 0 is rejected.
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">0"));
            #endregion

            // Every case returns this list. It stays empty when the conversion gives null or no
            // rows, so callers never receive null.
            List<DODetailDTO> dtoList = new List<DODetailDTO>();
            switch (sheetType)
            {
                case "DY":
                    {
                        // Within DY, the first two characters of voucherNo pick the table. A
                        // voucher starting with "AP" reads t_im_sheet_detail, and any other reads
                        // t_pm_sheet_detail.
                        if (voucherNo.Substring(0, 2) == "AP")
                        {
                            List<Expression<Func<t_im_sheet_detail, bool>>> orderWhere = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                            orderWhere.Add(d => d.sheet_no == voucherNo);
                            // The total out value is filled by this repository call, which is why
                            // each branch assigns it before returning.
                            IQueryable<t_im_sheet_detail> query = this.Repository.Query<t_im_sheet_detail, Decimal?>(orderWhere, d => d.row_id, false, pageIndex, pageSize, out total);
                            var resList = ConvertVoucher2DetailDTO(query, branchNo);
                            if (resList != null && resList.Count > 0)
                            {
                                dtoList.AddRange(resList);
                            }
                        }
                        else
                        {
                            List<Expression<Func<t_pm_sheet_detail, bool>>> orderWhere = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                            orderWhere.Add(d => d.sheet_no == voucherNo);
                            // Keeps only rows whose real_qty exceeds order_qty, with a null
                            // order_qty counted as 0. For example, real_qty 10 with order_qty 4 is
                            // kept, while 5 against 5 is dropped. A null real_qty never passes,
                            // because the lifted comparison is false.
                            orderWhere.Add(d => (d.real_qty > (d.order_qty == null ? 0 : d.order_qty)));
                            IQueryable<t_pm_sheet_detail> queryOrder = this.Repository.Query<t_pm_sheet_detail, Decimal?>(orderWhere, d => d.row_id, false, pageIndex, pageSize, out total);
                            var resLists = ConvertVoucher2DetailDTO(queryOrder, branchNo);
                            if (resLists != null && resLists.Count > 0)
                            {
                                dtoList.AddRange(resLists);
                            }
                        }

                        return dtoList;
                    }
                // PI and YD run the same query on t_pm_sheet_detail, and MD matches the "AP" path
                // of DY. None of these three applies the quantity filter used for non-"AP" DY
                // vouchers.
                case "PI":
                    {
                        List<Expression<Func<t_pm_sheet_detail, bool>>> orderWhere = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        orderWhere.Add(d => d.sheet_no == voucherNo);
                        IQueryable<t_pm_sheet_detail> query = this.Repository.Query<t_pm_sheet_detail, Decimal?>(orderWhere, d => d.row_id, false, pageIndex, pageSize, out total);
                        var resList = ConvertVoucher2DetailDTO(query, branchNo);
                        if (resList != null && resList.Count > 0)
                        {
                            dtoList.AddRange(resList);
                        }
                        return dtoList;
                    }
                case "MD":
                    {
                        List<Expression<Func<t_im_sheet_detail, bool>>> orderWhere = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        orderWhere.Add(d => d.sheet_no == voucherNo);
                        IQueryable<t_im_sheet_detail> query = this.Repository.Query<t_im_sheet_detail, Decimal?>(orderWhere, d => d.row_id, false, pageIndex, pageSize, out total);
                        var resList = ConvertVoucher2DetailDTO(query, branchNo);
                        if (resList != null && resList.Count > 0)
                        {
                            dtoList.AddRange(resList);
                        }
                        return dtoList;
                    }
                case "YD":
                    {
                        List<Expression<Func<t_pm_sheet_detail, bool>>> orderWhere = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        orderWhere.Add(d => d.sheet_no == voucherNo);
                        IQueryable<t_pm_sheet_detail> query = this.Repository.Query<t_pm_sheet_detail, Decimal?>(orderWhere, d => d.row_id, false, pageIndex, pageSize, out total);
                        var resList = ConvertVoucher2DetailDTO(query, branchNo);
                        if (resList != null && resList.Count > 0)
                        {
                            dtoList.AddRange(resList);
                        }
                        return dtoList;
                    }
                // The out parameter must be assigned on every path, so any unrecognised sheetType
                // sets total to 0 and returns the empty list without querying.
                default:
                    {
                        total = 0;
                        return dtoList;
                    }
            }
        }

        #endregion

        #region 引单 排序(2020\9\27)
        #endregion
    }
}
