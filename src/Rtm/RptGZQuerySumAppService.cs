/*
 * Builds a summary report over t_rm_gzcustomer joined to t_bd_branch_info. It returns one row per
 * branch and sale day with summed sales, summed payments and the outstanding remainder. It reads
 * the same condition keys as the detail report: GetSqlString writes filters and the
 * branch-permission fragment into the text, and GetParams supplies values under identical presence
 * checks, so the two must change together. No pay_flag filter is applied, so paid and unpaid rows
 * are counted together.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 挂账客户回款综合查询
    /// </summary>
    public class RptGZQuerySumAppService : BaseReportAppService<RptGZQuerySumDTO>
    {
        /// <summary>
        /// Filters go into the WHERE clause before GROUP BY. They therefore pick individual rows
        /// before summing and never filter the grouped totals.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                                  string currentBranchNo, string currentBranchTradeType,
                                  bool isAreaLogin, string currentAreaNo)
        {
            // CONVERT style 121 cuts oper_date to 'yyyy-mm-dd', and the same expression appears in
            // GROUP BY, so all rows of one branch on one calendar day collapse into one row.
            // yy_amt treats a NULL pay_amt as zero per row: sales of 100 and 50 with payments NULL
            // and 30 give sale_amt 150, pay_amt 30 and yy_amt 120. The LEFT JOIN keeps rows whose
            // branch has no t_bd_branch_info entry, with a NULL branch_name.
            const string sql = @" 
SELECT  t_rm_gzcustomer.branch_no ,
        t_bd_branch_info.branch_name ,
        oper_date = CONVERT(CHAR(10), t_rm_gzcustomer.oper_date, 121),
        sale_amt = SUM(t_rm_gzcustomer.sale_amt)  ,
        pay_amt = isnull(SUM(t_rm_gzcustomer.pay_amt),0),
        yy_amt = SUM(t_rm_gzcustomer.sale_amt - ISNULL(t_rm_gzcustomer.pay_amt, 0))
FROM    t_rm_gzcustomer
        LEFT JOIN t_bd_branch_info  ON t_rm_gzcustomer.branch_no=t_bd_branch_info.branch_no
{0}
GROUP BY t_rm_gzcustomer.branch_no ,t_bd_branch_info.branch_name,convert(char(10),t_rm_gzcustomer.oper_date,121)";
            // Nothing is added up front here, so a WHERE clause appears only if some filter or the
            // permission fragment adds text.
            var where = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // With cb_hkdate set, the range tests pay_date, which excludes rows with NULL
                // pay_date because a comparison with NULL is not true. Grouping stays by the day
                // of oper_date either way.
                if (conditions.ContainsKey("cb_hkdate") && conditions["cb_hkdate"].ToObject<bool>())
                {
                    where.Append(" AND t_rm_gzcustomer.pay_date >= @beginDate ");
                }
                else
                {
                    where.Append(" AND t_rm_gzcustomer.oper_date >= @beginDate ");
                }
            }
            //结束日期 
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                if (conditions.ContainsKey("cb_hkdate") && conditions["cb_hkdate"].ToObject<bool>())
                {
                    where.Append(" AND t_rm_gzcustomer.pay_date <= @endDate ");
                }
                else
                {
                    where.Append(" AND t_rm_gzcustomer.oper_date <= @endDate ");
                }

            }
            //单据编号
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_gzcustomer.flow_no LIKE @flow_no");
            }
            //回款单编号
            if (conditions.ContainsKey("pay_no") && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_gzcustomer.pay_no LIKE @pay_no");
            }
            //门店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND LEFT(t_rm_gzcustomer.branch_no,4)=@branch_no");
            }
            //经手人
            if (conditions.ContainsKey("cust_man") && !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_gzcustomer.cust_man LIKE @cust_man");
            }
            //客户名称
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_gzcustomer.cust_name LIKE @cust_name");
            }
            //客户代码
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_gzcustomer.temp_cust_no LIKE @cust_no");
            }
            //用户权限过滤
            //公共方法
            var filterByUserGrant = GrantByBranch("t_rm_gzcustomer", "branch_no", conditions,
                currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            where.Append(filterByUserGrant);
            // When the builder holds text, "1=1" absorbs the leading AND of the first fragment.
            // When it is empty, the query runs over all joined rows.
            var whereString = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            var result = string.Format(sql, whereString);

            return result;
        }
        protected override string GetSumSqlString()
        {
            // Sums the three amount aliases of the grouped query, including the outstanding
            // yy_amt.
            return @"SUM(sale_amt) AS sale_amt,SUM(pay_amt) AS pay_amt,SUM(yy_amt) AS yy_amt";
        }
        protected override string GetDefaultSort()
        {
            // Grouped rows are ordered by branch_no by default.
            return @"branch_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            DateTime? dtQ;

            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dtQ = conditions["beginDate"].ToObject<DateTime?>();
                // This early date is the fallback when the start token converts to null, and
                // @beginDate is still sent.
                var bDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtQ != null)
                {
                    bDateTime = (DateTime)dtQ;
                }
                result.Add(new SqlParameter("@beginDate", bDateTime));
            }
            //结束日期 
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dtQ = conditions["endDate"].ToObject<DateTime?>();
                var eDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtQ != null)
                {
                    DateTime dt = (DateTime)dtQ;
                    // An end date on or after today is replaced by time when time is supplied,
                    // capping the range at that moment. Otherwise the bound becomes the given
                    // value plus 23:59:59, covering the whole of that day.
                    if (DateTime.Compare(dt, DateTime.Now.Date) >= 0 && time != null)
                    {
                        eDateTime = (DateTime)time;
                    }
                    else
                    {
                        eDateTime = ((DateTime)dtQ).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                result.Add(new SqlParameter("@endDate", eDateTime));
            }
            //订单编号
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }

            //门店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Sent without a wildcard because the SQL matches it exactly against
                // LEFT(branch_no,4).
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }

            //客户代码
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@cust_no", conditions["cust_no"].ToObject<string>().Trim() + "%"));
            }
            //客户名称
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            //经手人
            if (conditions.ContainsKey("cust_man") && !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@cust_man", conditions["cust_man"].ToObject<string>().Trim() + "%"));
            }
            //回款单号
            if (conditions.ContainsKey("pay_no") && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@pay_no", conditions["pay_no"].ToObject<string>().Trim() + "%"));
            }

            return result;
        }
    }
    /// <summary>
    /// 公共表
    /// </summary>
    public class RptGZQuerySumDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 销售时间
        /// </summary>
        public string oper_date { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 回款金额
        /// </summary>
        public decimal? pay_amt { get; set; }
        /// <summary>
        /// 应回款金额
        /// </summary>
        public decimal? yy_amt { get; set; }
    }
}
