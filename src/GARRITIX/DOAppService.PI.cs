/*
 * Looks up approved PI sheets that a branch can transfer goods out of and returns them as display
 * objects. Both query methods build a list of filter expressions on the sheet master table, run
 * one paged repository query, then pass the rows through the DTO conversion, sorting and sheet-day
 * helpers in that order. They share the branch rule, the approval and order-status rule and the
 * day window taken from the in_sheet_day system value. The custom variant also drops sheets whose
 * memo carries the referenced marker, and it applies an optional date range after the helpers.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Pur.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        /// <summary>
        /// 是否一次性调货
        /// </summary>
        public bool PISheetOnce
        {
            get
            {
                // A missing setting counts as "0", so the flag is true only when the value is
                // exactly "1"; any other text, such as "true", gives false.
                return (ConfigurationManager.AppSettings["MaxPISheetSelect"] ?? "0") == "1";
            }
        }

        /// <summary>
        /// 查询需要调出单号
        /// </summary>
        /// <param name="curBranchNo"></param>
        /// <param name="doBranchNo"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        public List<object> QuerySheetNoListForPI(string curBranchNo, string doBranchNo, bool isArea, string areaNo,
            string query,
            int? pageIndex, int? pageSize, out int total, string sort = null, bool asc = false)
        {
            var list = new List<object>();
            // Each expression added to this list is handed to the repository query as one filter
            // on the sheet master rows.
            var exp = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, bool>>>();

            #region
            exp.Add(e => e.trans_no == "PI");
            // A null or blank query adds no filter.
            if (!string.IsNullOrWhiteSpace(query))
            {
                // The trimmed text may match either the sheet number or the memo.
                exp.Add(e => e.sheet_no.Contains(query.Trim()) || e.memo.Contains(query.Trim()));
            }

            IPOSetting iPOSetting = new POSetting();
            // The four-character branch prefix filter is skipped only when the current branch is
            // exactly "0000", the caller is not an area, and BranchInOutByCenter returns true; in
            // every other case only sheets of the target branch prefix remain.
            if (curBranchNo != "0000" || isArea || !iPOSetting.BranchInOutByCenter())
            {
                exp.Add(e => e.branch_no.Trim().Substring(0, 4).Equals(doBranchNo.Trim().Substring(0, 4)));
            }


            //门店状态审核通过的才能调出
            exp.Add(e => e.approve_flag == "1" && (e.order_status == "0" || e.order_status == "1" ||
                                                       e.order_status == null));
            //合并的天数
            var in_sheet_day = sysSetSrv.GetSystemValByVarId("in_sheet_day", null, true);
            if (!string.IsNullOrEmpty(in_sheet_day))
            {
                // With in_sheet_day set to "7", dtFrom is midnight seven days before today, so
                // sheets from that moment on pass; a value that is not an integer makes int.Parse
                // throw.
                var dtFrom = DateTime.Today.AddDays(-int.Parse(in_sheet_day));
                exp.Add(e => e.work_date >= dtFrom);
            }

            #endregion

            // total is set here from the filtered query and is not changed later in this method.
            var q2 = Repository.Query(exp, e => e.work_date, false, pageIndex, pageSize, out total);
            q2 = q2.OrderByDescending(p => p.work_date);

            //一次只能调货一单
            if (PISheetOnce)
            {
                var exp1 = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, bool>>>();
                var sheetList = Repository.Query(exp1, e => e.branch_no, false).ToList();
                sheetList.ForEach(g =>
                {
                    var message = new
                    {
                        messagetype = "sheetmessage",
                        data = "正在调货的单据：" + g.sheet_no
                    };
                });
            }

            // The rows go through conversion, then sorting by the caller's column and direction,
            // then the sheet-day selection, in that order.
            list.AddRange(Convert2SheetNoPIDTO(q2));
            list = SortSheetNoList(list, sort, asc);
            list = SelecDtoBySheetDay(list);
            return list;
        }

        /// <summary>
        /// 查询需要调出单号
        /// </summary>
        /// <param name="curBranchNo"></param>
        /// <param name="doBranchNo"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        public List<object> QuerySheetNoListForPICustom(string curBranchNo, string doBranchNo, bool isArea, string areaNo,
            string query, int? pageIndex, int? pageSize, out int total,string beginDate,string endDate, string sort = null, bool asc = false)
        {
            var list = new List<object>();
            var exp = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, bool>>>();

            #region
            exp.Add(e => e.trans_no == "PI");
            // Unlike the method above, the text is matched against the sheet number only.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                exp.Add(e => e.sheet_no.Contains(query.Trim()));
            }

            IPOSetting iPOSetting = new POSetting();
            if (curBranchNo != "0000" || isArea || !iPOSetting.BranchInOutByCenter())
            {
                exp.Add(e => e.branch_no.Trim().Substring(0, 4).Equals(doBranchNo.Trim().Substring(0, 4)));
            }


            //门店状态审核通过且未被引用的才能调出
            exp.Add(e => e.approve_flag == "1" && (e.order_status == "0" || e.order_status == "1" ||
                                                       e.order_status == null) && !e.memo.Contains("(DO已引用)"));
            //合并的天数
            var in_sheet_day = sysSetSrv.GetSystemValByVarId("in_sheet_day", null, true);
            if (!string.IsNullOrEmpty(in_sheet_day))
            {
                var dtFrom = DateTime.Today.AddDays(-int.Parse(in_sheet_day));
                exp.Add(e => e.work_date >= dtFrom);
            }

            #endregion

            // total comes from this query, so sheets removed later by the date range are still
            // counted in it.
            var q2 = Repository.Query(exp, e => e.work_date, false, pageIndex, pageSize, out total);
            q2 = q2.OrderByDescending(p => p.work_date);

            
            list.AddRange(Convert2SheetNoPIDTO(q2));
            list = SortSheetNoList(list, sort, asc);
            list = SelecDtoBySheetDay(list);
 
          list= list.Where(a =>
                {
                    // With both bounds blank every sheet is kept; otherwise each given bound is
                    // checked on its own and both are inclusive.
                    if (string.IsNullOrWhiteSpace(beginDate) && string.IsNullOrWhiteSpace(endDate))
                        return true;
                    // The cast relies on every item in the list being a SheetNoPIDTO. A date-only
                    // endDate parses as midnight, so a sheet later on that day passes only if its
                    // SheetDate has no time part.
                    var sheetDate = Convert.ToDateTime(((SheetNoPIDTO)a).SheetDate);
                    return (string.IsNullOrWhiteSpace(beginDate) || sheetDate >= Convert.ToDateTime(beginDate))
                        && (string.IsNullOrWhiteSpace(endDate) || sheetDate <= Convert.ToDateTime(endDate));
                }).ToList();


            // The list is returned in the order set by the sort step, because the date filter
            // keeps that order.
            return list;
        }
    }
}
