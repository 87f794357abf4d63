/*
 * Produces the SQL for a yearly per-operator sales-target report. Each yearly target row and its
 * operator name are paired with net sales and net profit summed from t_im_flow for that operator
 * and year, plus the ratio of each to its target. GetSqlString combines the request conditions and
 * the caller's branch grants into a flow filter and a target filter. GetParams binds @oper_date
 * and @oper_id under the same conditions that make the SQL reference them. GetSumSqlString and
 * GetDefaultSort give the total columns and the default order.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Web;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
	public class RptTargetOperYearAppService : BaseReportAppService<RptTargetOperYearDTO>
	{
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			StringBuilder sb1 = new StringBuilder();


			// For each target row, '+' flow rows count negated and '-' rows count as they are;
			// other db_no values give NULL and SUM ignores them. A year with no flow rows yields 0
			// through ISNULL. yearper and profit_amtper are 1 for a null or zero target, otherwise
			// actual divided by target.
			sb1.Append(@"SELECT  a.year_month ,
                                a.code_id ,
                                b.oper_name AS codeName ,
                                a.sale_amt AS targetamt ,
                                 ISNULL(( SELECT    SUM(CASE db_no
                                                  WHEN '+' THEN -sheet_amt   --出库(销售)
                                                  WHEN '-' THEN sheet_amt    --入库（退货）
                                                END)

                                  FROM      dbo.t_im_flow
                                 {0}
                                ),0) AS yearamt,
                                case when ISNULL(sale_amt,0) = 0 then 1 else
                                ISNULL(( SELECT    SUM(CASE db_no
                                                  WHEN '+' THEN -sheet_amt   --出库(销售)
                                                  WHEN '-' THEN sheet_amt    --入库（退货）
                                                END)

                                    FROM      dbo.t_im_flow
                                   {2}
                                    ),0)/ISNULL(sale_amt,1) end AS yearper
                                ,a.profit_amt AS targetprofit_amt ,
                                 ISNULL(( SELECT    SUM(CASE db_no
                                                  WHEN '+' THEN -profit_amt   --出库(销售)
                                                  WHEN '-' THEN profit_amt    --入库（退货）
                                                END)

                                  FROM      dbo.t_im_flow
                                 {0}
                                ),0) AS profit_amt,
                                case when ISNULL(profit_amt,0) = 0 then  1 else
                                ISNULL(( SELECT    SUM(CASE db_no
                                                  WHEN '+' THEN -profit_amt   --出库(销售)
                                                  WHEN '-' THEN profit_amt    --入库（退货）
                                                END)

                                    FROM      dbo.t_im_flow
                                   {2}
                                    ),0)/ISNULL(profit_amt,1) end AS profit_amtper
                                FROM    t_da_sale_target as a,
                                        t_sys_operator as b 
                                {1} 
                         ");
			// grprstock is inlined into the correlated subqueries, where a.code_id and
			// a.year_month refer to the outer row; grprstock1 filters the outer rows themselves.
			StringBuilder grprstock = new StringBuilder();
			StringBuilder grprstock1 = new StringBuilder();

			grprstock.Append(" AND a.code_id = order_man");
			grprstock.Append(" AND trans_no in('SO','RI')");
			// VARCHAR(4) applied to style 120 keeps only the year, so flow rows match a target
			// whose year_month holds just the year.
			grprstock.Append(" AND a.year_month = CONVERT(VARCHAR(4),oper_date,120)");
			// Fixed time_type and plan_type values choose which target rows appear, and
			// b.oper_id=a.code_id is the join for the comma-listed tables.
			grprstock1.Append(" And a.time_type='1' ");
			grprstock1.Append(" AND b.oper_id=a.code_id");
			grprstock1.Append(" AND a.plan_type='4'");
			// A supplied oper_date must be the four-character year to match both the truncated
			// flow date and a.year_month.
			if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
			{
				grprstock.Append(" AND  CONVERT(VARCHAR(4),oper_date,120)=@oper_date");
				grprstock1.Append(" AND a.year_month=@oper_date");
			}
			if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
			{
				grprstock.Append(" AND order_man =@oper_id");
				grprstock1.Append(" AND a.code_id=@oper_id");
			}




			string Jurisdiction = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

			// A caller other than operator 1001, on a branch other than 0000 or logged in by area,
			// gets the IN restriction. An empty grant list becomes 1=2 and the report returns
			// nothing.
			if (currentOperId != "1001")
			{
				if (currentBranchNo != "0000" || ((currentBranchNo == "0000") && isAreaLogin))
				{
					if (!string.IsNullOrEmpty(Jurisdiction))
						grprstock1.Append(" AND left(b.branch_no,4) IN(" + Jurisdiction + ")");
					else
						grprstock1.Append(" AND 1=2");
				}
			}
			string grprstockStr = string.IsNullOrEmpty(grprstock.ToString()) ? "" : string.Format(" where 1=1 {0}", grprstock.ToString());
			string grprstockStr1 = string.IsNullOrEmpty(grprstock1.ToString()) ? "" : string.Format(" where 1=1 {0}", grprstock1.ToString());
			// The same flow filter goes into {0} and {2}, so the totals and ratios are computed
			// over identical flow rows.
			string SqlStr = string.Format(sb1.ToString(), grprstockStr, grprstockStr1, grprstockStr);


			return SqlStr;
		}

		/// <summary>
		/// The ratio columns are left out of the total row, since summing them would not give an
		/// overall ratio.
		/// </summary>
		protected override string GetSumSqlString()
		{
			return "sum(targetamt) as targetamt,sum(yearamt) as yearamt,sum(targetprofit_amt) targetprofit_amt,sum(profit_amt) profit_amt";
		}

		protected override string GetDefaultSort()
		{
			return "code_id desc";
		}

		/// <summary>
		/// Adds each parameter only when GetSqlString also emitted it, using the same trimmed
		/// value; otherwise a referenced parameter would go unbound.
		/// </summary>
		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
			List<SqlParameter> param123 = new List<SqlParameter>();

			if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
			{
				param123.Add(new SqlParameter("@oper_date", conditions["oper_date"].ToObject<string>().Trim()));
			}
			if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
			{
				param123.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));
			}
			return param123;
		}
	}
}
