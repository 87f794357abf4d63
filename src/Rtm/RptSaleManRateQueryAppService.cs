/*
 * Builds the SQL for a report of sales, cost and gross profit per branch, salesman and item, for a
 * base report service that runs it. GetSqlString fills the {0} slot of a grouped query with filter
 * clauses and the branch grant text. GetParams supplies the matching @ parameters, and both test
 * each condition key the same way (present and not blank after Trim), so a clause and its
 * parameter always appear together. GetSumSqlString lists the totals over the query's output
 * columns, and GetDefaultSort gives the default sort column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManRateQueryAppService : BaseReportAppService<RptSaleManRateQueryDTO>
    {
        /// <summary>
        /// Unit cost comes from the t_da_jxc_daysum row for the same item and day whose branch_no
        /// equals the first four characters of a.branch_no. Without that row it falls back to
        /// a.cost_price, then to 0. Cost is multiplied by quantity including units given away: qty
        /// 10, returns 2, sent 1 at cost 5 gives avg_cost_amt 45. avg_profit_amt subtracts that
        /// cost from money with pos_send_amt added, and avg_notsend_profit_amt subtracts the same
        /// cost from money without it.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Daily salesman rows are summed per branch, salesman and item. sale_qty and
            // sale_money are net of returns, and avg_price divides them, giving 0 when net
            // quantity is 0. For example, pos_qty 10, pos_ret_qty 2, pos_amt 100 and pos_ret_amt
            // 20 give sale_qty 8, sale_money 80 and avg_price 10. The braces around 0 must stay
            // the only ones in the text, since string.Format fails on any other unescaped brace.
            string sql = @" 
                    select   a.branch_no,  branch_name, 
                a.sale_id,
                sale_name,
                 a.item_no, 
                 item_name, 
                 sale_qty=SUM(a.pos_qty - a.pos_ret_qty), 
                send_qty=SUM(a.pos_send_qty), 
                 sale_money=SUM(a.pos_amt - a.pos_ret_amt), 
                 avg_price=(  CASE SUM(a.pos_qty - a.pos_ret_qty) WHEN 0 THEN 0 else  SUM(a.pos_amt - a.pos_ret_amt)/SUM(a.pos_qty - a.pos_ret_qty)	END),

                 --avg_cost_amt=SUM(cost_price*(a.pos_qty - a.pos_ret_qty)), 
                 --avg_profit_amt = SUM((a.pos_amt - a.pos_ret_amt)-cost_price*(a.pos_qty - a.pos_ret_qty))      
					
				 --销售成本 销售毛利
				 avg_cost_amt=sum((case when m.cost_price is null then  isnull(a.cost_price,0) else  m.cost_price end) * (a.pos_qty - a.pos_ret_qty + a.pos_send_qty))

                 --含赠送 销售毛利
				 ,avg_profit_amt = sum(a.pos_amt - a.pos_ret_amt + a.pos_send_amt) - 
							   sum((case when m.cost_price is null then  isnull(a.cost_price,0) else  m.cost_price end) * (a.pos_qty - a.pos_ret_qty + a.pos_send_qty))

                 --不含赠送 销售毛利
                 ,avg_notsend_profit_amt = sum(a.pos_amt - a.pos_ret_amt) - 
							   sum((case when m.cost_price is null then  isnull(a.cost_price,0) else  m.cost_price end) * (a.pos_qty - a.pos_ret_qty + a.pos_send_qty))

        from t_da_saleman_daysum a
        LEFT JOIN dbo.t_bd_item_info b ON a.item_no=b.item_no
        LEFT JOIN dbo.t_bd_branch_info c ON a.branch_no=c.branch_no
        LEFT JOIN dbo.t_rm_saleman d ON a.sale_id=d.sale_id
		left join t_da_jxc_daysum m with(nolock) on a.item_no = m.item_no  and left(a.branch_no,4) = m.branch_no  and a.oper_date = m.oper_date    

        where  1=1 {0}
        GROUP BY a.branch_no,  branch_name, 
                a.sale_id,
                sale_name,
                 a.item_no, 
                 item_name
                ";

            // The clauses collected here replace {0}. Each begins with AND so it chains after 1=1,
            // and the slot stays empty when no condition is set.
            StringBuilder sbcon = new StringBuilder();

            //注意防SQL注入
            //注意防SQL注入
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbcon.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbcon.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams ends this value with %, so LIKE gives a prefix match: 01 matches every
                // branch_no beginning with 01.
                sbcon.Append(" AND a.branch_no like @branch_no ");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbcon.Append(" AND a.sale_id like @sale_man ");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbcon.Append(" AND a.item_no like @item_no ");
            }

            //分店
            string grantBranches = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The text from GrantByBranch, built for table alias a and column branch_no, is
            // appended as returned after the user filters.
            sbcon.Append(grantBranches);

            string sqlRetRecontent = string.Format(sql, sbcon.ToString());

            return sqlRetRecontent;
        }

        /// <summary>
        /// branch_no is one of the columns the query outputs.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the begin bound falls back to the early default
                // set here, so nothing is cut off at the start.
                DateTime? tempdate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime defaultDate = new DateTime(1900, 01, 01, 0, 0, 0);
                if (tempdate != null)
                    defaultDate = tempdate.Value;
                parms.Add(new SqlParameter("@beginDate", defaultDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempdate = conditions["endDate"].ToObject<DateTime?>();
                DateTime defaultDate = new DateTime(9999, 01, 01, 0, 0, 0);
                if (tempdate != null)
                {
                    // An end day of today or later, with a time supplied by the caller, uses that
                    // time as the bound. An earlier day is widened to 23:59:59 of that day, so the
                    // whole day counts. A null conversion keeps the far-future default.
                    if (DateTime.Compare(tempdate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        defaultDate = time.Value;
                    }
                    else
                    {
                        defaultDate = tempdate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", defaultDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Only item_no is given an explicit type, VarChar of length 40; the other
                // parameters take their type from the value.
                var parm = new System.Data.SqlClient.SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                parm.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                parms.Add(parm);
            }

            return parms;
        }

        protected override string GetSumSqlString()
        {
            // Totals cover the additive columns only. avg_price is left out, since adding per-row
            // prices would not give a price.
            return @"SUM(sale_qty) AS sale_qty,SUM(send_qty) AS send_qty,
            SUM(sale_money) AS sale_money,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(avg_notsend_profit_amt) AS avg_notsend_profit_amt ";
        }
    }
    
}
