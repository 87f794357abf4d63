/*
 * Builds a report that counts VIP cards per salesperson. t_rm_saleman is left-joined to
 * t_rm_vip_info on sale_id and to branch info, then grouped per branch and salesperson. A UNION
 * adds a second block for salespeople whose branch_no is 'ALL', labelled with a fixed branch name.
 * GetSqlString puts the filters into sbWhere, which applies to both blocks, and the branch-grant
 * text into sbWhere2, which applies only to the first. GetParams supplies the matching @
 * parameters under the same tests. The summary row sums vipnums, and rows sort by most cards
 * first.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
 

namespace EVMETOR.ESHOP5.Application.Vip
{
    //会员店员注册统计
    public class RptSaleManCreateVipAppService : BaseReportAppService<RptSaleManCreateVipDTO>
    {
        #region implemented abstract members of BaseReportAppService

        /// <summary>
        /// Gets the SQL string.<br>
        /// 获取主语句
        /// </summary>
        /// <returns>The SQL string.</returns>
        /// <param name="conditions">Conditions.</param>
        /// <param name="currentOperId">Current operator identifier.</param>
        /// <param name="currentBranchNo">Current branch no.</param>
        /// <param name="currentBranchTradeType">Current branch trade type.</param>
        /// <param name="isAreaLogin">If set to <c>true</c> is area login.</param>
        /// <param name="currentAreaNo">Current area no.</param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //门店名称、店员编码、店员姓名、发卡张数

            #region 特殊条件
            StringBuilder sbWhere = new StringBuilder();
			// sbWhere2 holds only the branch-grant restriction, kept apart so that the 'ALL' block
			// is not limited by branch.
			StringBuilder sbWhere2 = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date and card_type tests on b sit in the WHERE clause, so a salesperson with
                // no matching VIP row drops out instead of showing a count of 0.
                sbWhere.Append(" AND b.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // With the trailing % that GetParams appends, this is a prefix match: 01 matches
                // 0101 and 0102.
                sbWhere.Append(" AND a.branch_no like @branch_no ");

            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // GetParams adds no wildcard to sale_man, so this LIKE acts as an exact match
                // unless the caller sends % in the value.
                sbWhere.Append(" AND a.sale_id like @sale_man ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.card_type like @card_type ");
            }


            // Every restriction below applies only when currentOperId is not "1001"; otherwise no
            // grant filter is added.
            if (currentOperId != "1001")
			{
				var branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

				// When sale_flag is true, the report narrows to the single salesperson in @sale_id
				// and the branch-grant filter is skipped.
				if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
				{
					sbWhere.Append(" and( a.sale_id = @sale_id ) ");
				}
				else
				{

					// The grant filter applies to any branch other than "0000", and to "0000" only
					// under area login. An empty grant appends 1=2, which empties the first block.
					if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
					{
						if (!string.IsNullOrEmpty(branchNo))
						{
							if (currentBranchTradeType == "1")
							{
								// For currentBranchTradeType "1", the IN subquery widens the scope
								// to branches whose branch_header is branchNo, plus branchNo
								// itself when its trade_type is '1'.
								sbWhere2.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
							}
							else
							{
								sbWhere2.Append(" AND left(a.branch_no,4) IN(" + branchNo + ")");
							}
						}
						else sbWhere2.Append(" AND 1=2");
					}

				}
			}
            #endregion
            // {0} appears in both blocks and {1} only in the first. UNION, not UNION ALL, also
            // drops rows that are identical across the two blocks.
            string sql = @"  select a.branch_no,c.branch_name,a.sale_id,a.sale_name,count(b.card_id) as vipnums 
                                from t_rm_saleman a 
                                left join t_rm_vip_info b on a.sale_id=b.sale_id
                                left join t_bd_branch_info c on a.branch_no=c.branch_no 
                                where 1=1 AND UPPER(a.branch_no)!='ALL' {0}{1} group by a.branch_no,c.branch_name,a.sale_id,a.sale_name
                                union
                                select 'ALL' AS branch_no,'所有门店' as branch_name,a.sale_id,a.sale_name,count(b.card_id) as vipnums 
                                from t_rm_saleman a 
                                left join t_rm_vip_info b on a.sale_id=b.sale_id  
                                where UPPER(a.branch_no)='ALL' {0} 
                                group by a.sale_id,a.sale_name";
			
            var resultSql = string.Format(sql, sbWhere.ToString(), sbWhere2.ToString());

            return resultSql;
        }

        /// <summary>
        /// Gets the sum SQL string.<br>
        /// 获取总数的SQL语句
        /// </summary>
        /// <returns>The sum SQL string.</returns>
        protected override string GetSumSqlString()
        {
            // Summary row expression that adds vipnums over all result rows.
            return "sum(vipnums) as vipnums";
        }

        /// <summary>
        /// Gets the pars.
        /// </summary>
        /// <returns>The pars.</returns>
        /// <param name="conditions">Conditions.</param>
        /// <param name="time">Time.</param>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pars = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The 1900-01-01 fallback is used only when the token converts to null.
                var nbeginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate = new DateTime(1900, 01, 01, 0, 0, 0);
                if (nbeginDate != null)
                    beginDate = (DateTime)nbeginDate;
                pars.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var nendDate = conditions["endDate"].ToObject<DateTime?>();
                var endDate = new DateTime(9999, 01, 01, 0, 0, 0);
                if (nendDate != null)
                {
                    // If endDate is today or later and time is given, time becomes the bound.
                    // Otherwise the day is stretched to 23:59:59, so a chosen day D is included
                    // through D 23:59:59.
                    if (DateTime.Compare((DateTime)nendDate, DateTime.Now.Date) >= 0 && time != null)
                        endDate = (DateTime)time;
                    else endDate = ((DateTime)nendDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                pars.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
				// The % appended here turns the LIKE in GetSqlString into a prefix match.
				pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing or null sale_id sends an empty string, so only a salesperson whose
                // sale_id is empty would match.
                var saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                pars.Add(new SqlParameter("@sale_id", saleId));
            }

            return pars;
        }

        /// <summary>
        /// Gets the default sort.
        /// </summary>
        /// <returns>The default sort.</returns>
        protected override string GetDefaultSort()
        {
            return "vipnums desc";
        }
        #endregion
    }
}
