/*
 * Feeds a salesperson sales-plan report from a stored procedure. GetSPSqlString calls
 * pr_vip_sale_target_analyse with seven named arguments, and GetSPParams supplies all seven every
 * time. GetSqlString reads the result columns from the global temporary table
 * ##RptVipSaleManSalePlanAnalysis, sorted by plan time, branch and salesperson, and no totals row
 * is defined.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleManSalePlanAnalysisAppService : BaseReportAppService<RptVipSaleManSalePlanAnalysisDTO>
    {
        protected override string GetSPSqlString()
        {
            // Every @ name here needs a parameter from GetSPParams, which is why each optional
            // condition falls back to DBNull or % instead of being left out.
            return "exec pr_vip_sale_target_analyse @from=@from,@to=@to,@time_type=@time_type,@branch_no=@branch_no,@sale_id=@sale_id,@plan_type=@plan_type,@project_no=@project_no;";
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The conditions and operator arguments are ignored here; all filtering happens
            // through the procedure parameters, and the temporary table must exist when this
            // select runs.
            return @"select 
                        time_type, plan_time, branch_no, branch_name, sale_id, sale_name, 
                        total_money, complete_money, complete_money_rate, total_profit, complete_profit, complete_profit_rate, memo
                     from ##RptVipSaleManSalePlanAnalysis";
        }
        protected override string GetDefaultSort()
        {
            return "plan_time, branch_no, sale_id";
        }
        /// <summary>
        /// Returns an empty string, so this report has no sum columns.
        /// </summary>
        protected override string GetSumSqlString() { return string.Empty; }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? dtBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (dtBeginDate.HasValue) beginDate = dtBeginDate.Value;
            }
            // @from is sent as date-only text, so any time part of beginDate is dropped.
            parms.Add(new SqlParameter("@from", beginDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? dtEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (dtEndDate.HasValue)
                {
                    // Today or later uses time when one is given, and any earlier day D becomes D
                    // 23:59:59; @to keeps hours, minutes and seconds.
                    if (DateTime.Compare(dtEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dtEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@to", endDate.ToString("yyyy-MM-dd HH:mm:ss")));

            // Keys here are camelCase (timeType, branchNo, saleId), and a key that is present is
            // used even when its value is empty.
            if (conditions.ContainsKey("timeType"))
            {
                parms.Add(new SqlParameter("@time_type", conditions["timeType"].ToObject<string>()));
            }
            else
            {
                parms.Add(new SqlParameter("@time_type", DBNull.Value));
            }
            if (conditions.ContainsKey("branchNo"))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                // When branchNo is absent the value % is passed, which is the same as passing an
                // empty branchNo.
                parms.Add(new SqlParameter("@branch_no", "%"));
            }
            if (conditions.ContainsKey("saleId"))
            {
                parms.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@sale_id", "%"));
            }
            // Project is always null and plan type always W, and callers cannot change either
            // through conditions.
            parms.Add(new SqlParameter("@project_no", DBNull.Value));
            parms.Add(new SqlParameter("@plan_type", "W"));

            return parms;
        }
    }
}
