/*
 * Builds a per-branch, per-day sales summary query over t_rm_saleflow, plus its parameters, for
 * the report base class. GetSqlString produces a SELECT with a {0} slot and fills it with filters
 * taken from the request conditions and the operator's branch grants. GetParams supplies
 * @oper_date_start, @oper_date_end and, when a branch filter is present, @branch_no.
 * GetSumSqlString and GetDefaultSort return the totals expression and the sort column, both over
 * the same aliases.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The query's column aliases match the property names of the DTO type argument.
    /// </summary>
    public class RptDaySumAndGrossProfitAnalysisSumAppService : BaseReportAppService<RptDaySumAndGrossProfitAnalysisSumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,  string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // Groups by branch and by day, since style 121 cut to ten characters gives yyyy-mm-dd.
            // Rows with sale_money 0 count as gifts: 'C' adds to and 'B' subtracts from giv_qty
            // and giv_amt (valued at source_price), while ret_qty and ret_amt leave them out.
            // sum_qty adds every way except 'B', which subtracts. sum_amt adds 'A', subtracts 'B'
            // and ignores 'C'. Example: an 'A' row of 2 for 20 and a 'B' row of 1 for 10 give
            // sum_qty 1 and sum_amt 10.
            sb.Append(@" SELECT e.branch_no,f.branch_name,convert(varchar(10),e.oper_date,121) as oper_date, 
            round(sum(case when e.sell_way='A' then  e.sale_qnty else 0 end),4) as sale_qty,   
            round(sum(case when e.sell_way='A' then  e.sale_money else 0 end),4) as sale_amt,   
            round(sum( ( case when e.sell_way='B' then  e.sale_qnty else 0 end ) *  ( case sale_money when 0 then 0 else 1 end ) ),4) as ret_qty,   --去除赠送退货影响
            round(sum( ( case when e.sell_way='B' then  e.sale_money else 0 end ) * ( case sale_money when 0 then 0 else 1 end ) ),4) as ret_amt,   
            round(sum( ( case sale_money when 0 then 1 else 0 end ) * (case e.sell_way when 'C' then e.sale_qnty when 'B' then -e.sale_qnty else 0 end) ),4) as giv_qty,   
            round(sum( e.source_price * ( case sale_money when 0 then 1 else 0 end )  * (case e.sell_way when 'C' then e.sale_qnty when 'B' then -e.sale_qnty else 0 end) ) ,4) as giv_amt,  
            round(sum( (case sale_money when 0 then 0 else 1 end ) * (e.source_price - e.sale_price)*sale_qnty*(case when e.sell_way='B' then -1 when e.sell_way='C' then 0 else 1 end)  ),4) as dct_amt,
            round(sum(case when e.sell_way='B' then -e.sale_qnty  else e.sale_qnty end),4) as sum_qty,
            round(sum(case e.sell_way when 'A' then e.sale_money when 'B' then -e.sale_money  else 0 end),4) as sum_amt
            FROM t_rm_saleflow e 
            left join t_bd_branch_info f on f.branch_no = e.branch_no 
            WHERE e.oper_date between @oper_date_start and @oper_date_end {0} GROUP BY  e.branch_no,f.branch_name,convert(varchar(10),e.oper_date,121)
            ");

            StringBuilder sbWhere = new StringBuilder();
            // The same test in GetParams adds @branch_no, so the two checks must stay in step, or
            // the query names a parameter that was never declared.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND e.branch_no like @branch_no");
            }

            // In two of the cases below this text is placed straight into the SQL, once after '='
            // and once inside IN(...), so it must be a fragment that fits both places.
            string grantBranchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,true);
            // Operator 1001 gets no branch restriction at all. Every other operator falls into one
            // of the branches below, where an empty grant text becomes AND 1=2 and returns no
            // rows.
            if ("1001" != currentOperId)//非管理员查询
            {
                if ("0000" != currentBranchNo)
                {
                    if (!String.IsNullOrEmpty(grantBranchSql))
                    {
                        // A header branch sees rows whose first four characters of branch_no match
                        // a branch under that header, or the granted branch itself when its
                        // trade_type is '1'. A non-header branch sees only its own four-character
                        // prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" AND left(e.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "+ grantBranchSql + " or (trade_type = '1' and branch_no ="+ grantBranchSql + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(e.branch_no,4)=" + grantBranchSql);
                        }
                    }
                    else
                        sbWhere.Append(" AND 1=2");
                }
                else if ("0000" == currentBranchNo && isAreaLogin)
                {
                    if (!String.IsNullOrEmpty(grantBranchSql))
                    {
                        sbWhere.Append(" AND left(e.branch_no,4) IN(" + grantBranchSql + ")");
                        sbWhere.Append(" AND left(e.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        sbWhere.Append(" AND 1=2");
                }

                else if ("0000" == currentBranchNo)
                {
                    if (!String.IsNullOrEmpty(grantBranchSql))
                    {
                        sbWhere.Append(" AND left(e.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        sbWhere.Append(" AND 1=2");

                }
            }

            // Format fills the {0} slot, so any literal brace added to the query text must be
            // doubled, or Format throws.
            string sql = string.Format(sb.ToString(), sbWhere.ToString());

            return sql;
        }

        /// <summary>
        /// Each SUM reuses an alias from GetSqlString, so renaming a column there means renaming it
        /// here too.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSqlStr = "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(ret_qty) AS ret_qty,\r\n" +
                               "SUM(ret_amt) AS ret_amt,SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
            return sumSqlStr;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// A missing, blank or unparsable-to-null date leaves the wide fixed bounds below in place,
        /// so that side of the range is effectively open.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameter = new List<SqlParameter>();
            //条件
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDateCon = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDateCon.HasValue)
                    beginDate = beginDateCon.Value;
            }
            // The start value is used as given, so a date-only start begins at midnight of that
            // day.
            parameter.Add(new SqlParameter("@oper_date_start", beginDate));//开始日期

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDateCon = conditions["endDate"].ToObject<DateTime?>();
                if (endDateCon.HasValue)
                {
                    DateTime endDateTemp = endDateCon.Value;
                    // An end date of today or later is cut to the moment passed in time, when
                    // there is one. Otherwise the end moves to 23:59:59 of that day, so a
                    // date-only end D covers all of D; a future end with no time value also gets
                    // this.
                    if (DateTime.Compare(endDateTemp, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        //结束日期
                        endDate = endDateCon.Value;
                        endDate = endDate.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                }
            }
            parameter.Add(new SqlParameter("@oper_date_end", endDate));//结束日期

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % makes a prefix match for the LIKE, so 01 matches 01,
                // 0101 and any other number starting with 01.
                parameter.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return parameter;
        }
    }
}
