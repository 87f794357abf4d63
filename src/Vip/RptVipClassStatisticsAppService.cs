/*
 * Summarises VIP sales per product class. GetSPParams builds the date range and the class length
 * for the procedure call in GetSPSqlString. GetSqlString reads the global temporary table
 * ##RptVipClassStatistics and derives each row's customer share. GetSumSqlString lists the columns
 * to total, and rows are sorted by cond_id by default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipClassStatisticsAppService : BaseReportAppService<RptVipClassStatisticsDTO>
    {
        /// <summary>
        /// The date rules match the cross-rate report: the defaults span 1900 to year 9999, and an
        /// end date of today or later is capped at time when one is given. Otherwise the end date
        /// runs to 23:59:59 of that day.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, Boolean isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> myParams = new List<SqlParameter>();
            // 开始日期、结束日期
            DateTime dateFrom = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime dateTo = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null)
                    dateFrom = (DateTime)beginDate;
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        dateTo = (DateTime)time;
                    }
                    else
                    {
                        dateTo = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            myParams.Add(new SqlParameter("@from", dateFrom));
            myParams.Add(new SqlParameter("@to", dateTo));
            if (conditions.ContainsKey("flag"))
            {
                // The flag is passed as given, and a missing flag sends DBNull, so the procedure
                // always receives all three arguments.
                myParams.Add(new SqlParameter("@cls_len", conditions["flag"].ToObject<string>()));
            }
            else
            {
                myParams.Add(new SqlParameter("@cls_len", DBNull.Value));
            }
            return myParams;
        }

        protected override string GetSPSqlString()
        {
            return "exec pr_vip_salecls_summary @from=@from, @to=@to, @cls_len=@cls_len;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, Boolean isAreaLogin, string currentAreaNo)
        {
            // cust_percent is cust_amount / total_amount rounded to four places, so 250 of 1000
            // gives 0.2500. A zero total yields 0.0 instead of a divide-by-zero error.
            return @"select 
                        cond_id, item_clsno, item_clsname,
		                vip_salenum, vip_flownum, cust_amount, total_amount,
                        case when total_amount=0 then 0.0 else round(cust_amount/total_amount,4) end as cust_percent
                    from ##RptVipClassStatistics";
        }

        protected override string GetSumSqlString()
        {
            // Only the three additive columns are totalled. total_amount and cust_percent are left
            // out, because adding per-row ratios would not give the overall ratio.
            return
                @"sum(vip_salenum) as vip_salenum,
                    sum(vip_flownum) as vip_flownum,
                    sum(cust_amount) as cust_amount";
        }

        protected override string GetDefaultSort()
        {
            return "cond_id";
        }
    }

    /// <summary>
    /// The numeric properties are nullable, so a NULL column value can be held as null.
    /// </summary>
    public class RptVipClassStatisticsDTO : BaseReportDTO
    {
        public int cond_id { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public Decimal? vip_salenum { get; set; }
        public Decimal? vip_flownum { get; set; }
        public Decimal? cust_amount { get; set; }
        public Decimal? total_amount { get; set; }
        public Decimal? cust_percent { get; set; }
    }
}
