/*
 * Supplies the query pieces for the per-member RFM report: a stored procedure call whose named
 * parameters come from GetSPParams, a select over the global temporary table
 * ##RptVipRFMAnalysisVip, a default sort by card number, and no totals query. HandleExportDatas
 * rewrites each row's R, F and M flags into arrows and its one-letter member type into a Chinese
 * label, changing the list in place. Date and branch handling in GetSPParams follows the same
 * rules as the RFM dimension report, with a member type prefix in place of the dimension and range
 * arguments.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员RFM分析表
    /// </summary>
    public class RptVipRFMAnalysisVipAppService : BaseReportAppService<RptVipRFMAnalysisVipDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Unfiltered read of the temporary table; filtering happens only through the procedure
            // arguments.
            string sql = @" select card_id, vip_name,vip_sex, mobile, r_flag, f_flag, m_flag,vip_type from ##RptVipRFMAnalysisVip ";

            return sql;
        }

        protected override string GetDefaultSort()
        {
            // Default ordering column: the member card number.
            return "card_id";
        }

        protected override string GetSumSqlString()
        {
            // Empty string: no totals statement for this report.
            return "";
        }

        protected override string GetSPSqlString()
        {
            // Its four parameter names must match those added in GetSPParams, or the EXEC has an
            // unfilled parameter.
            string sql = @" EXEC dbo.pr_vip_rfm_analyze @from = @beginDate, @to = @endDate, @branch_no = @branchNo, @vip_type = @vipType";

            return sql;
        }


        protected override void HandleExportDatas(List<RptVipRFMAnalysisVipDTO> lst)
        {
            foreach (var item in lst)
            {
                // Only the exact value N maps to a down arrow; any other value, including null or
                // a lowercase n, becomes an up arrow.
                if (item.f_flag == "N")
                {
                    item.f_flag = "↓";
                }
                else
                {
                    item.f_flag = "↑";
                }
                if (item.m_flag == "N")
                {
                    item.m_flag = "↓";
                }
                else
                {
                    item.m_flag = "↑";
                }
                if (item.r_flag == "N")
                {
                    item.r_flag = "↓";
                }
                else
                {
                    item.r_flag = "↑";
                }
                // Codes A to H become display labels; any other code, or null, is left unchanged.
                switch (item.vip_type)
                {
                    case "A":
                        item.vip_type = "重要价值会员";
                        break;
                    case "B":
                        item.vip_type= "重要发展会员";
                        break;
                    case "C":
                        item.vip_type= "重要保持会员";
                        break;
                    case "D":
                        item.vip_type= "重要挽留会员";
                        break;
                    case "E":
                        item.vip_type= "一般价值会员会员";
                        break;
                    case "F":
                        item.vip_type= "一般发展会员";
                        break;
                    case "G":
                        item.vip_type= "一般保持会员";
                        break;
                    case "H":
                        item.vip_type= "一般挽留会员";
                        break;
                }
            }
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            #region 查询条件

            // Open-range fallbacks used when a date is missing, blank or converts to no value.
            DateTime beginDay = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDay = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? beginDate;
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate.HasValue)
                    beginDay = beginDate.Value;
            }
            // Date-only string, so any time part of the chosen start is dropped.
            sqlParams.Add(new SqlParameter("@beginDate", beginDay.ToString("yyyy-MM-dd")));

            DateTime? endDate;
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate.HasValue)
                {
                    // An end date of today or later with a time given sends that time; an earlier
                    // end date, or a missing time, sends that day at 23:59:59; with no end date
                    // the fallback bound stays.
                    var compareValue = DateTime.Compare(endDate.Value, DateTime.Now.Date);
                    if (compareValue >= 0 && time.HasValue)
                    {
                        endDay = time.Value;
                    }
                    else
                    {
                        endDay = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            sqlParams.Add(new SqlParameter("@endDate", endDay.ToString("yyyy-MM-dd HH:mm:ss")));

            //门店
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrEmpty(conditions["branchNo"].ToObject<string>().Trim()))
            {
                // Trailing % (a SQL LIKE wildcard) for prefix matching, so 01 becomes 01%; % alone
                // when no branch is given.
                sqlParams.Add(new SqlParameter("@branchNo", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@branchNo", "%"));
            }

            //会员类型
            if (conditions.ContainsKey("vipType") && !string.IsNullOrEmpty(conditions["vipType"].ToObject<string>().Trim()))
            {
                // Member type also gets a trailing %, so an empty choice sends % rather than SQL
                // NULL, unlike the dimension and range arguments of the other report.
                sqlParams.Add(new SqlParameter("@vipType", conditions["vipType"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@vipType", "%"));
            }

            #endregion

            return sqlParams;
        }
    }
}
