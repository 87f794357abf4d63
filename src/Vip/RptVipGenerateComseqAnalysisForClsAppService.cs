/*
 * Produces the parameters and SQL text for a period-against-period comparison that calls
 * pr_vip_common_operate_bigcls. Its condition handling, column list, totals and sort match the
 * branch version; only the procedure name differs. GetSPParams returns exactly the seven names
 * used in the exec string, filling gaps with NULL. The select and totals read the global temp
 * table ##RptVipGenerateComseqAnalysis, which has to exist and be filled when they run. Besides
 * the overall cust_ and vip_num figures, the select returns vip_ and notvip_ or nvip_ column
 * groups.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipGenerateComseqAnalysisForClsAppService : BaseReportAppService<RptVipGenerateComseqAnalysisDTO>
    {
        /// <summary>
        /// Parameters are built in a fixed order: current period, comparison period, then vipFlag,
        /// clsNo and tempTable. The final loop adds the gaps. Only conditions and time are read.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            // A missing or blank key sends NULL. The 1900-01-01 default covers only text
            // that parses to no date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            { 
                // The token is read twice: first as text for the blank check, and here as a
                // nullable date.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime from = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue)
                    from = beginDate.Value;
                result.Add(new SqlParameter("@from", from));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime to = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate.HasValue)
                {
                    // An end date of today or later becomes time when time is supplied, so the
                    // bound is that exact moment. With time null, any end date, future ones
                    // included, gets the end-of-day value below.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                    {
                        // For example, an end date at midnight of some earlier day turns into
                        // 23:59:59 of that day, so all of that day up to its last whole second is
                        // kept.
                        to = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@to", to));
            }

            if (conditions.ContainsKey("beginDate2") && !string.IsNullOrEmpty(conditions["beginDate2"].ToObject<string>()?.Trim()))
            {
                DateTime? beginDate = conditions["beginDate2"].ToObject<DateTime?>();
                DateTime from = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue)
                    from = beginDate.Value;
                // The comparison period takes the same floor and parsing rules as the current one.
                result.Add(new SqlParameter("@from_last", from));
            }

            if (conditions.ContainsKey("endDate2") && !string.IsNullOrEmpty(conditions["endDate2"].ToObject<string>()?.Trim()))
            {
                DateTime? endDate = conditions["endDate2"].ToObject<DateTime?>();
                DateTime to = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate.HasValue)
                {
                    // Same cap as for endDate, so a comparison period ending today also stops at
                    // time.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                    {
                        to = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@to_last", to));
            }

            if (conditions.ContainsKey("vipFlag"))
            { 
                // Only presence is tested, so a blank vipFlag is passed on as "" and not as NULL.
                result.Add(new SqlParameter("@vip_flag", conditions["vipFlag"].ToObject<string>()));
            }

            if (conditions.ContainsKey("clsNo"))
            { 
                // Trimming and a trailing % turn " 3 " into "3%", a LIKE prefix. An empty clsNo
                // gives "%" rather than NULL.
                result.Add(new SqlParameter("@cls_no", conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("tempTable"))
            {
                // tempTable is passed through untouched, with no trim or blank check.
                result.Add(new SqlParameter("@temp_table", conditions["tempTable"].ToObject<string>()));
            }

            // Kept last so it only adds what the branches above skipped. Exists prevents a second
            // binding of any name.
            foreach (string name in new[] { "@from", "@to", "@from_last", "@to_last", "@cls_no", "@vip_flag", "@temp_table" })
                if (!result.Exists(p => p.ParameterName == name)) result.Add(new SqlParameter(name, DBNull.Value));
            return result;
        }

        protected override string GetSPSqlString()
        {
            // All seven names must be bound; absent or blank conditions are sent as NULL.
            return @"exec pr_vip_common_operate_bigcls @from=@from,@to=@to,@from_last=@from_last,@to_last=@to_last,@cls_no=@cls_no,@vip_flag=@vip_flag,@temp_table=@temp_table;";
        }

        /// <summary>
        /// The arguments are unused. All filtering happens through the procedure parameters, and
        /// the select has no where clause.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Every listed column must exist in the temp table, or the select fails.
            return @"select
                        cond_id,item_clsno,item_clsname,
			            vip_num,vip_num_last,vip_num_rate, cust_num,cust_num_last,cust_num_rate,
			            cust_amount,cust_amount_last,cust_amount_rate, cust_qty,cust_qty_last,cust_qty_rate,
			            cust_price,cust_price_last,cust_price_rate, 
			            vip_ct_num,vip_ct_num_last,vip_ct_num_rate, nvip_ct_num,nvip_ct_num_last,nvip_ct_num_rate,
			            vip_amount,vip_amount_last,vip_amount_rate, notvip_amount,notvip_amount_last,notvip_amount_rate,
			            vip_cust_qty,vip_cust_qty_last,vip_cust_qty_rate, notvip_cust_qty,notvip_cust_qty_last,notvip_cust_qty_rate,
			            vip_cust_price,vip_cust_price_last,vip_cust_price_rate, notvip_cust_price,notvip_cust_price_last,notvip_cust_price_rate
                    from ##RptVipGenerateComseqAnalysis";
        }

        protected override string GetSumSqlString()
        {
            // For each group, the rate is the last-period sum over the current-period sum, forced
            // to 0 when the current sum is 0 or NULL so no division by zero occurs. For example,
            // notvip_amount 500 with notvip_amount_last 250 gives 250/500, which is 0.5 for
            // decimal columns. cust_price, vip_cust_price and notvip_cust_price get no total.
            return @"sum(cust_amount) as cust_amount,
                    sum(cust_amount_last) as cust_amount_last,
                    case when isnull(sum(cust_amount),0)=0 then 0 else isnull(sum(cust_amount_last),0)/isnull(sum(cust_amount),0) end as cust_amount_rate,
                    sum(cust_qty) as cust_qty,
                    sum(cust_qty_last) as cust_qty_last,
                    case when isnull(sum(cust_qty),0)=0 then 0 else isnull(sum(cust_qty_last),0)/isnull(sum(cust_qty),0) end as cust_qty_rate,
                    sum(cust_num) as cust_num,
                    sum(cust_num_last) as cust_num_last,
                    case when isnull(sum(cust_num),0)=0 then 0 else isnull(sum(cust_num_last),0)/isnull(sum(cust_num),0) end as cust_num_rate,
                    sum(vip_num) as vip_num,
                    sum(vip_num_last) as vip_num_last,
                    case when isnull(sum(vip_num),0)=0 then 0 else isnull(sum(vip_num_last),0)/isnull(sum(vip_num),0) end as vip_num_rate,
                    sum(vip_ct_num) as vip_ct_num,
                    sum(vip_ct_num_last) as vip_ct_num_last,
                    case when isnull(sum(vip_ct_num),0)=0 then 0 else isnull(sum(vip_ct_num_last),0)/isnull(sum(vip_ct_num),0) end as vip_ct_num_rate,
                    sum(nvip_ct_num) as nvip_ct_num,
                    sum(nvip_ct_num_last) as nvip_ct_num_last,
                    case when isnull(sum(nvip_ct_num),0)=0 then 0 else isnull(sum(nvip_ct_num_last),0)/isnull(sum(nvip_ct_num),0) end as nvip_ct_num_rate,
                    sum(vip_amount) as vip_amount,
                    sum(vip_amount_last) as vip_amount_last,
                    case when isnull(sum(vip_amount),0)=0 then 0 else isnull(sum(vip_amount_last),0)/isnull(sum(vip_amount),0) end as vip_amount_rate,
                    sum(notvip_amount) as notvip_amount,
                    sum(notvip_amount_last) as notvip_amount_last,
                    case when isnull(sum(notvip_amount),0)=0 then 0 else isnull(sum(notvip_amount_last),0)/isnull(sum(notvip_amount),0) end as notvip_amount_rate,
                    sum(vip_cust_qty) as vip_cust_qty,
                    sum(vip_cust_qty_last) as vip_cust_qty_last,
                    case when isnull(sum(vip_cust_qty),0)=0 then 0 else isnull(sum(vip_cust_qty_last),0)/isnull(sum(vip_cust_qty),0) end as vip_cust_qty_rate,
                    sum(notvip_cust_qty) as notvip_cust_qty,
                    sum(notvip_cust_qty_last) as notvip_cust_qty_last,
                    case when isnull(sum(notvip_cust_qty),0)=0 then 0 else isnull(sum(notvip_cust_qty_last),0)/isnull(sum(notvip_cust_qty),0) end as notvip_cust_qty_rate";
        }

        /// <summary>
        /// The default order is cond_id ascending, and cond_id is among the columns the select
        /// returns.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "cond_id asc";
        }
    }
}
