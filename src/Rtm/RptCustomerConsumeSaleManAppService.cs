/*
 * Builds the SQL and parameters for a ticket report by salesperson, branch and day. Sales flow
 * rows are grouped by salesperson, day and four-character branch prefix, and each group is
 * compared with its branch's total for that day. GetSqlString puts the shared filter into both
 * subqueries and an optional clause into the outer query, and GetParams supplies the @ values the
 * filter clauses use. GetSumSqlString defines a totals row whose ratios are recomputed from summed
 * parts.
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
	///小票销售员统计表
	///</summary>
	public class RptCustomerConsumeSaleManAppService : BaseReportAppService<RptCustomerConsumeSaleManDTO>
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
			// The day is oper_date converted with style 120 and cut to 10 characters (yyyy-mm-dd
			// text); that text is the returned oper_date and is compared with currentdate in the
			// passenger lookup. Subquery a groups by branch prefix, day and sale_man, while b
			// groups by branch prefix and day only. The join on both keys makes b's pos_amt and
			// pos_qty the branch-day totals each salesperson row is divided by; 12 of 48 tickets
			// gives a qty_rate of 0.25. joint_rate and qty_rate use the same expression.
			// Conversion is 1.00 when passenger_num is 0.
			string sqlTemplate =
				@" 
                     SELECT 
                            s.sale_id,
                            s.sale_name,
                            a.oper_date,
                            a.pos_amt,
                            a.pos_qty,
							a.vip_pos_qty,
                            b.pos_qty as sum_qty,
                            b.pos_amt as sum_amt,
                            (case isnull(b.pos_qty,0) when 0 then 0 else (a.pos_qty * 1.00) / (b.pos_qty * 1.00) end)  as joint_rate,
                            (case isnull(b.pos_amt,0) when 0 then 0 else a.pos_amt / b.pos_amt end)  as amt_rate,
                            (case isnull(b.pos_qty,0) when 0 then 0 else (a.pos_qty * 1.00) / (b.pos_qty * 1.00) end)  as qty_rate,
                            (case isnull(a.pos_qty,0) when 0 then 0 else a.pos_amt / (a.pos_qty * 1.00) end)  as avg_price, 
		                    a.passenger_num,
		                    conversion=(case a.passenger_num when 0 then 1.00 else (a.pos_qty*1.00)/(a.passenger_num*1.00) end)
                            FROM 
                            (
                                select 
                                sale_man,
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                left(branch_no,4) as branch_no,
                                sum(case sell_way when 'A' then sale_money WHEN 'B' THEN -sale_money else 0 end) as pos_amt,
                                COUNT(DISTINCT flow_no) as pos_qty,
SUM(CASE WHEN ISNULL(card_id,'')<>'' THEN  (CASE WHEN FLOW_ID = 1 THEN CASE sell_way WHEN 'A' THEN 1 WHEN 'C' THEN 1 ELSE -1 END ELSE 0 END) ELSE 0 end) AS vip_pos_qty,

								isnull((select SUM(passenger_num) from t_sys_passenger_flow where CONVERT(varchar(10),t_rm_saleflow.oper_date,120)=currentdate and left(t_rm_saleflow.branch_no,4)=branch_no),0) as passenger_num                            
                                from t_rm_saleflow WITH(nolock)
                                 {0}
                                group by left(branch_no,4),CONVERT(varchar(10),oper_date,120),sale_man
                            ) a  
                            left join   
                            (
                                select                               
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                left(branch_no,4) as branch_no,
                                sum(case sell_way when 'A' then sale_money WHEN 'B' THEN -sale_money else 0 end) as pos_amt,
                                COUNT(DISTINCT flow_no) as pos_qty,
								isnull((select SUM(passenger_num) from t_sys_passenger_flow where CONVERT(varchar(10),t_rm_saleflow.oper_date,120)=currentdate and left(t_rm_saleflow.branch_no,4)=branch_no),0) as passenger_num                            
                                from t_rm_saleflow WITH(nolock)
                                 {0}
                                group by left(branch_no,4),CONVERT(varchar(10),oper_date,120)
                            ) b  on (b.oper_date = a.oper_date and b.branch_no = a.branch_no)            
                           -- left join t_da_branch_daysum d on (d.oper_date = a.oper_date and d.branch_no = a.branch_no)
                            left join t_rm_saleman s WITH(nolock) on a.sale_man=s.sale_id
                            {1}";

			// One filter string fills both {0} placeholders, so the branch, pos, sale_man and
			// grant filters narrow b's branch-day totals as well as a's salesperson rows. With a
			// sale_man filter, the shares are therefore relative to the matching salespeople only.
			StringBuilder wherePart = new StringBuilder();

			// Rows with sell_way B are excluded from every figure in both subqueries.
			wherePart.Append(" AND t_rm_saleflow.sell_way != 'B' ");
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				// Each date clause is added only when its key exists with non-blank trimmed text,
				// matching the test GetParams uses before adding the parameter.
				wherePart.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				wherePart.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
			}
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// GetParams sends the trimmed branch value with % appended, so this is a prefix
				// match on the full branch_no.
				wherePart.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
			}
			if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
			{
				// Characters 5 through 8 of flow_no are prefix-matched against pos_no.
				wherePart.Append(" AND substring(t_rm_saleflow.flow_no,5,4) LIKE @pos_no");
			}
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
			{
				// The salesperson filter is also a prefix match, since GetParams adds % to the
				// trimmed value.
				wherePart.Append(" AND t_rm_saleflow.sale_man LIKE @sale_man");
			}

			// The base class supplies the grant text, which is appended as SQL and therefore
			// reaches both subqueries.
			string grantStr = GrantByBranch("t_rm_saleflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			wherePart.Append(grantStr);

			// When branch_clsno is absent, where1 stays empty and no outer WHERE is emitted.
			StringBuilder wherePart1 = new StringBuilder();
			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
			{
				wherePart1.Append(" AND c.branch_clsno like @branch_clsno");
			}
			string where = wherePart.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherePart.ToString()) : "";
			string where1 = wherePart1.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherePart1.ToString()) : "";
			// where is substituted into both {0} placeholders, and where1 into {1}.
			string sqlString = string.Format(sqlTemplate, where, where1);

			return sqlString;
		}

		protected override string GetSumSqlString()
		{
			// In the totals row, each ratio is rebuilt from summed parts instead of summing
			// per-row ratios: a summed pos_amt of 500 over a summed sum_amt of 2000 gives 0.25.
			// Each ratio returns 0 when its summed divisor is 0. passenger_num and vip_pos_qty are
			// plain sums.
			return @"SUM(pos_amt) AS pos_amt,SUM(pos_qty) AS pos_qty,SUM(passenger_num) AS passenger_num,
                     (case SUM(sum_amt) when 0 then 0 else SUM(pos_amt) / SUM(sum_amt) end)  as amt_rate,
                     (case SUM(sum_qty) when 0 then 0 else (SUM(pos_qty) * 1.00) / (SUM(sum_qty )* 1.00) end)  as qty_rate,
                     (case SUM(pos_qty) when 0 then 0 else SUM(pos_amt) / SUM(pos_qty) end)  as avg_price,SUM(vip_pos_qty) AS vip_pos_qty  ";
		}

		protected override string GetDefaultSort()
		{
			return "sale_id";
		}

		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
			List<SqlParameter> paramList = new List<SqlParameter>();
			// A beginDate that converts to null keeps the fixed early fallback.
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
					// unless the requested end is already before now. An end of today at midnight
					// therefore stays as given, while an end of tomorrow becomes time. Otherwise
					// the requested end is used as is.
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
				// The % suffix makes the branch, pos and salesperson parameters prefix patterns
				// for the LIKE clauses.
				paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
			{
				paramList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
			{
				paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
			}

			return paramList;
		}
	}
}
