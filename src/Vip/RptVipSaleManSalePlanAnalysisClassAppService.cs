/*
 * Produces the salesperson sales-plan report broken down by product class. GetSPParams builds the
 * arguments for the pr_vip_sale_target_analyse call in GetSPSqlString, sending plan type C and the
 * clsNo condition as the project filter. GetSqlString reads ##RptVipSaleManSalePlanAnalysis and
 * aliases the project columns as class_no and class_name to fit
 * RptVipSaleManSalePlanAnalysisClassDTO. GetDefaultSort sorts by those aliases.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 销售员计划分析报表(品类)
    /// </summary>
    public class RptVipSaleManSalePlanAnalysisClassAppService
        : BaseReportAppService<RptVipSaleManSalePlanAnalysisClassDTO>
    {
        protected override string GetSPSqlString()
        {
            // The named arguments here and the parameter names added in GetSPParams must match
            // exactly, or the call fails for the unmatched one.
            return "exec pr_vip_sale_target_analyse @from=@from,@to=@to,@time_type=@time_type,@branch_no=@branch_no,@sale_id=@sale_id,@plan_type=@plan_type,@project_no=@project_no;";
        }

        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"select 
                        time_type, plan_time, branch_no, branch_name, sale_id, sale_name, 
                        project_no as class_no, project_name as class_name, 
                        total_money, complete_money, complete_money_rate, total_profit, complete_profit, complete_profit_rate, memo
                     from ##RptVipSaleManSalePlanAnalysis";
            return sql;
        }

        protected override string GetDefaultSort()
        {
            return "plan_time, branch_no, sale_id, class_no";
        }

        protected override string GetSumSqlString()
        {
            // An empty string means this report defines no totals expression.
            return string.Empty;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A blank or null beginDate string skips conversion, so the open early default is
            // kept.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                    beginDate = temp.Value;
            }
            // The begin bound is sent as a date-only string, covering the whole first day.
            paramList.Add(new SqlParameter("@from", beginDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {
                    DateTime endTemp = temp.Value;
                    DateTime now = DateTime.Now;
                    // If the end day has not finished yet and a time is supplied, that time caps
                    // the range; a past day ends at 23:59:59 instead.
                    if (DateTime.Compare(endTemp, now.Date) >= 0 && time.HasValue)
                        endDate = time.Value;
                    else
                        endDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            paramList.Add(new SqlParameter("@to", endDate.ToString("yyyy-MM-dd HH:mm:ss")));
            if (conditions.ContainsKey("timeType"))
            {
                // The value is sent as given, without trimming or a default.
                paramList.Add(new SqlParameter("@time_type", conditions["timeType"].ToObject<string>()));
            }
            else
            {
                paramList.Add(new SqlParameter("@time_type", DBNull.Value));
            }
            if (conditions.ContainsKey("branchNo"))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@branch_no", "%"));
            }
            if (conditions.ContainsKey("saleId"))
            {
                paramList.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@sale_id", "%"));
            }
            // The class filter comes from the clsNo key; without it the project filter is SQL
            // NULL, not "%".
            if (conditions.ContainsKey("clsNo"))
            {
                paramList.Add(new SqlParameter("@project_no", conditions["clsNo"].ToObject<string>().Trim()+ "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@project_no", DBNull.Value));
            }
            // C selects class plans among the rows the shared procedure produces.
            paramList.Add(new SqlParameter("@plan_type", "C"));
            return paramList;
        }
    }
}
