/*
 * Runs the stored procedure pr_vip_bigcls_comseq_analyze with an end time, a period, a temp-table
 * name and a fixed type id, then reads rows from the global temporary table
 * ##RptVipBigClsComseqAnalysis. Each row holds current figures, their _last counterparts and _rate
 * columns. GetSumSqlString totals these figures and rebuilds the rates from the totals.
 * HandleExportDatas replaces numeric period codes with one-character labels before export.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipBigClsComseqAnalysisForHBAppService : BaseReportAppService<RptVipBigClsComseqAnalysisDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var spParams = new List<SqlParameter>();
            // The date condition is used only when it is present and not blank after trimming;
            // otherwise no @to parameter is added.
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["date"].ToObject<DateTime?>();
                // This far-future default survives only when the date token converts to null.
                DateTime to = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, when a time is supplied, is replaced by that
                    // time. Any earlier date, or a later date with no time, becomes the last
                    // second of that day. For example, a past date D gives D 23:59:59, so the
                    // whole of D is included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                        to = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }

                spParams.Add(new SqlParameter("@to", to));

            }
            if (conditions.ContainsKey("period"))
            {
                spParams.Add(new SqlParameter("@period", conditions["period"].ToObject<string>()));
            }
            if (conditions.ContainsKey("tempTable"))
            {
                spParams.Add(new SqlParameter("@temp_table", conditions["tempTable"].ToObject<string>()));

            }
            // The type id is always sent as the string "1", whatever the conditions hold.
            spParams.Add(new SqlParameter("@type_id", "1"));
            return spParams;
        }

        protected override string GetSPSqlString()
        {
            // These placeholder names must match the SqlParameter names added in GetSPParams.
            return "exec pr_vip_bigcls_comseq_analyze @to=@to,@period=@period,@type_id=@type_id,@temp_table=@temp_table;";
        }

        /// <summary>
        /// 拼装SqlString
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员编码</param>
        /// <param name="currentBranchNo">当前仓库</param>
        /// <param name="currentBranchTradeType">当前仓库商品经营类别</param>
        /// <param name="isAreaLogin">是否是区域经理登录</param>
        /// <param name="currentAreaNo">当前区域</param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select 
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
                    from ##RptVipBigClsComseqAnalysis");

            return sb.ToString();
        }

        protected override string GetSumSqlString()
        {
            // Totals each amount, quantity, count and member column and rebuilds each rate from
            // the totals as (sum - sum_last) / sum_last. It returns 0 when the previous total is
            // null or zero, which avoids division by zero. For example, totals of 150 and 100 give
            // 0.5, so per-row rates are never averaged.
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

        /// <summary>
        /// Rewrites the period codes in place before export: "0" becomes 日, "1" becomes 周 and "2"
        /// becomes 月. A null or empty list is left untouched.
        /// </summary>
        protected override void HandleExportDatas(List<RptVipBigClsComseqAnalysisDTO> lst)
        {
            if (lst != null && lst.Count > 0)
            {
                foreach (RptVipBigClsComseqAnalysisDTO item in lst)
                {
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
                        // Any other value, including null or an already translated label, falls
                        // through to 年.
                        item.period = "年";
                    }
                }
            }
        }

    }
}
