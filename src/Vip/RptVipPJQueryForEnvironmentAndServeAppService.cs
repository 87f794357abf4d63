/*
 * Builds the member evaluation report: each row is one service and environment rating, joined to
 * the member by openid, to the member's assigned salesperson and to the branch, with numeric
 * scores turned into labelled star text. GetSqlString appends optional filters and then a branch
 * restriction chosen by the login context. GetParams supplies the parameters those filters name,
 * using the same key checks, so every @name has a value. Text filters become prefix matches
 * through an appended percent sign; the score filters are exact numeric matches.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPJQueryForEnvironmentAndServeAppService : BaseReportAppService<RptVipPJQueryForEnvironmentAndServeDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder l_sb = new StringBuilder();

            l_sb.Append(" select  b.card_id ,");
            l_sb.Append(" b.vip_name ,");
            l_sb.Append(" c.sale_id as sale_man ,");
            l_sb.Append(" c.sale_name as sale_man_name ,");
            l_sb.Append(" a.orderno ,");
            l_sb.Append(" a.order_date ,");
            l_sb.Append(" a.branch_no ,");
            l_sb.Append(" d.branch_name ,");
            // Scores 1 and 2 give the negative label, 3 the middle one, and 4 and 5 the positive
            // one, each followed by that many stars. Any other value, NULL included, gives an
            // empty string, so 4 shows the positive label with four stars.
            l_sb.Append("(case a.score_sve when 1 then '差评'+'【★】' when 2 then '差评'+'【★★】' when 3 then '中评'+'【★★★】' when 4 then '好评'+'【★★★★】' when 5 then '好评'+'【★★★★★】' else '' end )  as score_sve ,");
            l_sb.Append("(case a.score_env when 1 then '差评'+'【★】' when 2 then '差评'+'【★★】' when 3 then '中评'+'【★★★】' when 4 then '好评'+'【★★★★】' when 5 then '好评'+'【★★★★★】' else '' end )  as score_env ,");
            l_sb.Append(" a.adultscontent ,");
            l_sb.Append(" a.oper_date ,");
            l_sb.Append(" a.oper_man ,");
            l_sb.Append(" a.opertel");
            l_sb.Append(" from    dbo.wxsf_vip_sale_evaluate a");
            l_sb.Append(" left join dbo.t_rm_vip_info b on b.openid = a.openid");
            // The salesperson comes from the member record b, so an evaluation with no matching
            // member also has no salesperson.
            l_sb.Append(" left join dbo.t_rm_saleman c on b.sale_id = c.sale_id");
            l_sb.Append(" left join dbo.t_bd_branch_info d on a.branch_no = d.branch_no");
            // Starts the WHERE clause, so every later filter can begin with and.
            l_sb.Append(" where 1=1");


            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                l_sb.Append(" and a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                l_sb.Append(" and a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                l_sb.Append(" and b.sale_id LIKE @sale_man");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                l_sb.Append(" and b.card_id LIKE @card_id");
            }

            // Score keys are tested for presence only, and the comparison uses the stored number,
            // not the label built above.
            if (conditions.ContainsKey("score_sve"))
            {
                l_sb.Append(" and a.score_sve=@score_sve");
            }
            if (conditions.ContainsKey("score_env"))
            {
                l_sb.Append(" and a.score_env=@score_env");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                l_sb.Append(" and a.branch_no LIKE @branch_no ");
            }

            // The returned text is written into the SQL as is rather than bound as a parameter, so
            // it must already be valid SQL for the comparisons below.
            var selectBranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,true);

            // Operator 1001 gets no branch restriction and sees evaluations from every branch.
            if (currentOperId != "1001")
            {
                //当后台区域人员登录时
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // For this login an empty branch list adds no restriction, whereas for a
                    // specific branch below an empty list returns no rows.
                    if (!string.IsNullOrEmpty(selectBranches))
                    {
                       // left(...,4) compares only the first four characters of the evaluation's
                       // branch number.
                       l_sb.Append(" and left(a.branch_no,4) in (" + selectBranches + ") ");
                    }
                }
                else
                {
                    // Branch 0000 without an area login falls through here unrestricted.
                    if (currentBranchNo != "0000")
                    {
                        if (!(string.IsNullOrEmpty(selectBranches)))
                        {
                            if (currentBranchTradeType == "1")//直营
                            {
                                // The granted value fills both {0} slots: branches whose
                                // branch_header equals it, plus that branch itself when its
                                // trade_type is '1'.
                                l_sb.AppendFormat(" and left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", selectBranches);
                            }
                            else //特许经营
                            {
                                l_sb.AppendFormat(" and left(a.branch_no,4)={0}", selectBranches);
                            }
                        }
                        else
                        l_sb.Append(" and 1=2");
                    }
                }
            }

            return l_sb.ToString();
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            // Latest evaluations first, by the evaluation's oper_date.
            return "oper_date desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? l_date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime l_begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (l_date.HasValue)
                    l_begin = l_date.Value;
                paramList.Add(new SqlParameter("@beginDate", l_begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? l_date = conditions["endDate"].ToObject<DateTime?>();
                DateTime l_end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (l_date.HasValue)
                {
                    // Same end-bound rule as the gift certificate report: today or later, with
                    // time passed, ends at time; an earlier day ends at its 23:59:59.
                    if (l_date.Value >= DateTime.Now.Date && time.HasValue)
                        l_end = time.Value;
                    else
                        l_end = l_date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramList.Add(new SqlParameter("@endDate", l_end));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("score_sve"))
            {
                // Converted to int to match the numeric equality in the query.
                paramList.Add(new SqlParameter("@score_sve", conditions["score_sve"].ToObject<int>()));
            }
            if (conditions.ContainsKey("score_env"))
            {
                paramList.Add(new SqlParameter("@score_env", conditions["score_env"].ToObject<int>()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            return paramList;
        }
    }
}
