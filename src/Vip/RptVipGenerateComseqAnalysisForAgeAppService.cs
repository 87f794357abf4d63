/*
 * Maps the report's JSON filter conditions to the seven parameters of a stored procedure call. The
 * call sets a current period (beginDate to endDate) against a comparison period (beginDate2 to
 * endDate2). The class also supplies the select, the totals and the sort text for reading the
 * global temp table ##RptVipGenerateComseqAnalysis. GetSPParams and GetSPSqlString must agree on
 * the same names. The select names a fixed global temp table, so whatever fills that table has to
 * run before the select does.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipGenerateComseqAnalysisForAgeAppService : BaseReportAppService<RptVipGenerateComseqAnalysisDTO>
    {
        /// <summary>
        /// Optional keys are added in the order they are checked here, and the closing loop binds
        /// whatever is still missing. The time argument matters only for end dates of today or
        /// later, and the operator, branch and area arguments are not read.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            // The date is read only when the key exists and its text is non-blank, so a blank or
            // absent beginDate sends @from as NULL; the 1900-01-01 default applies only when the
            // text does not parse to a value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            { 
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
                    // An end date of today or later is cut to time when time is given, so the
                    // range stops at that moment instead of at the end of the day. With no time,
                    // even a future end date takes the else branch.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                    {
                        // For example, an end date at midnight of a past day becomes 23:59:59 of
                        // that day, so the whole day is included up to its last whole second.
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
                result.Add(new SqlParameter("@from_last", from));
            }

            if (conditions.ContainsKey("endDate2") && !string.IsNullOrEmpty(conditions["endDate2"].ToObject<string>()?.Trim()))
            {
                DateTime? endDate = conditions["endDate2"].ToObject<DateTime?>();
                DateTime to = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate.HasValue)
                {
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
                // Only the key's presence is checked, so a blank vipFlag is sent as the empty
                // string rather than NULL.
                result.Add(new SqlParameter("@vip_flag", conditions["vipFlag"].ToObject<string>()));
            }

            if (conditions.ContainsKey("clsNo"))
            { 
                // Trims and appends %, so " 01 " becomes "01%", a LIKE prefix. An empty clsNo
                // becomes "%" rather than NULL.
                result.Add(new SqlParameter("@cls_no", conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("tempTable"))
            {
                result.Add(new SqlParameter("@temp_table", conditions["tempTable"].ToObject<string>()));
            }
 
            // Runs after every condition, so it only fills gaps. Exists skips names already added,
            // so each of the seven ends up bound exactly once.
            foreach (string name in new[] { "@from", "@to", "@from_last", "@to_last", "@cls_no", "@vip_flag", "@temp_table" })
                if (!result.Exists(p => p.ParameterName == name)) result.Add(new SqlParameter(name, DBNull.Value));
            return result;
        }

        /// <summary>
        /// Every parameter named here must also be in the SqlParameter list. GetSPParams sends NULL
        /// for any key that is absent or blank.
        /// </summary>
        protected override string GetSPSqlString()
        {
            return @"exec pr_vip_common_operate_age @from=@from,@to=@to,@from_last=@from_last,@to_last=@to_last,@cls_no=@cls_no,@vip_flag=@vip_flag,@temp_table=@temp_table;";
        }

        /// <summary>
        /// None of the arguments are read. Filters reach the data only through the procedure
        /// parameters, and this query reads the fixed temp table as it stands.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return @"select 
                        cond_id,item_clsno,item_clsname,
                        cust_amount,cust_amount_last,cust_amount_rate,
                        cust_qty,cust_qty_last,cust_qty_rate,
                        cust_num,cust_num_last,cust_num_rate,
                        cust_price,cust_price_last,cust_price_rate,
                        vip_num,vip_num_last,vip_num_rate 
                    from ##RptVipGenerateComseqAnalysis";
        }

        protected override string GetSumSqlString()
        {
            // Each rate is the last-period sum over the current-period sum, or 0 when the current
            // sum is 0 or NULL, which avoids a divide by zero. For example, cust_amount 200 and
            // cust_amount_last 150 give 150/200, which is 0.75 for decimal columns. cust_price
            // gets no total.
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
                    case when isnull(sum(vip_num),0)=0 then 0 else isnull(sum(vip_num_last),0)/isnull(sum(vip_num),0) end as vip_num_rate";
        }

        /// <summary>
        /// Rows sort by cond_id, lowest first. cond_id is among the columns the select returns.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "cond_id asc";
        }
    }
}
