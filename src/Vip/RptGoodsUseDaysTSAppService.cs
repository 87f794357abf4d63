/*
 * Builds the SQL and parameters for a report of member purchases whose use period runs out within
 * a configured number of days. GetSqlString fills two filter fragments. qf goes into the innermost
 * subquery, which finds each card's latest sale time per four-character branch prefix. sf goes
 * onto the outer derived table, which sums quantity per item and adds quantity times the item's
 * used_days to the sale date to get lastUseDate. GetParams must add a parameter for every
 * placeholder GetSqlString emits, using the same condition tests, so the two methods have to
 * change together.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
	/// <summary>
	///  到期商品统计查询
	/// </summary>
	public class RptGoodsUseDaysTSAppService : BaseReportAppService<RptGoodsUseDaysTSDTO>
	{
		/// <summary>
		/// Source of the card-type list that, when non-empty, takes the place of the branch rules
		/// in GetSqlString.
		/// </summary>
		private IVipSettingService _sysVipSet;

		public RptGoodsUseDaysTSAppService()
		{
			_sysVipSet = new VipSettingService();
		}

		#region 关似组合

		/// <summary>
		/// Returns the full query text; the {0} and {1} placeholders of sqlBase receive the WHERE
		/// clauses built from qf and sf.
		/// </summary>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
			string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// In the innermost subquery, a is the sale flow, b the member, c the branch matched by
			// the first four characters of the sale branch, and bd the member's home branch; in
			// the outer {1} clause, a is the derived result. Example: 3 units of an item with
			// used_days 10 bought in one visit give a lastUseDate 30 days after that sale date.
			// Only items with used_days above zero take part.
			string sqlBase = @" 
SELECT  a.*
FROM    ( SELECT    d.card_no ,
                    d.vip_name ,
                    d.mobile ,
                    a.item_no ,
                    c.item_name ,
                    b.oper_date ,
                    e.branch_name ,
                    e.branch_no ,
                    SUM(a.sale_qnty) AS sale_qty ,
                    CONVERT(VARCHAR(10), DATEADD(dd,SUM(a.sale_qnty * c.used_days),b.oper_date), 121) AS lastUseDate
          FROM      t_rm_saleflow a
                    INNER JOIN ( SELECT DISTINCT
                                        a.flow_no ,
                                        a.card_id ,
                                        b.branch_no ,
                                        CONVERT(VARCHAR(10), a.oper_date, 121) AS oper_date
                                 FROM   t_rm_saleflow a
                                        INNER JOIN ( SELECT MAX(a.oper_date) AS oper_date ,
                                                            a.card_id ,
                                                            c.branch_no
                                                     FROM   t_rm_saleflow a
                                                            INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
															inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
                                                            INNER JOIN t_bd_branch_info c ON LEFT(a.branch_no,4) = c.branch_no
                                                     {0}
                                                     GROUP BY a.card_id ,c.branch_no
                                                   ) b ON a.oper_date = b.oper_date 
														  AND a.card_id = b.card_id
                                                          AND LEFT(a.branch_no,4) = b.branch_no
                               ) b ON a.flow_no = b.flow_no
                    INNER JOIN t_bd_item_info c ON a.item_no = c.item_no AND ISNULL(c.used_days, 0) > 0
                    INNER JOIN t_rm_vip_info d ON a.card_id = d.card_id
                    INNER JOIN t_bd_branch_info e ON b.branch_no = e.branch_no
					inner join t_bd_branch_info as bd on bd.branch_no = d.branch_no 
          GROUP BY  d.card_no ,
                    d.vip_name ,
                    d.mobile ,
                    a.item_no ,
                    c.item_name ,
                    b.oper_date ,
                    e.branch_name ,
                    e.branch_no ,
                    b.oper_date
        ) a
        INNER JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
{1}";
			// Filters for the innermost subquery; they decide which latest visit is picked per
			// card and branch prefix.
			System.Text.StringBuilder qf = new StringBuilder();
			// Filters on the finished rows, applied after lastUseDate has been computed.
			System.Text.StringBuilder sf = new StringBuilder();


			//查询条件
			qf.Append(" AND a.sell_way IN ('A', 'C')");
			//计算日期到现在是否在到期
			sf.Append(" AND DATEDIFF(dd, GETDATE(), a.lastUseDate) >= 0");
			// With the previous bound, keeps rows whose lastUseDate falls between today and
			// @tsDays days ahead; with tsDays 7, items ending 0 to 7 days from now are kept.
			sf.Append(" AND DATEDIFF(dd, GETDATE(), a.lastUseDate) <= @tsDays");



			// Each LIKE filter below is added only when its condition is present and non-blank,
			// the same test GetParams uses before adding the parameter; if the two tests diverge,
			// the query references an undeclared parameter.
			if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
			{
				// oper_date and lastUseDate are yyyy-mm-dd strings at this level, so a year-month
				// prefix matches every day of that month.
				sf.Append(" AND a.oper_date LIKE @oper_date");
			}

			if (conditions.ContainsKey("lastUseDate") && !string.IsNullOrEmpty(conditions["lastUseDate"].ToObject<string>().Trim()))
			{
				sf.Append(" AND a.lastUseDate LIKE @lastUseDate");
			}

			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// This branch filter sits in the inner query, so it narrows the branch prefix
				// before the latest visit is chosen, not after.
				qf.Append(" AND c.branch_no LIKE @branch_no");
			}

			if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				sf.Append(" AND a.item_no LIKE @item_no");
			}

			if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
			{
				sf.Append(" AND a.card_no LIKE @card_no");
			}

			if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
			{
				sf.Append(" AND a.vip_name LIKE @vip_name");
			}




			// 如果不是admin用户，那么只显示有权限的门店的数据
			if (currentOperId != "1001")
			{
				// 取得选定门店的业务上级门店列表（登录门店为0000时入参为空）
				var branchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

				// When sale_flag is true, only b.sale_id is tested; the card-type and branch rules
				// in the else branch are skipped, though the sale-branch rule further down still
				// applies.
				if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
				{
					qf.Append(" and( b.sale_id = @sale_id ) ");//导购员
				}
				else
				{
					// A non-empty result is spliced into an IN list as it stands, so it must
					// already be SQL value-list text.
					string CardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
					// Area login at branch 0000: card types take precedence over the branch list;
					// with neither available, 1=2 returns no rows.
					if (currentBranchNo == "0000" && isAreaLogin)
					{
						if (!string.IsNullOrEmpty(CardType)) qf.Append(" and b.card_type in (" + CardType + ") "); else
						{
							if (!string.IsNullOrEmpty(branchList)) qf.Append(" AND left(b.branch_no,4) IN(" + branchList + ")"); else qf.Append(" AND 1=2");
						}
					}
					else if (currentBranchNo != "0000")
					{
						// At any other branch, card types again take precedence; otherwise the
						// branch trade type chooses the rule.
						if (!string.IsNullOrEmpty(CardType)) qf.Append(" and b.card_type in (" + CardType + ") ");
						else
						{ //处理门店查询加盟商信息的问题
							//都查询(不区分门店)
							if (currentBranchTradeType == "1")
							{
								//加盟店
								if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
								{
									// For trade type 1, branchList is compared with = and so must
									// hold a single branch value. IsVipOnly is read without a
									// ContainsKey check, so a missing key throws
									// KeyNotFoundException. The value 0 also admits members whose
									// home branch has isviponly 0.
									qf.Append(" AND ( bd.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchList + " or (trade_type = '1' and branch_no =" + branchList + ") ) )");

								}
								else
								{
									// Otherwise, only members whose home-branch prefix is a branch
									// under that header, or is that branch itself with trade type
									// 1.
									qf.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchList + " or (trade_type = '1' and branch_no =" + branchList + ") )");
								}
							}
							else
							{//门店
							 //不包含其它门店
							 //只能查自己门店
								if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
								{
									// IsVipOnly 0 at an ordinary branch admits any member whose
									// home branch has isviponly 0, with no branch-list limit.
									qf.Append(" AND bd.isviponly='0'");
								}
								else
								{
									qf.Append(" AND bd.isviponly='1'");
									// IsVipOnly 1 admits members of restricted home branches whose
									// home branch is in the granted list.
									qf.Append(" AND b.branch_no IN(" + branchList + ")");
								}
							}
						}
					}
				}


				// 可查询其他门店的会员卡消费
				if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
				{
					// This second restriction limits the sale branch of the finished rows. It
					// applies when the vip_otherbranch_qty setting is 0 or IsVipOnly is 1;
					// otherwise purchases at other branches stay visible.
					if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
					{
						if (!string.IsNullOrEmpty(branchList))
						{
							if (currentBranchTradeType == "1")
							{
								sf.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchList + " or (trade_type = '1' and branch_no =" + branchList + ") )");
							}
							else
							{
								sf.Append(" AND left(a.branch_no,4) IN(" + branchList + ")");
							}
						}
						else
						{
							// No granted branches means no rows.
							sf.Append(" AND 1=2");
						}
					}
				}
			}

			// qf always holds the sell_way filter and sf the two date bounds, so both WHERE
			// clauses are always emitted; 1=1 lets every fragment start with AND.
			string strJoinSql = qf.Length > 0 ? string.Format(" WHERE 1=1 {0}", qf.ToString()) : "";
			string strJoinSql2 = sf.Length > 0 ? string.Format(" WHERE 1=1 {0}", sf.ToString()) : "";
			string strSql = string.Format(sqlBase, strJoinSql, strJoinSql2);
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
			// Total expression over the sale_qty column that the outer query returns.
			return "SUM(sale_qty) AS sale_qty";
		}
		#region 取得默认排序
		/// <summary>
		/// 取得默认排序
		/// </summary>
		/// <returns></returns>
		protected override string GetDefaultSort()
		{
			return "card_no desc";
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
			// Parameter names and condition tests mirror those in GetSqlString; a placeholder
			// without its parameter makes the query fail at execution.
			List<SqlParameter> parameters = new List<SqlParameter>();

			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// The trailing % turns each text filter into a prefix match: card_no 88 matches
				// 8801 but not 1880.
				parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
			}

			if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@oper_date", conditions["oper_date"].ToObject<string>().Trim() + '%'));
			}

			if (conditions.ContainsKey("lastUseDate") && !string.IsNullOrEmpty(conditions["lastUseDate"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@lastUseDate", conditions["lastUseDate"].ToObject<string>().Trim() + '%'));
			}

			if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
			}

			if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + '%'));
			}

			if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@vip_name", conditions["vip_name"].ToObject<string>().Trim() + '%'));
			}

			// 导购员
			if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
			{
				// A missing sale_id key gives an empty string, which matches only members whose
				// sale_id is empty.
				parameters.Add(new SqlParameter("@sale_id",
					conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
			}
			// Added on every call because sf always references @tsDays. It is passed as text, and
			// SQL Server converts it to int when comparing it with DATEDIFF, so a non-numeric
			// setting fails at execution.
			string strSysTsDays = base.SysSettingSrv.GetSystemValByVarId("vip_usedays_tsdays", "0", true);
			
			parameters.Add(new SqlParameter("@tsDays", strSysTsDays));
			return parameters;
		}
		#endregion
	}
}
