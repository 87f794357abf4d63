/*
 * Builds parameters and SQL text for two per-branch comparison reports that share
 * RptVipBranchComseqAnalysisDTO and the ##RptVipBranchComseqAnalysis table. Both classes call
 * pr_vip_bigcls_comseq_branch with the same date, period and temp-table handling. They differ only
 * in the fixed @type_id they send: "1" from the HB class and "0" from the TB class. In each class,
 * GetSPParams fills the parameters named in GetSPSqlString, GetSqlString selects the branch
 * columns, and GetSumSqlString gives the total-row aggregates. HandleExportDatas swaps period
 * codes for labels before export.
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
    /// 门店销售对比
    /// </summary>
    public class RptVipBranchComseqAnalysisForHBAppService : BaseReportAppService<RptVipBranchComseqAnalysisDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            // A date holding only whitespace counts as absent, so no @to parameter is added.
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                DateTime? dateFrom = conditions["date"].ToObject<DateTime?>();
                // Stays as @to only when the date token converts to null.
                DateTime timeTo = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dateFrom != null)
                {
                    // Today or later, with a time supplied, uses that time as the cutoff. Any
                    // other case adds 23:59:59 to dateFrom, which closes a midnight date at its
                    // last second. The comparison is against local midnight, so a date of today at
                    // any hour takes the first branch.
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
            // "1" is the only value separating this report from
            // RptVipBranchComseqAnalysisForTBAppService.
            param.Add(new SqlParameter("@type_id", "1"));

            return param;
        }

        protected override string GetSPSqlString()
        {
            // The same procedure the TB class calls; the @type_id passed in selects the variant.
            return "exec pr_vip_bigcls_comseq_branch @to=@to,@period=@period,@type_id=@type_id,@temp_table=@temp_table;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // Same shape as the item-class report, with branch_no and branch_name in place of the
            // class columns. The names match RptVipBranchComseqAnalysisDTO.
            return @"select 
                        cond_id,
                        period,
                        branch_no,
                        branch_name,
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
                    from ##RptVipBranchComseqAnalysis";
        }

        protected override string GetSumSqlString()
        {
            // Rates are recomputed from the summed totals rather than added up. For example,
            // vip_num 45 against vip_num_last 50 gives (45 - 50) / 50 = -0.1, and a previous total
            // of 0 or null gives 0. Price columns get no total.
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
            // Orders rows by cond_id ascending when no other sort is applied.
            return "cond_id asc";
        }

        protected override void HandleExportDatas(List<RptVipBranchComseqAnalysisDTO> lst)
        {
            if (lst != null && lst.Count > 0)
            {
                foreach (var item in lst)
                {
                    // "0", "1" and "2" map to the day, week and month labels; every other value,
                    // null included, is labelled as a year.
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

    /// <summary>
    /// 门店销售对比
    /// </summary>
    public class RptVipBranchComseqAnalysisForTBAppService : BaseReportAppService<RptVipBranchComseqAnalysisDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                DateTime? dateFrom = conditions["date"].ToObject<DateTime?>();
                // Upper bound kept only when the date converts to null.
                DateTime timeTo = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dateFrom != null)
                {
                    // A date of today or later, with a time supplied, takes that time as the
                    // cutoff. Otherwise 23:59:59 is added to the date: a midnight date ends at its
                    // last second, while a date carrying 08:00:00 ends at 07:59:59 the next day.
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
            // "0" is what makes this the TB variant of the branch report.
            param.Add(new SqlParameter("@type_id", "0"));

            return param;
        }

        protected override string GetSPSqlString()
        {
            // Shares the procedure with the HB class; only @type_id changes the result.
            return "exec pr_vip_bigcls_comseq_branch @to=@to,@period=@period,@type_id=@type_id,@temp_table=@temp_table;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // Reads the same branch columns and table as the HB class, so both classes fill the
            // same DTO.
            return @"select 
                        cond_id,
                        period,
                        branch_no,
                        branch_name,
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
                    from ##RptVipBranchComseqAnalysis";
        }

        protected override string GetSumSqlString()
        {
            // A previous total of 0 or null yields a rate of 0 instead of a division error. For
            // example, cust_num 30 against cust_num_last 20 gives 0.5.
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

        protected override void HandleExportDatas(List<RptVipBranchComseqAnalysisDTO> lst)
        {
            if (lst != null && lst.Count > 0)
            {
                foreach (var item in lst)
                {
                    // Rewrites each code in place; an unknown code and an already-replaced label
                    // both end up as the year label.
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

    /// <summary>
    /// Row type shared by both branch reports. The three price fields are nullable, while every
    /// other figure is a plain decimal.
    /// </summary>
    public class RptVipBranchComseqAnalysisDTO : BaseReportDTO
    {
        public int cond_id { get; set; }
        public string period { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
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
