/*
 * Produces a salesperson sales-plan report broken down by brand. GetSPSqlString calls
 * pr_vip_sale_target_analyse, and GetSPParams turns the JSON filter conditions into that call's
 * arguments: a date range, a period type, prefix patterns and the fixed plan type B. GetSqlString
 * then selects from the global temporary table ##RptVipSaleManSalePlanAnalysis. It renames the
 * generic project columns to brand_no and brand_name so rows bind to
 * RptVipSaleManSalePlanAnalysisBrandDTO, and GetDefaultSort relies on those aliases.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 销售员计划分析报表(品牌)
    /// </summary>
    public class RptVipSaleManSalePlanAnalysisBrandAppService
        : BaseReportAppService<RptVipSaleManSalePlanAnalysisBrandDTO>
    {
        protected override string GetSPSqlString()
        {
            // Each placeholder here needs a parameter of the same name from GetSPParams; the seven
            // added there match these seven one for one.
            return "exec pr_vip_sale_target_analyse @from=@from,@to=@to,@time_type=@time_type,@branch_no=@branch_no,@sale_id=@sale_id,@plan_type=@plan_type,@project_no=@project_no;";
        }

        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"select 
                        time_type, plan_time, branch_no, branch_name, sale_id, sale_name, 
                        project_no as brand_no, project_name as brand_name, 
                        total_money, complete_money, complete_money_rate, total_profit, complete_profit, complete_profit_rate, memo
                     from ##RptVipSaleManSalePlanAnalysis";
            return sql;
        }

        protected override string GetDefaultSort()
        {
            // These names are the aliases from the select list, so renaming a column there means
            // changing it here too.
            return "plan_time, branch_no, sale_id, brand_no";
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // A bound that is absent or unusable stays at one of these fixed extremes, so that
            // side of the range is effectively open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // The key must exist and hold non-blank text; text that fails to convert to a date
            // keeps the default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                    beginDate = temp.Value;
            }
            // Only the date part is sent, so the range starts at midnight of the begin day.
            paramList.Add(new SqlParameter("@from", beginDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {
                    DateTime endTemp = temp.Value;
                    DateTime now = DateTime.Now;
                    // An end date of today or later is replaced by the supplied time when there is
                    // one; otherwise the day is stretched to 23:59:59 so that its last second
                    // still counts.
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
            if (conditions.ContainsKey("branchNo"))
            {
                // The trailing % makes each filter a prefix pattern, so "01" becomes "01%" and a
                // blank value becomes "%". A missing key matches every store, salesman and brand.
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
            // Unlike store and salesman, a missing brand key sends SQL NULL rather than the
            // match-all pattern; a value of " 12 " becomes "12%".
            if (conditions.ContainsKey("brandNo"))
            {
                paramList.Add(new SqlParameter("@project_no", conditions["brandNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@project_no", DBNull.Value));
            }
            paramList.Add(new SqlParameter("@plan_type", "B"));
            return paramList;
        }
    }
}
