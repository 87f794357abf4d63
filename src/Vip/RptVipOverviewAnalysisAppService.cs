/*
 * A member overview report runs pr_vip_condition_analyse for a year, a branch prefix and a
 * salesman prefix, then reads ##RptVipOverviewAnalysis into RptVipOverviewAnalysisDTO rows ordered
 * by cond_id. Unlike the other reports here, it supplies SUM expressions for its three count
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员概况分析
    /// </summary>
    public class RptVipOverviewAnalysisAppService : BaseReportAppService<RptVipOverviewAnalysisDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            if (conditions.ContainsKey("year"))
            {
                // Here the year is converted to int, not passed as a string, so a non-numeric year
                // fails at this conversion.
                spParams.Add(new SqlParameter("@year", conditions["year"].ToObject<int>()));
            }
            if (conditions.ContainsKey("branchNo"))
            {
                // Branch and salesman ids become prefix patterns with a trailing %, e.g. "01" is
                // sent as "01%".
                spParams.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("saleId"))
            {
                spParams.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            return spParams;
        }
        protected override string GetSPSqlString()
        {
            StringBuilder sbSql = new StringBuilder();
            // References three parameters, but only the conditions present are bound; no NULL
            // defaults are added.
            sbSql.Append("execute pr_vip_condition_analyse @year=@year,@branch_no=@branch_no,@sale_id=@sale_id;");
            return sbSql.ToString();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return @"select 
                        cond_id,
                        cond_name,
                        vip_num,
                        rebuy_num,
                        sleep_num 
                    from ##RptVipOverviewAnalysis";
        }
        protected override string GetSumSqlString()
        {
            // Column expressions for a totals row, one SUM per count column, named to match the
            // DTO properties.
            return @"sum(vip_num) as vip_num,
                    sum(rebuy_num) as rebuy_num,
                    sum(sleep_num) as sleep_num";
        }

        protected override string GetDefaultSort()
        {
            return "cond_id asc";
        }
    }
}
