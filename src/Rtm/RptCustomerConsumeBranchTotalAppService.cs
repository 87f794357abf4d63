/*
 * Builds the SQL and parameters for a per-branch ticket report. Sales flow rows are grouped by the
 * first four characters of branch_no into net amount, distinct ticket count, member ticket count
 * and passenger count. Each group is set against one grand-total row and joined to branch info.
 * GetSqlString fills three WHERE placeholders from the conditions dictionary and the branch grant
 * string. GetParams supplies the @ values those clauses use, testing each key the same way.
 * GetSumSqlString and GetDefaultSort give the totals-row expressions and the default sort column.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	///<summary>
	///小票分柜统计表
	///</summary>
	public class RptCustomerConsumeBranchTotalAppService : BaseReportAppService<RptCustomerConsumeBranchTotalDTO>
	{

        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// Subquery b has no GROUP BY, so it yields a single row of overall net amount and
			// ticket count. Joining a to it on 1=1 attaches that row to every branch row. The
			// placeholders are {0} for a, {1} for the outer query and {2} for b. Net amount adds
			// sale_money for sell_way A, subtracts it for B and ignores other values. vip_pos_qty
			// counts rows with a non-blank card_id and FLOW_ID 1, adding 1 for sell_way A or C and
			// subtracting 1 for any other. Ratios return 0 on a zero divisor, but conversion
			// returns 1.00 when passenger_num is 0; 30 tickets over 120 passengers gives 0.25.
			string sqlTemplate =
				@" 
                     SELECT c.branch_no,
                            c.branch_name,
                            c.branch_clsno,
                          ( select top 1 branch_clsname from t_bd_branch_area where branch_clsno = c.branch_clsno) as branch_clsname,
							isnull(a.pos_amt,0.00) as pos_amt,
                            isnull(a.pos_qty,0.00) as pos_qty,
							isnull(a.vip_pos_qty,0.00) as vip_pos_qty,
                            isnull(b.sum_qty,0.00) as sum_qty,
                            isnull(b.sum_amt,0.00) as sum_amt,
                            (case isnull(b.sum_amt,0) when 0 then 0 else isnull(a.pos_amt,0.00) / b.sum_amt end)  as amt_rate,
                            (case isnull(b.sum_qty,0) when 0 then 0 else (isnull(a.pos_qty,0.00) * 1.00) / (b.sum_qty * 1.00) end)  as qty_rate,
                            (case isnull(a.pos_qty,0) when 0 then 0 else isnull(a.pos_amt,0.00) / a.pos_qty end)  as avg_price, 
		                    isnull(a.passenger_num,0.00) as passenger_num,
		                    conversion=(case isnull(a.passenger_num,0.00) when 0 then 1.00 else (isnull(a.pos_qty,0.00)*1.00)/(a.passenger_num*1.00) end)

                            FROM 
							(
                                select 
                                sum(case sell_way when 'A' then sale_money when 'B' then -sale_money else 0 end) as sum_amt,
                                COUNT(DISTINCT flow_no) as sum_qty
                                from t_rm_saleflow WITH(nolock)
                                left join t_bd_branch_info WITH(nolock) on (t_bd_branch_info.branch_no = left(t_rm_saleflow.branch_no,4))
                                 {2}
                            )  b
							left join
                            (
                                select 
                                left(branch_no,4) as branch_no,
                                sum(case sell_way when 'A' then sale_money WHEN 'B' THEN -sale_money else 0 end) as pos_amt,
                                COUNT(DISTINCT flow_no) as pos_qty,
SUM(CASE WHEN ISNULL(card_id,'')<>'' THEN  (CASE WHEN FLOW_ID = 1 THEN CASE sell_way WHEN 'A' THEN 1 WHEN 'C' THEN 1 ELSE -1 END ELSE 0 END) ELSE 0 end) AS vip_pos_qty,
								isnull((select SUM(passenger_num) from t_sys_passenger_flow where left(t_rm_saleflow.branch_no,4)=branch_no),0) as passenger_num                            
                                from t_rm_saleflow WITH(nolock)
                                 {0}
                                group by left(branch_no,4)
                            ) a  on 1=1
                            left join t_bd_branch_info c WITH(nolock) on (c.branch_no = a.branch_no)
                            {1}";

			// wherePart feeds the branch subquery a and wherePart2 feeds the total subquery b.
			// Only wherePart receives the branch, pos and grant filters, so the total in b covers
			// every branch within the date range, and amt_rate and qty_rate are shares of that
			// total.
			StringBuilder wherePart = new StringBuilder();
			StringBuilder wherePart2 = new StringBuilder();

			// Rows with sell_way B are left out of both the branch figures and the overall total.
			wherePart.Append(" AND t_rm_saleflow.sell_way != 'B' ");
			wherePart2.Append(" AND t_rm_saleflow.sell_way != 'B'");
			
			// A date clause is added only when the key exists and its text is non-blank after
			// trimming; GetParams uses the same test, so @beginDate and @endDate are sent exactly
			// when these clauses reference them.
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				wherePart.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
				wherePart2.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				wherePart.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
				wherePart2.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
			}
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// GetParams appends % to the trimmed value, making this a prefix match: an input
				// of 01 becomes 01% and matches 0101.
				wherePart.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
			}
			if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
			{
				// Characters 5 through 8 of flow_no are prefix-matched against the pos_no value.
				wherePart.Append(" AND substring(t_rm_saleflow.flow_no,5,4) LIKE @pos_no");
			}

			// The grant text from the base class is appended as SQL to the branch subquery only.
			string grantStr = GrantByBranch("t_rm_saleflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			wherePart.Append(grantStr);

			StringBuilder wherePart1 = new StringBuilder();
			// Because c is left-joined, this drops branch-prefix groups that have no matching
			// t_bd_branch_info row.
			wherePart1.Append(" AND c.branch_no is not null ");
			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
			{
				wherePart1.Append(" AND c.branch_clsno like @branch_clsno");
			}
			// The WHERE 1=1 prefix lets every fragment start with AND.
			string where = wherePart.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherePart.ToString()) : "";
			string where1 = wherePart1.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherePart1.ToString()) : "";
			string where2 = wherePart2.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherePart2.ToString()) : "";
			// Argument order must follow the placeholder numbers: where fills {0} (a), where1
			// fills {1} (outer query) and where2 fills {2} (b).
			string sqlString = string.Format(sqlTemplate, where, where1, where2);

			return sqlString;
		}

		protected override string GetSumSqlString()
		{
			// The totals row sums only amount, ticket count, passenger count and member ticket
			// count; the ratio and average columns get no total here.
			return "SUM(pos_amt) AS pos_amt,SUM(pos_qty) AS pos_qty,SUM(passenger_num) AS passenger_num,SUM(vip_pos_qty) AS vip_pos_qty ";
		}

		protected override string GetDefaultSort()
		{
			return "branch_no";
		}

		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
			List<SqlParameter> paramList = new List<SqlParameter>();
			// The beginDate parameter is added only under the same test as its SQL clause; a null
			// conversion leaves the fixed early fallback in place.
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
				DateTime defaultValue = new DateTime(1900, 1, 1, 0, 0, 0);
				if (d != null) defaultValue = d.Value;
				paramList.Add(new SqlParameter("@beginDate", defaultValue));
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				DateTime? d = conditions["endDate"].ToObject<DateTime?>();
				DateTime defaultValue = new DateTime(9999, 1, 1, 0, 0, 0);
				if (d != null)
				{
					// When time is given and the requested end is today or later, time is used
					// unless the requested end is already earlier than now. An end of today at
					// midnight is before now, so it stays as given; an end of tomorrow is replaced
					// by time. Without time, or for an end before today, the requested value is
					// used.
					if (DateTime.Compare(d.Value, DateTime.Now.Date) >= 0 && time != null)
					{
						defaultValue = time.Value;
						if (DateTime.Compare(d.Value, DateTime.Now) < 0)
						{
							defaultValue = d.Value;
						}
					}
					else
					{
						defaultValue = d.Value;
					}
				}
				paramList.Add(new SqlParameter("@endDate", defaultValue));
			}
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// The % suffix turns the branch, pos and class filters into prefix matches.
				paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
			{
				paramList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
			{
				paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
			}

			return paramList;
		}
	}
}
