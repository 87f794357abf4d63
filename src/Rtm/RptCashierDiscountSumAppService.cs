/*
 * Builds the SQL and parameters for a cashier discount summary from t_rm_saleflow. The inner query
 * totals quantity, source_price and sale_price amounts, discount and gift amounts per branch
 * prefix, operator and day, and the outer filter keeps only groups with a non-zero discount or
 * gift amount. GetSqlString adds optional date, branch and operator filters plus the branch
 * permission clause, and GetParams adds parameters under the same tests, so the two must change
 * together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptCashierDiscountSumAppService : BaseReportAppService<RptCashierDiscountDTO>
    {
        /// <summary>
        /// Groups by day through CONVERT style 121 without selecting it, so a branch and operator
        /// appear once per day. Worked: an 'A' line of qty 2, source_price 10, sale_price 8 gives
        /// sum_qty 2, source_amt 20, real_amt 16, pre_amt 4, and the same line as 'B' negates all
        /// four. A 'C' line of qty 1, source 10, sale 0 gives pre_amt 10 and give_amt 10, so gifts
        /// are counted in pre_amt as well.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @" 
                            SELECT  aa.branch_no ,
                                    aa.branch_name ,
                                    aa.oper_id ,
                                    aa.oper_name ,
                                    aa.sum_qty,
                                    aa.source_amt ,
                                    aa.real_amt ,
                                    aa.pre_amt ,
                                    aa.give_amt
                            FROM    
                            (  
                                SELECT * FROM 
			                    (
                                    SELECT  branch_no = LEFT(branch_no, 4) ,
                                            branch_name = dbo.fn_get_branch_name(LEFT(branch_no, 4)) ,
                                            oper_id ,
                                            oper_name = dbo.fn_get_oper_name(oper_id) ,
                                            SUM(CASE sell_way WHEN 'B' THEN ( -1 ) * sale_qnty ELSE sale_qnty END) AS sum_qty , 
                                            source_amt = SUM(source_price * ( CASE sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END )) ,
                                            real_amt = SUM(sale_price * ( CASE sell_way WHEN 'B' THEN ( -1 ) * sale_qnty ELSE sale_qnty END )) ,
                                            pre_amt = SUM(CASE sell_way
                                                            WHEN 'A' THEN sale_qnty * ( source_price - sale_price )
                                                            WHEN 'B' THEN ( -1 ) * sale_qnty * ( source_price - sale_price )
                                                            WHEN 'C' THEN sale_qnty * ( source_price - sale_price )
                                                            ELSE 0
                                                          END) ,
                                            give_amt = SUM(CASE sell_way WHEN 'C' THEN sale_qnty * ( source_price - sale_price ) ELSE 0 END)
                                    FROM  t_rm_saleflow
                                      {0}
                                    GROUP BY  LEFT(branch_no, 4) , oper_id ,CONVERT(VARCHAR(10), oper_date, 121) 
                                ) AS FLOW
                                WHERE ( FLOW.pre_amt <> 0 OR FLOW.give_amt <> 0 )
                            ) aa ";


            // Clauses are qualified with t_rm_saleflow, the same name passed to GrantByBranch.
            // None is unconditional, so where may still be empty before the permission clause is
            // appended.
            StringBuilder where = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND left(t_rm_saleflow.branch_no,4) LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_saleflow.oper_id LIKE @oper_id");
            }

            string grantWhere = GrantByBranch("t_rm_saleflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            where.Append(grantWhere);
            // With no filter and an empty permission clause, {0} becomes an empty string and the
            // inner select runs over every saleflow row.
            string condition = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            string result = string.Format(sql, condition);

            return result;
        }


        protected override string GetSumSqlString()
        {
            return @"SUM(sum_qty) AS sum_qty,SUM(source_amt) AS source_amt,SUM(real_amt) AS real_amt,SUM(pre_amt) AS pre_amt,SUM(give_amt) AS give_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }



        /// <summary>
        /// beginDate falls back to an early default when it converts to null, as in the other
        /// report.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            DateTime? temp;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                temp = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                    beginDate = temp.Value;
                result.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                temp = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                {
                    // Compared with midnight today: any end date from today onward, with time
                    // supplied, becomes time.
                    if (DateTime.Compare(temp.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Adds 23:59:59 to the value as given, so a midnight date reaches the end
                        // of that day, while a value already at 10:00 would reach 09:59:59 the
                        // next day; a null time sends future dates here as well.
                        endDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Both LIKE parameters end with % for prefix matching against the four-character
                // branch prefix and the operator id.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            return result;
        }
    }
}
