/*
 * Loads the detail lines of one voucher and lists the voucher numbers that can be picked, for two
 * sheet types: "AP" uses the t_ms tables and "PI" uses the t_pm tables. Each method builds a list
 * of filter expressions and passes it, with a sort key, to the repository's paged Query. The
 * matching row count comes back through the out total. The rows are then mapped by the converter
 * methods. Any other sheet type returns an empty list and a total of 0.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Data.SqlClient;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 调拨单
    /// </summary>
    public partial class MBAppService
    {
        #region 扩展实现
        /// <summary>
        /// 导入调拨单
        /// </summary>
        /// <param name="voucherNo">单据号</param>
        /// <param name="sheetType">单据类型</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<MBDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            // An empty voucher number or sheet type throws before any query runs. Null paging
            // values are not checked and go to the repository unchanged.
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType))
                throw new ArgumentNullException("sheetType");
            // A pageIndex of 0 is allowed and a pageSize of 0 is rejected, so pageIndex 0 with
            // pageSize 20 passes and pageSize 0 throws.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<MBDetailDTO> ret = new List<MBDetailDTO>();
            //根据单据类型不同,从不同的数据表获数据
            switch (sheetType)
            {
                // Reads the t_ms_sheet_detail rows whose sheet_no equals the voucher number,
                // ordered by row_id. The boolean passed here is true, while the list queries below
                // pass false.
                case "AP":
                    {
                        List<Expression<Func<t_ms_sheet_detail, bool>>> funcWheres = new List<Expression<Func<t_ms_sheet_detail, bool>>>();
                        funcWheres.Add(d => d.sheet_no == voucherNo);
                        var query = this.Repository.Query<t_ms_sheet_detail, decimal?>(
                                funcWheres,
                                d => d.row_id
                                , true
                                , pageIndex
                                , pageSize
                                , out total
                            );
                        List<MBDetailDTO> orderInfo = this.ConvertVoucher2DetailDTO(query);
                        // The converter's result may be null or empty, and only a non-empty list
                        // is added. The returned list is therefore never null.
                        if (orderInfo != null && orderInfo.Count > 0)
                            ret.AddRange(orderInfo);
                        break;
                    }
                // Same steps as "AP", but against t_pm_sheet_detail.
                case "PI":
                    {
                        List<Expression<Func<t_pm_sheet_detail, bool>>> funcWheres = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        funcWheres.Add(d => d.sheet_no == voucherNo);
                        var query = this.Repository.Query<t_pm_sheet_detail, decimal?>(
                            funcWheres,
                            d => d.row_id
                            , true
                            , pageIndex
                            , pageSize
                            , out total
                        );
                        var orderInfo = ConvertVoucher2DetailDTO(query);
                        if (orderInfo != null && orderInfo.Count > 0)
                            ret.AddRange(orderInfo);
                        break;
                    }
                // An out parameter must be set on every path, so an unknown type sets total to 0
                // and returns the empty list.
                default:
                    total = 0;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// 获取调拨单列表
        /// </summary>
        /// <param name="sheetType">单据类型</param>
        /// <param name="tradeType">交易类型</param>
        /// <param name="query">查询过滤</param>
        /// <param name="pageIndex">页号,从0开始</param>
        /// <param name="pageSize">尺寸</param>
        /// <param name="total">记录条数</param>
        /// <returns></returns>
        public override List<Object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            // Unlike the import method, this one checks no arguments. A null or unknown sheetType
            // falls to the default branch.
            List<Object> ret = new List<object>();
            //根据单据类型不同,从不同的数据表获数据
            switch (sheetType)
            {
                case "AP":
                    {
                        List<Expression<Func<t_ms_sheet_master, bool>>> funcWheres = new List<Expression<Func<t_ms_sheet_master, bool>>>();
                        // The row's trans_no must equal the sheet type code itself, so "AP" only
                        // matches masters whose trans_no is "AP".
                        funcWheres.Add(m => m.trans_no == sheetType);
                        // A null, blank or whitespace-only search adds no filter.
                        if (!string.IsNullOrWhiteSpace(query))
                            funcWheres.Add(m => m.sheet_no.Contains(query.Trim()));
                        // Keeps only approved masters (approve_flag "1") whose order_status is
                        // "0", "1", "3" or null. The "PI" branch does not accept "3".
                        funcWheres.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                        // Sorted by sheet_no, with false as the boolean argument. Total is the
                        // count after all three filters.
                        var result = this.Repository.Query<t_ms_sheet_master, string>(
                            funcWheres,
                            m => m.sheet_no
                            , false
                            , pageIndex
                            , pageSize
                            , out total
                        );
                        // Replaces ret with the converter's output rather than appending to it.
                        ret = Convert2SheetNoDTO(result);
                        break;
                    }
                case "PI":
                    {
                        List<Expression<Func<t_pm_sheet_master, bool>>> funcWheres = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                        funcWheres.Add(m => m.trans_no == sheetType);
                        // The search text is trimmed inside the filter, so " 1002 " matches sheet
                        // numbers that contain "1002".
                        if (!string.IsNullOrWhiteSpace(query))
                            funcWheres.Add(m => m.sheet_no.Contains(query.Trim()));
                        // For "PI", an order_status of "3" is excluded. Only "0", "1" or null
                        // pass, together with approve_flag "1".
                        funcWheres.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == null));
                        var result = this.Repository.Query<t_pm_sheet_master, string>(
                            funcWheres,
                            m => m.sheet_no
                            , false
                            , pageIndex
                            , pageSize
                            , out total
                        );
                        ret = Convert2SheetNoDTO(result);
                        break;
                    }
                default:
                    // Sets total to 0 and returns an empty list for any type other than "AP" or
                    // "PI".
                    total = 0;
                    break;
            }
            return ret;
        }

        #endregion
    }
}
