/*
 * Lists source documents for an outbound transfer and loads their detail lines, for the sheet
 * types BussinessSheetType.AP and BussinessSheetType.PI. QuerySheetNoList searches the header
 * table of the chosen type, filtering by trans_no, an optional number fragment and approval and
 * order status, and returns paged rows converted by Convert2SheetNoDTO. ImportVoucherOrderDetails
 * takes one sheet number and pulls that sheet's detail rows from the matching detail table,
 * converted to LliaoOutDetailDTO. Both run their queries through Repository.Query, which reports a
 * count through total; any other sheet type yields an empty list and a total of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 调拨出
    /// </summary>
    public partial class LliaoOutAppService
    {

        /// <summary>
        /// 导入单据(导入收货单或采购入库单) 
        /// </summary>
        /// <param name="voucherNo">单据编号</param>
        /// <param name="sheetType">单据类型</param>
        /// <param name="pageIndex">页码,设置为null则加载所有</param>
        /// <param name="pageSize">页数,设置pageIndex为null,此参数被忽略</param>
        /// <returns>明细集合</returns>
        public List<LliaoOutDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            // Arguments are checked before any query runs, so bad input throws instead of
            // returning an empty list; null paging values are allowed because they mean load all.
            if (String.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }

            if (String.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }

            // Page 0 is valid, and only a negative index such as -1 is rejected, while pageSize
            // must be at least 1.
            if (pageIndex != null && pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize != null && pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Message.ArgOutOfRange, ">0"));
            }

            List<LliaoOutDetailDTO> results = new List<LliaoOutDetailDTO>();
          
            // A sheetType that matches neither case goes to default, which must still assign total
            // because it is an out parameter.
            switch (sheetType)
            {
                // 采购验收
                case BussinessSheetType.AP:
                    // The only filter is an exact sheet_no match, so the lines of that one
                    // document are returned, sorted by row_id and paged by Repository.Query, which
                    // also sets total.
                    List<Expression<Func<t_ms_sheet_detail, bool>>> conditions = new List<Expression<Func<t_ms_sheet_detail, bool>>>();
                    conditions.Add(d => d.sheet_no == voucherNo);
                    IQueryable<t_ms_sheet_detail> voucherDatas = Repository.Query<t_ms_sheet_detail, decimal?>
                        (conditions, d => d.row_id, true, pageIndex, pageSize, out total);
                    List<LliaoOutDetailDTO> details = ConvertVoucher2DetailDTO(voucherDatas);
                    // The converted rows are added only when the result is non-null and non-empty,
                    // so the caller receives an empty list rather than null.
                    if (details != null && details.Count > 0)
                    {
                        results.AddRange(details);
                    }
                    return results;
                //采购合同
                case BussinessSheetType.PI:
                    // This case repeats the AP steps against the t_pm_sheet_detail table.
                    List<Expression<Func<t_pm_sheet_detail, bool>>> pmconditions = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                    pmconditions.Add(d => d.sheet_no == voucherNo);
                    IQueryable<t_pm_sheet_detail> pmvoucherDatas = Repository.Query<t_pm_sheet_detail, decimal?>
                        (pmconditions, d => d.row_id, true, pageIndex, pageSize, out total);
                    var pmdetails = ConvertVoucher2DetailDTO(pmvoucherDatas);
                    if (pmdetails != null && pmdetails.Count > 0)
                    {
                        results.AddRange(pmdetails);
                    }
                    return results; default:
                    total = 0;
                    return results;
            }
        }

        /// <summary>
        /// 查询单据单号
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">页码,设置为null则加载所有</param>
        /// <param name="pageSize">页数,设置pageIndex为null,此参数被忽略</param>
        /// <returns></returns>
        public override List<object> QuerySheetNoList(string sheetType,  string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            // A null or blank query adds no number filter.
            List<object> results = new List<object>();
            // Unlike ImportVoucherOrderDetails, this method checks no paging arguments and passes
            // them straight to Repository.Query.
            switch (sheetType)
            {
                case BussinessSheetType.AP:
                    List<Expression<Func<t_ms_sheet_master, bool>>> conditions = new List<Expression<Func<t_ms_sheet_master, bool>>>();
                    // The sheet type string itself is compared with trans_no, so only headers
                    // whose trans_no equals the requested type are listed.
                    conditions.Add(m => m.trans_no == sheetType);
                    if (!String.IsNullOrWhiteSpace(query))
                    {
                        // query.Trim() sits inside the expression, so the trimmed fragment is
                        // matched as a substring of sheet_no; for example, " 0012 " finds any
                        // number containing 0012.
                        conditions.Add(m => m.sheet_no.Contains(query.Trim()));
                    }
                    // approve_flag must be "1", and order_status may be "0", "1", "3" or null,
                    // while the PI case below leaves out "3".
                    conditions.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));  //过滤已审,已完成,已提交的数据
                    // Headers are ordered by sheet_no and passed false as the flag, where the
                    // detail queries pass true.
                    IQueryable<t_ms_sheet_master> regions =
                        this.Repository.Query<t_ms_sheet_master, String>(conditions, m => m.sheet_no, false, pageIndex, pageSize, out total);

                    results = Convert2SheetNoDTO(regions);

                    break;
                //采购合同
                case BussinessSheetType.PI:
                    List<Expression<Func<t_pm_sheet_master, bool>>> pmconditions = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                    pmconditions.Add(m => m.trans_no == sheetType);
                    if (!String.IsNullOrWhiteSpace(query))
                    {
                        pmconditions.Add(m => m.sheet_no.Contains(query.Trim()));
                    }
                    pmconditions.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == null));  //过滤已审,已完成,已提交的数据
                    IQueryable<t_pm_sheet_master> pmregions =
                        this.Repository.Query<t_pm_sheet_master, String>(pmconditions, m => m.sheet_no, false, pageIndex, pageSize, out total);

                    results = Convert2SheetNoDTO(pmregions);

                    break;
                default:
                    // An unknown sheet type reports a total of 0 together with the empty list.
                    total = 0;
                    break;
            }

            return results;
        }

    }
}
