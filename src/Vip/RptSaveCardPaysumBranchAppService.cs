/*
 * Builds a per-branch summary of stored-value card activity from the save list table. Each
 * save-list row becomes three signed amounts chosen by its operation type, description and
 * db_flag. The rows are then grouped by branch, and pay_amount is real_amt minus cons_amt, while
 * residual_amt1 is a constant zero. GetSqlString appends filters to the inner WHERE, and GetParams
 * adds matching parameters under the same tests, turning dates into range bounds and text into
 * prefix patterns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
	/// <summary>
	///  储值卡付款情况汇总表（按门店）
	/// </summary>
	public class RptSaveCardPaysumBranchAppService : BaseReportVipDecryAppService<RptSaveCardPaysumBranchDTO>
	{
		#region 生成SQL语句
		/// <summary>
		/// 生成SQL语句
		/// </summary>
		/// <param name="conditions">查询条件</param>
		/// <param name="currentOperId">当前操作员</param>
		/// <param name="currentBranchNo">当前门店</param>
		/// <param name="currentBranchTradeType">当前门店类型</param>
		/// <param name="isAreaLogin">当前是否地区登录</param>
		/// <param name="currentAreaNo">当前地区编码</param>
		/// <returns></returns>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
			string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// Example for one branch: a row with oper_type 4, db_flag 1, consum_amt 100 and
			// real_amt 90 adds 100 to consum_amt and 90 to real_amt. A row with oper_type 7,
			// db_flag -1 and consum_amt 30 subtracts 30 from consum_amt. If cons_amt then totals
			// 40, pay_amount is 90 - 40 = 50. Rows with a null or empty branch_no are dropped.
			string sqlBase = @"
		select branch_no,branch_name,consum_amt ,cons_amt,real_amt, pay_amount,
		cast(0 as decimal(14,4))  as residual_amt1
		from 
        (
	    SELECT branch_no,branch_name,SUM(consum_amt)consum_amt ,SUM(cons_amt)cons_amt,SUM(real_amt)real_amt,(SUM(real_amt)-SUM(cons_amt)) as pay_amount FROM 
		(
		SELECT a.branch_no  ,c.branch_name,	sale_man,
		(CASE WHEN ((a.oper_type = '4' and db_flag=1) or (a.oper_type = '7'  and db_flag=-1)) THEN isnull((a.consum_amt*db_flag),0) ELSE 0 END) consum_amt,
		(CASE WHEN ((a.oper_des = '储值卡消费' and db_flag=1) or (a.oper_des = '储值卡金额返还'  and db_flag=-1))
		 THEN isnull((a.consum_amt*db_flag),0) ELSE 0 END) cons_amt,		
		(CASE WHEN a.oper_type = '4' 
		 THEN isnull(real_amt,0) ELSE 0 END) real_amt			 
		 FROM t_rm_vip_savelist a with(nolock)
		LEFT JOIN   t_rm_vip_info  b with(nolock) ON a.card_id=b.card_id	
		left JOIN t_bd_branch_info c with(nolock)  ON a.branch_no = c.branch_no	
		left JOIN t_rm_payflow d with(nolock)  ON a.flow_no = d.flow_no	AND d.flow_id=1
		WHERE 1=1
		and isnull(a.branch_no,'')<>''
		{0}
		) x 
		GROUP BY branch_no,branch_name
		) y
";
			StringBuilder sb = new StringBuilder();

			// 操作日期
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				// Save-list operation date range; GetParams sets the end either to the supplied
				// time or to 23:59 of the chosen day.
				sb.Append(" AND a.ope_date >= @beginDate  ");
			}

			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				sb.Append("  AND a.ope_date <= @endDate  ");
			}
			//卡状态
			if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
			{
				// b comes from a LEFT JOIN, so any filter on it also drops save-list rows with no
				// matching member, because LIKE against NULL is never true.
				sb.Append(" AND b.card_status like @card_status  ");
			}

			//卡类别
			if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
			{
				sb.Append(" AND b.card_type like @card_type  ");
			}
			// 发生门店
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				sb.Append(" AND a.branch_no like @branch_no ");
			}

			// 营业员
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
			{
				// The same holds for d: only rows whose flow has a payment record with flow_id 1
				// and a matching sale_man remain.
				sb.Append(" AND d.sale_man like @sale_man ");
			}

			// 登录日期
			if (conditions.ContainsKey("cardbeginDate") && !string.IsNullOrEmpty(conditions["cardbeginDate"].ToObject<string>().Trim()))
			{
				// Member record date range on b.oper_date, kept separate from the save-list range
				// above.
				sb.Append(" AND b.oper_date >= @cardbeginDate ");
			}

			if (conditions.ContainsKey("cardendDate") && !string.IsNullOrEmpty(conditions["cardendDate"].ToObject<string>().Trim()))
			{
				sb.Append("  AND b.oper_date <=  @cardendDate ");
			}

			// 取得选定门店的业务上级门店列表（登录门店为0000时入参为空）
			string branchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

			// 如果不是admin用户，那么只显示有权限的门店的数据
			if (currentOperId != "1001")
			{
				// Outside branch 0000, branchList is compared with = and so must hold one value;
				// an empty list gives 1=2 and no rows. Operator 1001 and non-area logins at 0000
				// get no branch limit.
				if (currentBranchNo != "0000")
				{
					if (!string.IsNullOrEmpty(branchList))
					{
						sb.AppendFormat(" AND a.branch_no={0}", branchList);
					}
					else
					{
						sb.Append(" AND 1=2");
					}
				}
				else if (currentBranchNo == "0000" && isAreaLogin)
				{
					if (!string.IsNullOrEmpty(branchList))
					{
						// Area login at 0000 uses the list form inside IN.
						sb.AppendFormat(" AND a.branch_no IN({0})", branchList);
					}
					else
					{
						sb.Append(" AND 1=2");
					}
				}
			}

			// All filters go into the single {0} placeholder inside the innermost query, so they
			// act before grouping.
			string strSql = string.Format(sqlBase, sb);
			return strSql;
		}
		#endregion
		#region 取得统计的SQL字符串
		/// <summary>
		/// 取得统计的SQL字符串
		/// </summary>
		/// <returns></returns>
		protected override string GetSumSqlString()
		{
			// residual_amt1 is always zero in the query, so its total is zero too.
			return "SUM(consum_amt) AS consum_amt,SUM(cons_amt) AS cons_amt,SUM(pay_amount) AS pay_amount,SUM(real_amt) AS real_amt ," +
				   "SUM(residual_amt1) AS residual_amt1 "; 
		}
		#region 取得默认排序
		/// <summary>
		/// 取得默认排序
		/// </summary>
		/// <returns></returns>
		protected override string GetDefaultSort()
		{
			return "branch_no ";
		}
		#endregion
		#endregion

		#region 取得查询条件
		/// <summary>
		/// 取得查询条件
		/// </summary>
		/// <returns></returns>
		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
			List<SqlParameter> parameters = new List<SqlParameter>();

			// 生成日期
			DateTime dtFrom = new DateTime(1900, 1, 1, 0, 0, 0);
			// Fallback bounds, used when a date condition is present but parses to null.
			DateTime dtTo = new DateTime(9999, 1, 1, 0, 0, 0);

			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				DateTime? fromDate = conditions["beginDate"].ToObject<DateTime?>();
				if (fromDate != null)
					dtFrom = (DateTime)fromDate;
				parameters.Add(new SqlParameter("@beginDate", dtFrom));
			}

			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				DateTime? toDate = conditions["endDate"].ToObject<DateTime?>();
				if (toDate != null)
				{
					// An end date of today or later, with a supplied time, uses that time as the
					// bound; otherwise the bound is that day at 23:59:00, so an end date given as
					// midnight becomes 23:59 of the same day.
					if (toDate.Value >= DateTime.Now.Date && time != null)
					{
						dtTo = (DateTime)time;
					}
					else
					{
						dtTo = ((DateTime)toDate).AddHours(23).AddMinutes(59);
					}

					parameters.Add(new SqlParameter("@endDate", dtTo));
				}
			}
			//卡状态
			if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
			{
				// ALL becomes %, which matches any non-null card status.
				if (conditions["card_status"].ToObject<string>().Trim() == "ALL")
				{
					parameters.Add(new SqlParameter("@card_status", "%"));
				}
				else
				{
					parameters.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + '%'));
				}
			}

			// 卡类别
			if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + '%'));
			}

			// 发生门店
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
			}

			// 营业员类型
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
			{
				// 注意：sqlserver  已是 varchar类型 但默认 是 nvarchar 所以 需要进行转换 涉及到索引的使用
				parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + '%') { SqlDbType = SqlDbType.VarChar, Size= 6 });
			}

			// 登录日期
			if (conditions.ContainsKey("cardbeginDate") && !string.IsNullOrEmpty(conditions["cardbeginDate"].ToObject<string>().Trim()))
			{
				DateTime? fromDate = conditions["cardbeginDate"].ToObject<DateTime?>();
				if (fromDate != null)
					dtFrom = (DateTime)fromDate;
				parameters.Add(new SqlParameter("@cardbeginDate", dtFrom));
			}

			if (conditions.ContainsKey("cardendDate") && !string.IsNullOrEmpty(conditions["cardendDate"].ToObject<string>().Trim()))
			{
				DateTime? toDate1 = conditions["cardendDate"].ToObject<DateTime?>();
				if (toDate1 != null)
				{
					if (toDate1.Value >= DateTime.Now.Date && time != null)
					{
						dtTo = (DateTime)time;
					}
					else
					{
						dtTo = ((DateTime)toDate1).AddHours(23).AddMinutes(59);
					}

					parameters.Add(new SqlParameter("@cardendDate", dtTo));
				}
			}
			return parameters;
		}
		#endregion
	}
}
