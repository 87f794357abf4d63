/*
 * Builds the query for a report of sheets whose trans_no is 'MK'. It returns one row per master
 * sheet, with names looked up from the branch, code and operator tables, and with quantity and
 * sale amount summed from the detail rows. GetSqlString produces the statement text and GetParams
 * binds the values it references. GetSumSqlString lists totals over its output columns, and
 * GetDefaultSort names its default ordering column. The optional branch and status filters are
 * decided by the same test in GetSqlString and GetParams, so a clause using @branch_no or
 * @billstatus appears exactly when that parameter is bound.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 反馈非请调单汇总表
    /// </summary>
    public class MKRptQueryByBillAppService : BaseReportAppService<MKRptQueryByBillDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// 获取SQL字符串
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId">登录人ID</param>
        /// <param name="currentBranchNo">登录人门店或部门</param>
        /// <param name="currentBranchTradeType">登录人门店类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前登录区域</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder strSql = new StringBuilder();

            // The text is a string.Format template: {0} is the optional branch clause, which sits
            // inside the parentheses so it narrows the login-branch match; {1} is the login-branch
            // prefix; and {2} is the optional status clause. A literal brace added to this SQL
            // must be doubled or Format throws. Each TOP 1 lookup yields NULL when no row matches,
            // and SUM over a sheet with no detail rows yields NULL for sheet_qty and
            // sheet_saleamt.
            strSql.Append(@"                                      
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
            WHERE   t_ms_sheet_master.trans_no = 'MK'
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                    AND ( t_ms_sheet_master.branch_no LIKE '{1}'  {0} )
                    {2}   ");

            sql = strSql.ToString();

            string whereSql = "";
            string whereSql1 = "";

            // A key that is present but blank after trimming adds no clause, which matches the
            // test GetParams uses before binding @branch_no.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            // The status is compared with LIKE against a prefix pattern, so a value "1" would also
            // match any approve_flag that starts with "1".
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                whereSql1 = "  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";
            }

            // When the operator id equals "1001", the login branch is cleared, so {1} becomes just
            // "%" and every branch is matched.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }

            // Single quotes in the branch are doubled because the value lands inside a quoted SQL
            // literal, and a null branch is treated as empty. For branch "01" the template reads
            // branch_no LIKE '01%', matching every branch whose number starts with "01".
            string sqlString = string.Format(sql, whereSql, (currentBranchNo ?? "").Replace("'", "''") + "%", whereSql1);

            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // These are aggregates over the output column names of GetSqlString, so each name here
            // has to stay in step with the aliases there.
            return "SUM(sheet_qty) AS sheet_qty,SUM(sheet_saleamt) AS sheet_saleamt,SUM(sheet_amt) AS sheet_amt   ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sps = new List<SqlParameter>();

            // The defaults run from 1900 to the year 9999, so a missing or blank date leaves that
            // end of the range open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0), endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? dt;
            //增加时分秒,按时分秒进行查询
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin date is used as sent, including any time of day, with no rounding to
                // midnight.
                dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    beginDate = dt.Value;
            }
            sps.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // Because DateTime.Now.Date is today at midnight, any end date falling on
                    // today or later qualifies here. When the caller also passes time, the range
                    // ends at that moment instead of at the end of the day.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time != null)
                    {//查询日期为当前或以后
                        endDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the range reaches the last second of the chosen day: a
                        // date-only value at 00:00:00 becomes 23:59:59 of that day. A value that
                        // already carries a time is shifted by the same amount.
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sps.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes the user's branch a prefix match, which is ANDed with the
                // login-branch prefix.
                sps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }

            return sps;
        }

        protected override string GetDefaultSort()
        {
            // oper_date is a column of the select list, so by default the sheets are ordered by
            // their operation time.
            return "oper_date";
        }
    }
}
