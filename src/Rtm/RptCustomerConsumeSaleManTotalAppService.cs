/*
 * Produces a salesperson ticket summary through a stored procedure. GetSPSqlString names the
 * procedure call, GetSPParams supplies its four parameters, and GetSqlString reads fixed columns
 * from a global temporary table. Unlike the query-built reports, the dates and the salesperson
 * filter get defaults when left blank. The branch grant text is passed to the procedure as a
 * parameter value instead of being appended to SQL here.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	///<summary>
	///销售员小票汇总分析表
	///</summary>
	public class RptCustomerConsumeSaleManTotalAppService : BaseReportAppService<RptCustomerConsumeSaleManTotalDTO>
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
		    // The ## prefix marks a global temporary table, which is visible across sessions while
		    // it exists; this select applies no filter of its own.
		    string sqlString = " select " +
                               @" sale_id,
				            sale_name,
				            pos_amt,
				            pos_qty,
				            vip_pos_qty,
				            sum_qty,
				            sum_amt,
				            joint_rate,
			       
				            amt_rate,
			       
				            qty_rate,
                            avg_price  
                        from ##RptCustomerConsumeSalemanTotal ";
			return sqlString;
		}

		protected override string GetSPSqlString()
		{
			// Each named argument is bound to the SqlParameter with the same name, so GetSPParams
			// must add all four on every call.
			string sqlString = " EXEC dbo.pr_customer_consume_saleman_total @beginDate = @beginDate, @endDate = @endDate, @sale_man = @sale_man, @grant_str = @grant_str";
			return sqlString;
		}

		protected override string GetSumSqlString()
		{
			return "SUM(pos_amt) AS pos_amt,SUM(pos_qty) AS pos_qty,SUM(vip_pos_qty) AS vip_pos_qty ";
		}

		protected override string GetDefaultSort()
		{
			return "sale_id";
		}

		protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
		{
			List<SqlParameter> paramList = new List<SqlParameter>();

			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
				DateTime defaultValue = new DateTime(1900, 1, 1, 0, 0, 0);
				if (d != null) defaultValue = d.Value;
				paramList.Add(new SqlParameter("@beginDate", defaultValue));
			}
			else
			{
				// A missing or blank begin or end date falls back to a fixed far-past or
				// far-future value, so the procedure always receives both dates.
				paramList.Add(new SqlParameter("@beginDate", new DateTime(1900, 1, 1, 0, 0, 0)));
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				DateTime? d = conditions["endDate"].ToObject<DateTime?>();
				DateTime defaultValue = new DateTime(9999, 1, 1, 0, 0, 0);
				if (d != null)
				{
					// When time is given, an end date of today or later becomes time unless it is
					// already before now; otherwise the requested end is used.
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
			else
			{
				paramList.Add(new SqlParameter("@endDate", new DateTime(9999, 1, 1, 0, 0, 0)));
			}

			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
			{
				paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
			}
			else
			{
				// When the salesperson filter is blank, a lone % is sent so the pattern matches
				// any salesperson.
				paramList.Add(new SqlParameter("@sale_man", "%"));
			}

			// The trade type is passed as empty because this method receives none, and the
			// resulting grant clause travels as a string parameter.
			string grantStr = GrantByBranch("t_rm_saleflow", "branch_no", conditions, currentOperId, currentBranchNo, string.Empty, isAreaLogin, currentAreaNo);
			paramList.Add(new SqlParameter("@grant_str", grantStr));


			return paramList;
		}

	}
}
