/*
 * Reads one page of detail rows for a voucher and maps them to MDDetailDTO records for a branch.
 * The sheet type picks the detail table: PI reads t_pm_sheet_detail, MD reads t_im_sheet_detail,
 * and DY picks one of the two from the voucher number's prefix. Each path filters on sheet_no,
 * orders by row_id and passes the paging values to Repository.Query, which also fills total.
 * ConvertVoucher2DetailDTO then maps the rows using branchNo. An unknown sheet type yields an
 * empty list and a total of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using MyEntity = EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class MDAppService
    {
        /// <summary>
        /// 导入单据（采购入库单：PI，调拨单：DY，移仓单：MD，损溢单：MD）的详细记录
        /// </summary>
        /// <param name="voucherNo">单据号</param>
        /// <param name="sheetType">单据类型：采购入库单：PI，调拨单：DY，移仓单：MD，损溢单：MD</param>
        /// <param name="pageIndex">分页显示：页序号</param>
        /// <param name="pageSize">分页显示：页记录数</param>
        /// <param name="total">单据详细记录总记录数</param>
        /// <returns>损溢单/移仓单详细记录列表</returns>
        /// <exception cref="System.ArgumentNullException">参数voucherNo为空或null</exception>
        public List<MDDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // Both strings are checked before the switch, so the DY branch can read the voucher
            // number's prefix.
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType))
                throw new ArgumentNullException("sheetType");

            // A null pageIndex or pageSize skips its check and is passed to the repository as
            // null. Otherwise pageIndex 0 is accepted while pageSize 0 is rejected.
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">=0"));

            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">0"));

            List<MDDetailDTO> result = new List<MDDetailDTO>();
            // The match is case-sensitive, so "pi" falls through to default and returns an empty
            // list.
            switch (sheetType)
            {
                case "DY":
                    #region 调拨单

                    //出款单和出口单都会被选入到移入调拨单中
                    if (voucherNo.Substring(0,2) != "AP")
                    {
                        // Any DY voucher whose first two characters are not "AP", such as
                        // "DY0001", reads the same table as the PI branch.
                        List<Expression<Func<MyEntity.t_pm_sheet_detail, bool>>> wherelist2 = new List<Expression<Func<MyEntity.t_pm_sheet_detail, bool>>>();
                        wherelist2.Add(d => d.sheet_no == voucherNo);

                        // The total comes from this query's count of matching rows. It is
                        // independent of how many DTOs the conversion produces.
                        var query2 = this.Repository.Query<MyEntity.t_pm_sheet_detail, decimal?>(wherelist2, d => d.row_id, true, pageIndex, pageSize, out total);
                        var r2 = ConvertVoucher2DetailDTO(query2, branchNo);
                        // If the conversion returns null or nothing, result stays empty, but total
                        // keeps the repository's count.
                        if (r2 != null && r2.Count > 0)
                            result.AddRange(r2);
                    }
                    else
                    {
                        // A voucher number starting with "AP" reads t_im_sheet_detail, the table
                        // the MD branch uses.
                        List<Expression<Func<MyEntity.t_im_sheet_detail, bool>>> wherelist = new List<Expression<Func<MyEntity.t_im_sheet_detail, bool>>>();
                        wherelist.Add(d => d.sheet_no == voucherNo);

                        var query = this.Repository.Query<MyEntity.t_im_sheet_detail, decimal?>(wherelist, d => d.row_id, true, pageIndex, pageSize, out total);
                        var r = this.ConvertVoucher2DetailDTO(query, branchNo);
                        if (r != null && r.Count > 0)
                            result.AddRange(r);
                    }

                    #endregion
                    return result;
                case "PI":
                    #region 采购入库单

                    List<Expression<Func<MyEntity.t_pm_sheet_detail, bool>>> wherelist3 = new List<Expression<Func<MyEntity.t_pm_sheet_detail, bool>>>();
                    wherelist3.Add(d => d.sheet_no == voucherNo);

                    var query3 = this.Repository.Query<MyEntity.t_pm_sheet_detail, decimal?>(wherelist3, d => d.row_id, true, pageIndex, pageSize, out total);
                    var r3 = ConvertVoucher2DetailDTO(query3, branchNo);
                    if (r3 != null && r3.Count > 0)
                        result.AddRange(r3);

                    #endregion
                    return result;
                case "MD":
                    #region 损溢单

                    List<Expression<Func<MyEntity.t_im_sheet_detail, bool>>> wherelist4 = new List<Expression<Func<MyEntity.t_im_sheet_detail, bool>>>();
                    wherelist4.Add(d => d.sheet_no == voucherNo);

                    var query4 = this.Repository.Query<MyEntity.t_im_sheet_detail, decimal?>(wherelist4, d => d.row_id, true, pageIndex, pageSize, out total);
                    var r4 = this.ConvertVoucher2DetailDTO(query4, branchNo);
                    if (r4 != null && r4.Count > 0)
                        result.AddRange(r4);

                    #endregion
                    return result;
                default:
                    break;
            }
            // Only the default path reaches here. The out parameter must be assigned before
            // returning, so an unrecognised type reports zero rows.
            total = 0;
            return result;
        }
    }
}
