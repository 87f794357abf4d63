/*
 * Builds a one-row cashier payment summary for a phone report: net received, sales and returns
 * from payment flow, plus the sent-goods value from sale flow. GetSqlString fills two placeholders
 * in a fixed query. {0} gets the filters for the grouped payment subquery, including the cashier
 * and branch-grant clauses. {1} gets the smaller set used by the send_amt subquery. GetParams adds
 * a parameter under the same key-and-non-blank test for each clause, so every @name a clause
 * refers to is supplied. MChartCashierBillDTO carries the summed values.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Supplies the query text, its parameters and the sort for this report to the base report
    /// service.
    /// </summary>
    public class MChartCashierBillAppService : BasePhoneReportAppService<MChartCashierBillDTO>
    {
        /// <summary>
        /// Starts from the fixed SQL text, collects optional filter clauses into two builders, then
        /// formats them into the {0} and {1} slots. A condition key that is missing or holds only
        /// blanks adds no clause.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            string SQL = "";
            StringBuilder strCondition = new StringBuilder();
            OperGrantService srvOperGrant = new OperGrantService();

            // The inner query S groups payment rows by branch prefix, operator, sell way, pay way
            // and rate; the outer SELECT sums them without GROUP BY, so exactly one row comes
            // back, with NULL sums if nothing matches. real_amt negates sell ways B and D.
            // sale_amt counts only A (plus) and D (minus), at face value for pay_flag '1' and
            // times the rate otherwise: an A payment of 10 at rate 0.9 gives 9, or 10 with flag
            // '1'. ret_amt sums B payments times the rate, and a missing rate counts as 1. Rows
            // with sell way C are excluded here and priced in send_amt from sale flow instead.
            SQL = " \r\n" +
                       "SELECT  SUM(real_amt) AS real_amt ,\r\n" +
                       "        SUM(sale_amt) AS sale_amt ,\r\n" +
                       "        SUM(ret_amt) AS ret_amt,\r\n" +
                       "         ISNULL((SELECT SUM(a.source_price*a.sale_qnty) FROM t_rm_saleflow a INNER JOIN t_bd_branch_info c on LEFT(a.branch_no,4)=c.branch_no\r\n"
                                       + "                     inner join t_bd_branch_area d  with(nolock) on c.branch_clsno = d.branch_clsno where a.sell_way='C' {1} ),0)\r\n"
                                       + "                     as send_amt\r\n"
                       + "FROM    ( SELECT LEFT(a.branch_no,4) AS branch_no ,\r\n" +
                       "                    c.branch_name,\r\n" +
                       "                    a.oper_id ,\r\n" +
                       "                    dbo.fn_get_oper_name(a.oper_id) AS oper_name ,\r\n" +
                       "                    SUM(CASE a.sell_way\r\n" +
                       "                          WHEN 'B' THEN -a.pay_amount\r\n" +
                       "                          WHEN 'D' THEN -a.pay_amount\r\n" +
                       "                          ELSE a.pay_amount\r\n" +
                       "                        END) AS real_amt ,\r\n" +
                       "                    SUM(CASE b.pay_flag\r\n" +
                       "                          WHEN '1' THEN ( CASE a.sell_way\r\n" +
                       "                                            WHEN 'A' THEN a.pay_amount\r\n" +
                       "                                            WHEN 'D' THEN -a.pay_amount\r\n" +
                       "                                            ELSE 0\r\n" +
                       "                                          END )\r\n" +
                       "                          ELSE ( CASE a.sell_way\r\n" +
                       "                                   WHEN 'A'\r\n" +
                       "                                   THEN a.pay_amount * ISNULL(b.rate, 1)\r\n" +
                       "                                   WHEN 'D'\r\n" +
                       "                                   THEN -a.pay_amount * ISNULL(b.rate, 1)\r\n" +
                       "                                   ELSE 0\r\n" +
                       "                                 END )\r\n" +
                       "                        END) AS sale_amt ,\r\n" +
                       "                    SUM(CASE a.sell_way\r\n" +
                       "                          WHEN 'B' THEN a.pay_amount * ISNULL(b.rate, 1)\r\n" +
                       "                          ELSE 0\r\n" +
                       "                        END) AS ret_amt\r\n" +
                       "                \r\n" +
                       "          FROM      t_rm_payflow a with(nolock)\r\n" +
                       "                    LEFT JOIN t_bd_payment_info b with(nolock) ON b.pay_way = a.pay_way\r\n" +
                       "                    LEFT JOIN t_bd_branch_info c  with(nolock) ON c.branch_no = LEFT(a.branch_no,4) \r\n" +
                       "                    LEFT JOIN t_bd_branch_area d  with(nolock) on c.branch_clsno = d.branch_clsno             \r\n" +
                       "           WHERE 1=1  AND a.sell_way <> 'C' AND a.pay_way NOT IN('RPA','GIF') AND b.pay_flag IN ( '0', '1', '6' ) AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL ) \r\n" +
                       "           {0} \r\n" +
                       "              AND (a.pay_way <> 'CHG' OR a.pay_way IS NULL)\r\n" +
                       "          GROUP BY  \r\n" +
                       "                    LEFT(a.branch_no,4) ,\r\n" +
                       "                    c.branch_name,\r\n" +
                       "                    a.oper_id ,\r\n" +
                       "                    a.sell_way ,\r\n" +
                       "                    REPLACE(a.pay_way, 'LEV', 'RMB') ,\r\n" +
                       "                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') ,\r\n" +
                       "                    b.rate\r\n" +
                       "        ) S";


            // Holds the clauses for the send_amt subquery, which has only aliases a (sale flow)
            // and c (branch info). Only clauses that name those columns belong here.
            StringBuilder paymentStrCondition = new StringBuilder();

            // The date range filter goes into both builders, so sends are limited to the same
            // period as payments.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strCondition.Append(" AND a.oper_date >= @beginDate ");

                paymentStrCondition.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strCondition.Append(" AND a.oper_date <= @endDate ");

                paymentStrCondition.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE turns the value into a prefix match, because GetParams appends "%" to
                // @branch_no.
                strCondition.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no ");

                paymentStrCondition.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no  ");
            }

            if (conditions.ContainsKey("cashier_no") && !string.IsNullOrEmpty(conditions["cashier_no"].ToObject<string>().Trim()))
            {
                // This goes only into the payment query, so send_amt is not narrowed by cashier. A
                // row with no cashier_no is matched on its oper_id.
                strCondition.Append(" AND isnull(a.cashier_no,a.oper_id) LIKE @cashier_no ");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Unlike branch_no, this is an exact match on the branch class number.
                strCondition.Append(" AND c.branch_clsno=@branch_area ");

                paymentStrCondition.Append(" AND c.branch_clsno=@branch_area  ");
            }

            // The branch-grant clause built for alias c is added only to the payment query, not to
            // the send_amt subquery.
            string strB = GrantByBranch("c", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strCondition.Append(strB);

            // string.Format is applied to the whole SQL text. Any literal brace added to the query
            // must therefore be doubled, and only {0} and {1} may appear.
            string sql = string.Format(SQL, strCondition, paymentStrCondition);
            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? systemDate = DateTime.Now;

            var results = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion yields no value, the begin date falls back to the first of
                // January 1900.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                DateTime beginDate2 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDate2 = beginDate.Value;

                results.Add(new SqlParameter("@beginDate", beginDate2) { SqlDbType = System.Data.SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();

                // If the conversion yields no value, the year-9999 default is used. An end at or
                // after the current time is capped to systemDate. An end with a time part is kept
                // as given. A bare date, which is midnight, is widened to 23:59:59 of that day, so
                // the whole day is included.
                DateTime endDate2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0
                        && systemDate.HasValue)
                        endDate2 = systemDate.Value;
                    else if (endDate.Value.TimeOfDay.Ticks > 0)
                        endDate2 = endDate.Value;
                    else
                        endDate2 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }

                results.Add(new SqlParameter("@endDate", endDate2) { SqlDbType = System.Data.SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus "%" makes the LIKE clause match every branch whose
                // four-character prefix starts with the input.
                results.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }

            if (conditions.ContainsKey("cashier_no") && !string.IsNullOrEmpty(conditions["cashier_no"].ToObject<string>().Trim()))
            {
                // Also trimmed and suffixed with "%" for the prefix LIKE on the cashier or
                // operator.
                results.Add(new SqlParameter("@cashier_no", conditions["cashier_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 4 });
            }
            // @branch_area is always added, as DBNull when blank. GetSqlString only refers to it
            // when a value was given.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                results.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                results.Add(new SqlParameter("@branch_area", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }

            return results;
        }

        /// <summary>
        /// No default ordering is supplied; the query returns a single row.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Holds the query's summed columns under their SQL aliases. They are nullable because a SUM
    /// over no rows is NULL.
    /// </summary>
    public class MChartCashierBillDTO : BasePhoneReportDTO
    {
        public decimal? sale_amt
        {
            get;
            set;
        }
        public decimal? ret_amt
        {
            get;
            set;
        }
        /// <summary>
        /// Sent-goods value from sale flow. The query wraps it in ISNULL, so it comes back 0 rather
        /// than NULL.
        /// </summary>
        public decimal? send_amt
        {
            get; set;
        }
    }
}
