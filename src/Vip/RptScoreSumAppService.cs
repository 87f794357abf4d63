/*
 * Builds the SQL for a points summary with one row per member card. Signed point-ledger rows are
 * split into gains and deductions, and each card's current balance is read from its member record.
 * GetSqlString and GetParams read the same condition keys with the same tests, so every @name
 * placed in the text gets a parameter. GetSqlString also scopes rows to the operator's permissions
 * through the member-setting service created in the constructor. GetSumSqlString and
 * GetDefaultSort supply the totals expressions and the ordering over the columns that query
 * produces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
	/// <summary>
	/// 会员积分汇总查询服务类
	/// </summary>
	public class RptScoreSumAppService : BaseReportAppService<RptScoreSumDTO>
	{
		/// <summary>
		/// Member-setting service, created once per instance in the constructor and consulted only
		/// in GetSqlString for the operator's sale scope.
		/// </summary>
		private EVMETOR.ESHOP5.Domain.Vip.Contract.IVipSettingService _sysVipSet;
		public RptScoreSumAppService()
		{
			_sysVipSet = new VipSettingService();
		}
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// Each ledger row is signed by db_flag*acc_num. Non-negative products add to acc_num,
			// and negative ones add their absolute value to dec_num; change_num is the difference.
			// Example: products 30 and -10 give acc_num 30, dec_num 10 and change_num 20.
			// now_acc_num comes from member record b, whose columns are in the GROUP BY, so it is
			// one value per card. {0} receives the WHERE clause built below.
			string sql = @"
			 SELECT a.card_id,a.card_no,vip_name,mobile,
			sum(CASE WHEN db_flag*a.acc_num>=0 THEN db_flag*a.acc_num ELSE 0 END ) AS acc_num,
			sum(CASE WHEN db_flag*a.acc_num<0 THEN ABS(db_flag*a.acc_num) ELSE 0 END ) AS dec_num,
			sum(CASE WHEN db_flag*a.acc_num>=0 THEN db_flag*a.acc_num ELSE 0 END )-sum(CASE WHEN db_flag*a.acc_num<0 THEN ABS(db_flag*a.acc_num) ELSE 0 END ) AS change_num,
			now_acc_num = ISNULL(b.acc_num, 0) - ISNULL(b.dec_num, 0) ,
b.branch_no,branch_name,d.type_name
			FROM t_rm_vip_acclist a
			LEFT JOIN dbo.t_rm_vip_info b ON a.card_id=b.card_id
			LEFT JOIN dbo.t_bd_branch_info c ON b.branch_no=c.branch_no
			LEFT JOIN dbo.t_rm_vip_type d ON b.card_type=d.type_id
			LEFT JOIN t_rm_vip_info_tag e ON a.card_id=e.card_id
			--WHERE ope_date>'2019-09-01' 
			{0}
			GROUP BY a.card_id,a.card_no,vip_name,mobile,b.acc_num,b.dec_num,b.branch_no,branch_name,d.type_name";

			// Collects every filter as an " AND ..." fragment; each @name added here needs a
			// parameter from GetParams under the same condition.
			var sbWhere = new StringBuilder();

			// A key counts only when it is present and non-blank after trimming, and GetParams
			// repeats this exact test so text and parameters stay in step.
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND a.ope_date >= @beginDate ");
			}

			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND a.ope_date <= @endDate ");
			}

			// The LIKE filters get their values from GetParams with a trailing %, so they match by
			// prefix.
			if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND b.card_no LIKE @card_no");
			}

			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND b.branch_no LIKE @branch_no");
			}

			if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND b.card_id LIKE @card_id");
			}

			if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND b.card_type LIKE @card_type");
			}

			// Score bounds are not trimmed but must convert to a decimal. Both bounds compare the
			// member's current balance (acc_num minus dec_num), not the summed ledger movement.
			if (conditions.ContainsKey("scoreNum1") && !string.IsNullOrEmpty(conditions["scoreNum1"].ToObject<string>()) && conditions["scoreNum1"].ToObject<decimal?>().HasValue)
			{
				sbWhere.Append(" AND (b.acc_num - b.dec_num) >= @scoreNum1");
			}

			if (conditions.ContainsKey("scoreNum2") && !string.IsNullOrEmpty(conditions["scoreNum2"].ToObject<string>()) && conditions["scoreNum2"].ToObject<decimal?>().HasValue)
			{
				sbWhere.Append(" AND (b.acc_num - b.dec_num) <= @scoreNum2");
			}

			if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND b.mobile LIKE @mobile");
			}

			if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND  b.card_status like @card_status");
			}

			if (conditions.ContainsKey("referrer_id") && !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND b.referrer_id LIKE @referrer_id");
			}

			if (conditions.ContainsKey("vip_tag") && !string.IsNullOrEmpty(conditions["vip_tag"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND e.tag_id LIKE @vip_tag ");
			}

			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
			{
				sbWhere.Append(" AND c.branch_clsno LIKE @branch_clsno");
			}

			#region 需要根据登录人权限获取的条件
			// All permission conditions below are skipped for operator id "1001".
			if (currentOperId != "1001")//非超级管理员需要增加条件
			{
				//权限内的机构
				string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
				// With sale_flag true, rows are limited to one sale_id and none of the saleID or
				// branch rules below apply.
				if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
				{
					sbWhere.Append(" and( b.sale_id = @sale_id ) ");
				}
				else
				{
					//会员按归属商(经销)查看
					string saleID = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
					//0000，经销商权限下，归属商不为空
					if (currentBranchNo == "0000" && isAreaLogin)
					{
						// A non-empty saleID is spliced into IN(...) as-is, so it must already be
						// a valid SQL value list; grantBranch is spliced the same way below.
						if (!string.IsNullOrEmpty(saleID))
						{
							sbWhere.Append(" and b.card_type in (" + saleID + ") ");
						}
						else
						{
							// Without a saleID, branch scoping here needs the vip_manage_by_area
							// system value to be "1"; otherwise no branch filter is added. An
							// empty grantBranch yields 1=2, which returns no rows.
							bool isAreaManage = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area") == "1";//会员按归属片区进行查看
							if (isAreaManage)
							{
								if (!string.IsNullOrEmpty(grantBranch))
									sbWhere.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
								else
									sbWhere.Append(" AND 1=2");
							}
						}
					}
					else if (currentBranchNo != "0000")
					{
						// Runs for any branch other than "0000"; a "0000" login without
						// isAreaLogin gets no scope condition at all.
						if (!string.IsNullOrEmpty(saleID))
						{
							sbWhere.Append(" and b.card_type in (" + saleID + ") ");
						}
						else
						{
							// For trade type "1", IsVipOnly "0" also admits members of branches
							// flagged isviponly '0'. Otherwise the first four branch_no characters
							// must be a branch headed by grantBranch, or grantBranch itself with
							// trade type '1'. IsVipOnly is read without a key check, so callers
							// must supply it here.
							if (currentBranchTradeType == "1")//前置机构
							{
								//非会员独享
								if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
								{
									sbWhere.Append(" AND ( c.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
								}
								else
								{
									sbWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
								}
							}
							else
							{
								//非会员独享
								if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
								{
									sbWhere.Append(" AND c.isviponly='0'");
								}
								else
								{
									sbWhere.Append(" AND c.isviponly='1'");
									sbWhere.Append(" AND b.branch_no IN(" + grantBranch + ")");
								}
							}
						}
					}
				}
			}
			#endregion

			// With no fragments, {0} becomes empty and the query runs unfiltered; otherwise the
			// 1=1 lets every fragment begin with AND.
			string newWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
			string newSql = string.Format(sql, newWhere);
			return newSql;
		}

		protected override string GetSumSqlString()
		{
			// Each SUM names an alias produced by the query in GetSqlString, so renaming a column
			// there needs the same change here.
			return "SUM(acc_num) AS acc_num,SUM(dec_num) AS dec_num,SUM(now_acc_num) AS now_acc_num,SUM(change_num) AS change_num";
		}

		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
			List<SqlParameter> result = new List<SqlParameter>();

			DateTime? nowTime;
			// The begin date is converted to a nullable DateTime, and a null result sends the
			// fixed early default instead.
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				nowTime = conditions["beginDate"].ToObject<DateTime?>();
				DateTime begDate = new DateTime(1900, 1, 1, 0, 0, 0);
				if (nowTime.HasValue)
					begDate = nowTime.Value;
				result.Add(new SqlParameter("@beginDate", begDate));
			}
			// If the end date is today or later and the caller passed time, that moment becomes
			// the bound. Otherwise the bound is that day plus 23:59:59, so a past day D gives D
			// 23:59:59. A null conversion sends the far-future default.
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				nowTime = conditions["endDate"].ToObject<DateTime?>();
				DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
				if (nowTime.HasValue)
				{
					//如果时间是当天，则为最新时间
					DateTime value = nowTime.Value;
					if (DateTime.Compare(value, DateTime.Now.Date) >= 0 && time.HasValue)
						endDate = time.Value;
					else
						endDate = nowTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
				}
				result.Add(new SqlParameter("@endDate", endDate));
			}

			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// Prefix match: branch_no "01" is sent as "01%" and matches "0101".
				result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
			}

			if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
			{
				// card_id, card_no and mobile are declared VarChar of size 20; the other
				// parameters take the type inferred from their value.
				SqlParameter parameter = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
				parameter.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
				result.Add(parameter);
			}

			if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
			{
				SqlParameter parameter = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
				parameter.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
				result.Add(parameter);
			}

			if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
			{
				result.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
			}

			if (conditions.ContainsKey("scoreNum1") && !string.IsNullOrEmpty(conditions["scoreNum1"].ToObject<string>()) && conditions["scoreNum1"].ToObject<decimal?>().HasValue)
			{
				// The guard has already shown that the value converts, so the non-nullable
				// conversion runs on a known number.
				result.Add(new SqlParameter("@scoreNum1", conditions["scoreNum1"].ToObject<decimal>()));
			}

			if (conditions.ContainsKey("scoreNum2") && !string.IsNullOrEmpty(conditions["scoreNum2"].ToObject<string>()) && conditions["scoreNum2"].ToObject<decimal?>().HasValue)
			{
				result.Add(new SqlParameter("@scoreNum2", conditions["scoreNum2"].ToObject<decimal>()));
			}

			if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
			{
				SqlParameter parameter = new SqlParameter("@mobile", SqlDbType.VarChar, 20);
				parameter.Value = conditions["mobile"].ToObject<string>().Trim() + "%";
				result.Add(parameter);
			}

			if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
			{
				result.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
			}

			if (conditions.ContainsKey("referrer_id") && !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
			{
				result.Add(new SqlParameter("@referrer_id", conditions["referrer_id"].ToObject<string>().Trim() + "%"));
			}

			if (conditions.ContainsKey("vip_tag") && !string.IsNullOrEmpty(conditions["vip_tag"].ToObject<string>().Trim()))
			{
				result.Add(new SqlParameter("@vip_tag", conditions["vip_tag"].ToObject<string>().Trim() + "%"));
			}

			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
			{
				result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
			}

			// Added whenever sale_flag is true, and a missing or null sale_id is sent as an empty
			// string.
			if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
			{
				result.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : ""));
			}

			return result;
		}

		protected override string GetDefaultSort()
		{
			// card_id is a column of the grouped select list, so the rows can be ordered by it.
			return "card_id desc";
		}
	}
}
