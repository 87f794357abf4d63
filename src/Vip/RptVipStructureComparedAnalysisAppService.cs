/*
 * Builds a VIP structure comparison report between a current date and a compare date. GetSPParams
 * turns the request conditions into SQL parameters whose names match the named arguments in the
 * stored-procedure call from GetSPSqlString. GetSqlString reads the rows back from the global temp
 * table ##RptVipStructureComparedAnalysis and derives growth, share and per-member ratios from the
 * raw counts and amounts. Rows are ordered by sort_id by default.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VIP结构对比分析AppService
    /// </summary>
    public class RptVipStructureComparedAnalysisAppService : BaseReportAppService<RptVipStructureComparedAnalysisDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> sps = new List<SqlParameter>();

            // date is shared by the current-date and compare-date blocks, and each block reassigns
            // it before reading it.
            DateTime? date;
            // A key that is present but blank counts as absent, so no @current_date parameter is
            // added at all.
            if (conditions.ContainsKey("currentDate") && !string.IsNullOrEmpty(conditions["currentDate"].ToObject<string>().Trim()))
            {
                date = conditions["currentDate"].ToObject<DateTime?>();
                // The year-9999 value is kept only when the condition cannot be read as a date.
                DateTime from = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    // A day on or after today uses the supplied time when one is given. Any
                    // earlier day, or a missing time, becomes that day at 23:59:59, so a past day
                    // D covers the whole of D.
                    if (DateTime.Compare((DateTime)date, DateTime.Now.Date) >= 0 && time != null)
                        from = (DateTime)time;
                    else
                        from = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sps.Add(new SqlParameter("@current_date", from));
            }

            // Follows the same blank check and end-of-day rule as the current date, and feeds
            // @compared_date.
            if (conditions.ContainsKey("compareDate") && !string.IsNullOrEmpty(conditions["compareDate"].ToObject<string>().Trim()))
            {
                date = conditions["compareDate"].ToObject<DateTime?>();
                DateTime from = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    if (DateTime.Compare((DateTime)date, DateTime.Now.Date) >= 0 && time != null)
                        from = (DateTime)time;
                    else
                        from = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sps.Add(new SqlParameter("@compared_date", from));
            }

            if (conditions.ContainsKey("branchNo"))
            {
                // A trailing % is added after trimming, so "01" is sent as "01%"; saleId below
                // gets the same treatment.
                sps.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("saleId"))
            {
                sps.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sectionBegin"))
            {
                // The baby-age bounds are sent trimmed and as strings, with no % added.
                sps.Add(new SqlParameter("@baby_age", conditions["sectionBegin"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("sectionEnd"))
            {
                sps.Add(new SqlParameter("@baby_endage", conditions["sectionEnd"].ToObject<string>().Trim()));
            }
            return sps;
        }

        protected override string GetSPSqlString()
        {
            // Each named argument refers to a parameter built in GetSPParams, so names must be
            // changed in both places together.
            return @"execute pr_vip_stru_compared_analyse @current_date=@current_date,@compared_date=@compared_date,@branch_no=@branch_no,@sale_id=@sale_id,@baby_age=@baby_age,@baby_endage=@baby_endage;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Every ratio is rounded to 4 places and yields 0.0 when its divisor is zero. For
            // example, vip_num_compare with vip_num1 of 120 and vip_num2 of 100 is computed as
            // (120-100)/100. per_amount_compare gives 0.0 if either vip_num2 or buy_amount2 is
            // zero. It treats the current per-member amount as 0 when vip_num1 is zero.
            return @"select 
                        sort_id,
	                    card_type,
	                    vip_num1,
	                    vip_num2,
                        case vip_num2 when 0 then 0.0 else round((vip_num1-vip_num2)/vip_num2,4) end as vip_num_compare,
                        case vip_count when 0 then 0.0 else round(vip_num1/vip_count,4) end as vip_num_percent1,
                        case vip_count when 0 then 0.0 else round(vip_num2/vip_count,4) end as vip_num_percent2,
	                    buy_amount1,
	                    buy_amount2,
                        case buy_amount2 when 0 then 0.0 else round((buy_amount1-buy_amount2)/buy_amount2,4) end as buy_amount_compare,
                        case vip_num1 when 0 then 0.0 else round(buy_amount1/vip_num1,4) end as per_amount1,
                        case vip_num2 when 0 then 0.0 else round(buy_amount2/vip_num2,4) end as per_amount2,
                        case when vip_num2=0 or buy_amount2=0 then 0.0 else round(((case vip_num1 when 0 then 0 else buy_amount1/vip_num1 end)-(buy_amount2/vip_num2))/(buy_amount2/vip_num2),4) end as per_amount_compare,
	                    vip_count
                    from ##RptVipStructureComparedAnalysis";
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "sort_id asc";
        }
    }
}
