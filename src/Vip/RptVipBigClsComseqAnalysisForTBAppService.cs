/*
 * Builds the stored-procedure parameters and SQL text for a report that compares current and
 * previous figures per item class: amount, quantity, customer count, price and member count, each
 * with a rate. GetSPParams turns the request conditions into @to, @period, @temp_table and a fixed
 * @type_id of "0" for the pr_vip_bigcls_comseq_analyze call in GetSPSqlString. GetSqlString reads
 * the result columns from the ##RptVipBigClsComseqAnalysis table, and GetSumSqlString supplies the
 * total-row aggregates. HandleExportDatas replaces period codes with readable labels for export.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Vip;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 大类商品销售对比
    /// </summary>
    public class RptVipBigClsComseqAnalysisForTBAppService : BaseReportAppService<RptVipBigClsComseqAnalysisDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // A parameter is added only when its key is present in conditions; @type_id is the one
            // parameter added in every case.
            List<SqlParameter> param = new List<SqlParameter>();
            // A "date" key holding only whitespace is treated as absent, so no @to parameter is
            // sent. A null token is treated as absent as well.
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>()?.Trim()))
            {
                DateTime? dateFrom = conditions["date"].ToObject<DateTime?>();
                // Upper bound sent as @to when the date token converts to null; any parsed date
                // replaces it.
                DateTime timeTo = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dateFrom != null)
                {
                    // For today or a later date, the passed-in time becomes the cutoff when one is
                    // given. Otherwise the cutoff is the end of dateFrom's day, so a past date at
                    // 00:00:00 becomes 23:59:59 of that day. The offsets are added to whatever
                    // time dateFrom already carries, so 10:00:00 becomes 09:59:59 on the next day.
                    if (DateTime.Compare(dateFrom.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        timeTo = time.Value;
                    }
                    else
                    {
                        timeTo = (dateFrom.Value).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@to", timeTo));
            }
            if (conditions.ContainsKey("period"))
            {
                param.Add(new SqlParameter("@period", conditions["period"].ToObject<string>()));
            }
            if (conditions.ContainsKey("tempTable"))
            {
                param.Add(new SqlParameter("@temp_table", conditions["tempTable"].ToObject<string>()));
            }
            // Fixed at "0" for this report whatever the conditions hold.
            param.Add(new SqlParameter("@type_id", "0"));

            return param;
        }

        protected override string GetSPSqlString()
        {
            // The named parameters are bound from the list GetSPParams returns, so each name here
            // has to match one it adds.
            return "exec pr_vip_bigcls_comseq_analyze @to=@to,@period=@period,@type_id=@type_id,@temp_table=@temp_table;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // The selected column names match the RptVipBigClsComseqAnalysisDTO property names one
            // for one. The ## prefix marks a SQL Server global temporary table, which other
            // sessions can see.
            return @"select 
                        cond_id,
                        period,
                        item_clsno,
                        item_clsname,
                        cust_amount,
                        cust_amount_last,
                        cust_amount_rate,
                        cust_qty,
                        cust_qty_last,
                        cust_qty_rate,
                        cust_num,
                        cust_num_last,
                        cust_num_rate,
                        cust_price,
                        cust_price_last,
                        cust_price_rate,
                        vip_num,
                        vip_num_last,
                        vip_num_rate 
                    from ##RptVipBigClsComseqAnalysis";
        }

        protected override string GetSumSqlString()
        {
            // Each rate is (current total - previous total) / previous total, set to 0 when the
            // previous total is 0 or null. For example, cust_amount 120 against cust_amount_last
            // 100 gives 0.2. The three cust_price columns get no total.
            return @"sum(cust_amount) as cust_amount,
                    sum(cust_amount_last) as cust_amount_last,
                    case when isnull(sum(cust_amount_last),0)=0 then 0 else (isnull(sum(cust_amount),0)-isnull(sum(cust_amount_last),0))/isnull(sum(cust_amount_last),0) end as cust_amount_rate,
                    sum(cust_qty) as cust_qty,
                    sum(cust_qty_last) as cust_qty_last,
                    case when isnull(sum(cust_qty_last),0)=0 then 0 else (isnull(sum(cust_qty),0)-isnull(sum(cust_qty_last),0))/isnull(sum(cust_qty_last),0) end as cust_qty_rate,
                    sum(cust_num) as cust_num,
                    sum(cust_num_last) as cust_num_last,
                    case when isnull(sum(cust_num_last),0)=0 then 0 else (isnull(sum(cust_num),0)-isnull(sum(cust_num_last),0))/isnull(sum(cust_num_last),0) end as cust_num_rate,
                    sum(vip_num) as vip_num,
                    sum(vip_num_last) as vip_num_last,
                    case when isnull(sum(vip_num_last),0)=0 then 0 else (isnull(sum(vip_num),0)-isnull(sum(vip_num_last),0))/isnull(sum(vip_num_last),0) end as vip_num_rate";
        }

        protected override string GetDefaultSort()
        {
            return "cond_id asc";
        }

        protected override void HandleExportDatas(List<RptVipBigClsComseqAnalysisDTO> lst)
        {
            if (lst != null && lst.Count > 0)
            {
                foreach (var item in lst)
                {
                    // Codes "0", "1" and "2" become the day, week and month labels, and any other
                    // value, null included, becomes the year label. The code is overwritten in
                    // place, so running this twice on the same list turns every row into the year
                    // label.
                    if ("0".Equals(item.period))
                    {
                        item.period = "日";
                    }
                    else if ("1".Equals(item.period))
                    {
                        item.period = "周";
                    }
                    else if ("2".Equals(item.period))
                    {
                        item.period = "月";
                    }
                    else
                    {
                        item.period = "年";
                    }
                }
            }
        }
    }

    public class RptVipBigClsComseqAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// Holds one report row. Only the three cust_price fields are nullable, so those are the
        /// only fields that can keep a missing value instead of a number.
        /// </summary>
        public int cond_id { get; set; }
        public string period { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal cust_amount { get; set; }
        public decimal cust_amount_last { get; set; }
        public decimal cust_amount_rate { get; set; }
        public decimal cust_qty { get; set; }
        public decimal cust_qty_last { get; set; }
        public decimal cust_qty_rate { get; set; }
        public decimal cust_num { get; set; }
        public decimal cust_num_last { get; set; }
        public decimal cust_num_rate { get; set; }
        public decimal? cust_price { get; set; }
        public decimal? cust_price_last { get; set; }
        public decimal? cust_price_rate { get; set; }
        public decimal vip_num { get; set; }
        public decimal vip_num_last { get; set; }
        public decimal vip_num_rate { get; set; }
    }
}
