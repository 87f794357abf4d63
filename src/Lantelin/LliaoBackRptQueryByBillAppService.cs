/*
 * Builds a by-bill report over sheet master rows whose trans_no is RE, within an oper_date range
 * and with optional branch and approval filters. GetSqlString returns the row query, GetParams the
 * parameters it names, GetSumSqlString the totals expression and GetDefaultSort the sort column,
 * all for the generic base report class. The SQL and the parameter list check the branch_no and
 * billstatus conditions with the same test, so each optional AND clause appears exactly when its
 * parameter is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoBackRptQueryByBillAppService : BaseReportAppService<LliaoBackRptQueryByBillDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType
            , bool isAreaLogin, string currentAreaNo)
        {
            // Lookup columns such as branch_name, order_name and confirm_name use TOP 1
            // subqueries, so a missing match gives NULL rather than dropping the row. sheet_qty
            // and sheet_saleamt sum the detail lines of each sheet. The {0} and {1} slots take the
            // optional filters, and the text has no other braces, so string.Format leaves the rest
            // unchanged.
            string sql = @"
                        SELECT  RTRIM(t_ms_sheet_master.sheet_no) AS sheet_no ,
                     dept_name=(select code_name from t_bd_base_code where type_no='DP'
                                          and code_id=t_ms_sheet_master.deptno),
                    t_ms_sheet_master.branch_no ,
                    branch_name = ( SELECT TOP 1
                                            branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   branch_no = t_ms_sheet_master.branch_no
                                  ) ,
                    t_ms_sheet_master.voucher_no ,
                    t_ms_sheet_master.approve_flag ,
                    t_ms_sheet_master.oper_date ,
                    t_ms_sheet_master.work_date ,
                    sheet_qty = ( SELECT    SUM(real_qty)
                                  FROM      t_ms_sheet_detail
                                  WHERE     sheet_no = t_ms_sheet_master.sheet_no
                                ) ,
                    t_ms_sheet_master.order_status ,
                    order_name = ( SELECT TOP 1
                                            oper_name
                                   FROM     t_sys_operator
                                   WHERE    oper_id = t_ms_sheet_master.order_man
                                 ) ,
                    t_ms_sheet_master.order_man ,
                    t_ms_sheet_master.oper_id ,
                    oper_name = ( SELECT TOP 1
                                            oper_name
                                  FROM      t_sys_operator
                                  WHERE     oper_id = t_ms_sheet_master.oper_id
                                ) ,
                    t_ms_sheet_master.confirm_man ,
                    confirm_name = ( SELECT TOP 1
                                            oper_name
                                     FROM   t_sys_operator
                                     WHERE  oper_id = t_ms_sheet_master.confirm_man
                                   ) ,
                    t_ms_sheet_master.sheet_amt ,
                    sheet_saleamt = ( SELECT    SUM(real_qty * sale_price)
                                      FROM      t_ms_sheet_detail
                                      WHERE     sheet_no = t_ms_sheet_master.sheet_no
                                    ) ,
                    t_ms_sheet_master.memo
            FROM    t_ms_sheet_master
            WHERE   t_ms_sheet_master.trans_no = 'RE'
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                      {0}
                    {1}   ";
            string result = sql;
            string condition_branch_no = "";
            string condition_billstatus = "";
            // A blank or whitespace-only branch_no counts as absent, so no filter is added. This
            // test must stay identical to the one in GetParams, or the SQL would name a parameter
            // that was never supplied.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition_branch_no = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                condition_billstatus = "  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";
            }


            // With neither filter present, both slots become empty strings and only the RE and
            // date conditions remain.
            result = string.Format(result, condition_branch_no, condition_billstatus);
            return result;
        }

        protected override string GetSumSqlString()
        {
            // Totals refer to the aliases of the row query, so renaming sheet_qty, sheet_saleamt
            // or sheet_amt there requires the same change here.
            return "SUM(sheet_qty) AS sheet_qty,SUM(sheet_saleamt) AS sheet_saleamt,SUM(sheet_amt) AS sheet_amt   ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // These fallback bounds lie far in the past and future, so a missing beginDate or
            // endDate leaves that side of the BETWEEN unbounded in practice.
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate.HasValue) beginTime = beginDate.Value;
            }
            parms.Add(new SqlParameter("@beginDate", beginTime));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var et = conditions["endDate"].ToObject<DateTime?>();
                if (et.HasValue)
                {
                    var endDt = et.Value;
                    // An end date of today or later is replaced by the supplied time when there is
                    // one, so the range stops at that moment. An earlier end date, or a missing
                    // time, falls through to the end-of-day case below.
                    if (DateTime.Compare(endDt, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = et.Value;
                        // BETWEEN is inclusive, and a date-only value means midnight. Moving the
                        // end to 23:59:59 therefore keeps sheets from the whole final day; without
                        // it, only those at exactly midnight would match.
                        endTime = endTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", endTime));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match: an input of 01 matches branch numbers
                // 01, 0101 and 0199.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                // The approval filter is also a prefix match on approve_flag, built the same way
                // as the branch filter.
                parms.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }

            return parms;
        }

        protected override string GetDefaultSort()
        {
            // Names oper_date, a column of the row query, as the sort key when no other is given.
            return "oper_date";
        }

    }
}
