using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 销售员计划分析报表(品项)
    /// </summary>
    public class RptVipSaleManSalePlanAnalysisItemAppService
        : BaseReportAppService<RptVipSaleManSalePlanAnalysisItemDTO>
    {
        protected override string GetSPSqlString()
        {
            // Every named argument here depends on a parameter of the same name added in
            // GetSPParams.
            return "exec pr_vip_sale_target_analyse @from=@from,@to=@to,@time_type=@time_type,@branch_no=@branch_no,@sale_id=@sale_id,@plan_type=@plan_type,@project_no=@project_no;";
        }

        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"select 
                        time_type, plan_time, branch_no, branch_name, sale_id, sale_name, 
                        project_no as item_no, project_name as item_name, 
                        total_money, complete_money, complete_money_rate, total_profit, complete_profit, complete_profit_rate, memo
                     from ##RptVipSaleManSalePlanAnalysis";
            return sql;
        }

        protected override string GetDefaultSort()
        {
            // item_no is the alias from the select list, not a column of the temporary table.
            return "plan_time, branch_no, sale_id, item_no";
        }

        protected override string GetSumSqlString()
        {
            // No totals expression is defined for this report.
            return string.Empty;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // These fixed extremes stand in for a missing or unconvertible begin or end date.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                    beginDate = temp.Value;
            }
            // @from carries only the date, while @to below carries date and time.
            paramList.Add(new SqlParameter("@from", beginDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {
                    DateTime endTemp = temp.Value;
                    DateTime now = DateTime.Now;
                    // An end date of today or later with a supplied time uses that time; any other
                    // end date becomes its day at 23:59:59.
                    if (DateTime.Compare(endTemp, now.Date) >= 0 && time.HasValue)
                        endDate = time.Value;
                    else
                        endDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            paramList.Add(new SqlParameter("@to", endDate.ToString("yyyy-MM-dd HH:mm:ss")));
            if (conditions.ContainsKey("timeType"))
            {
                paramList.Add(new SqlParameter("@time_type", conditions["timeType"].ToObject<string>()));
            }
            else
            {
                paramList.Add(new SqlParameter("@time_type", DBNull.Value));
            }
            // Store and salesman filters fall back to "%" when their key is missing, so that
            // match-all value is always sent.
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
            // A missing itemNo key sends SQL NULL, while " A1 " would be sent as "A1%".
            if (conditions.ContainsKey("itemNo"))
            {
                paramList.Add(new SqlParameter("@project_no", conditions["itemNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@project_no", DBNull.Value));
            }
            paramList.Add(new SqlParameter("@plan_type", "I"));
            return paramList;
        }
    }
}
