/*
 * Builds the SQL and parameters for a report listing 'ME' sheets, one row per sheet, within a date
 * range, with optional branch and approval-status filters. GetSqlString fills two format slots
 * with filter clauses. GetParams adds the matching parameters using the same key tests, so the two
 * must change together. Department, branch and operator names, plus quantity and sale-value
 * totals, come from correlated subqueries on each master row. GetSumSqlString and GetDefaultSort
 * name columns of this per-sheet result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoOutRptQueryByBillAppService : Core.BaseReportAppService<LliaoOutRptQueryByBillDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// Unlike the class reports, the query has no approval condition and no GROUP BY by
        /// default, so unapproved sheets appear unless billstatus is given.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlStr = "";
            StringBuilder sb = new StringBuilder();
            // TOP 1 keeps each name lookup to a single value even when several rows match; a
            // missing operator, branch or code yields NULL. sheet_qty and sheet_saleamt are NULL
            // for a sheet with no detail lines, which is why the row type holds them as nullable
            // decimals. Example: lines of 3 × 5.00 and 2 × 1.50 give a sheet_saleamt of 18.00.
            sb.Append(
                        @"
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
            WHERE   t_ms_sheet_master.trans_no = 'ME'
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                     {0}
                    {1}   ");
            sqlStr = sb.ToString();
            string branchStr = "";
            string billStartUs = "";


            if (conditions.ContainsKey("branch_no")
               && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchStr = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            // billstatus filters approve_flag, the field the row type turns into its approval
            // label.
            if (conditions.ContainsKey("billstatus")
              && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                billStartUs =
                    "  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";
            }
            // Empty strings fill unused slots. The SQL has no other braces, and any brace added
            // later must be doubled for string.Format.
            string result = string.Format(sqlStr, branchStr, billStartUs);
            return result;
        }

        /// <summary>
        /// 获取统计SqlString
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Grand totals over the per-sheet rows; the names match the row columns one for one.
            return @"SUM(sheet_qty) AS sheet_qty,SUM(sheet_saleamt) AS sheet_saleamt,SUM(sheet_amt) AS sheet_amt   ";
        }

        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramsList = new List<SqlParameter>();
            // Wide fixed bounds stand in when a date is missing or blank, so BETWEEN always has
            // two values.
            DateTime minTime = new DateTime(1900, 1, 1, 0, 0, 0), maxTime = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null)
                    minTime = date.Value;
            }
            paramsList.Add(new SqlParameter("@beginDate", minTime));

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();

                if (date != null)
                {
                    DateTime tempDate = date.Value;
                    DateTime now = DateTime.Now;
                    // An end date on or after today uses the supplied time as the upper bound when
                    // there is one. An earlier end date, or no time, runs to 23:59:59 after the
                    // given value, which covers the whole day for a midnight date.
                    if (DateTime.Compare(tempDate, now.Date) >= 0 && time!=null)
                    {
                        maxTime = time.Value;
                    }
                    else
                    {
                        tempDate = date.Value;
                        tempDate = tempDate.AddHours(23);
                        tempDate = tempDate.AddMinutes(59);
                        maxTime = tempDate.AddSeconds(59);
                    }
                }
            }
            paramsList.Add(new SqlParameter("@endDate", maxTime));

            // Matches the SQL's LIKE @branch_no and is added only under the same test that put
            // that clause in the query.
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("billstatus")
              && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                // The % suffix turns the status into a prefix match, so "1" matches any
                // approve_flag starting with 1.
                paramsList.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }


            return paramsList;
        }

        protected override string GetDefaultSort()
        {
            // Default sort column, the business date of each sheet.
            return "oper_date";
        }
    }
}
