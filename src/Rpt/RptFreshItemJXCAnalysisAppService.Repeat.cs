/*
 * Gives the data-specific parts of a daily item movement report: a totals select list of summed
 * quantity and amount columns plus two ratios, a default sort, and the SQL parameters for its
 * filters. GetParams always emits @beginDate and @endDate, falling back to far-off bounds when a
 * date is missing. Each optional filter is added only when its key holds non-blank text. Code-like
 * filters get a trailing %, while item_brand is sent exactly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptFreshItemJXCAnalysisAppService : BaseReportAppService<RptFreshItemJXCAnalysisDTO>
    {

        protected override string GetSumSqlString()
        {
            // The ratios are rebuilt from summed parts, not summed per row: profit_per is
            // SUM(avg_profit_amt) over SUM(so_amt+pos_amt-pos_ret_amt), so profit 30 with so 100,
            // pos 50 and pos_ret 50 gives 30/100 = 0.3. jo_rate is SUM(oo_amt) over
            // SUM(oo_qty*cost_price + net sales + pi_amt). A zero denominator yields 0 instead of
            // a divide error.
            return @"
                     SUM(pi_qty) AS pi_qty,
                     SUM(pi_amt) AS pi_amt,
                     SUM(so_qty) AS so_qty,
                     SUM(so_amt) AS so_amt,
                     SUM(mi_qty) AS mi_qty,
                     SUM(mi_amt) AS mi_amt,
                     SUM(mo_qty) AS mo_qty,
                     SUM(mo_amt) AS mo_amt,
                     SUM(pos_qty) AS pos_qty,
                     SUM(pos_amt) AS pos_amt,
                     SUM(pos_ret_qty) AS pos_ret_qty,
                     SUM(pos_ret_amt) AS pos_ret_amt,
                     SUM(pos_send_qty) AS pos_send_qty,
                     SUM(pos_send_amt) AS pos_send_amt,
                     SUM(oo_qty) AS oo_qty,
                     SUM(oo_amt) AS oo_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,
                     SUM(avg_profit_amt) AS avg_profit_amt,
                     SUM(cost_change_amt) AS cost_change_amt,
                     SUM(compute_settle_amt) as compute_settle_amt,
                     SUM(sale_total) as sale_total,
                     SUM(kb_sale_amt) as kb_sale_amt,
                     (case SUM(isnull(so_amt,0)+isnull(pos_amt,0)-isnull(pos_ret_amt,0)) when 0 then 0 else 
                     (SUM(avg_profit_amt)/SUM(isnull(so_amt,0)+isnull(pos_amt,0)-isnull(pos_ret_amt,0))) end) as profit_per,
                     (case SUM((ISNULL(oo_qty,0) * isnull(cost_price,0))+(ISNULL(so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0))+isnull(pi_amt,0)) when 0 then 0.00 else 
                     SUM(oo_amt)/SUM((ISNULL(oo_qty,0) * isnull(cost_price,0))+(ISNULL(so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0))+isnull(pi_amt,0)) end) as jo_rate";
        }


        protected override string GetDefaultSort()
        {


            // oper_date leads the sort, so rows come out day by day, with item_no ordering within
            // each day.
            return "oper_date asc,item_no asc";
        }



        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {



            List<SqlParameter> LStSqlPas = new List<SqlParameter>();



            //如果beginDate是錯誤格式 會出錯 
            DateTime minDateTime = new DateTime(1900, 1, 1, 0, 0, 0);//自行定義
            // These bounds are sent whenever a date filter is absent, so both date parameters
            // always exist.
            DateTime maxDateTime = new DateTime(9999, 1, 1, 0, 0, 0);//自行定義

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? DB = conditions["beginDate"].ToObject<DateTime?>();
                if (DB != null)
                {
                    minDateTime = (DateTime)DB;//轉換類型為DateTime
                }
            }
            // @beginDate is added unconditionally, unlike the optional filters below.
            LStSqlPas.Add(new SqlParameter("@beginDate", minDateTime));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? DE = conditions["endDate"].ToObject<DateTime?>();
                if (DE != null)
                {
                    DateTime De = (DateTime)DE;//轉換類型為DateTime

                    // An end date of today or later, with a time supplied, caps the range at that
                    // moment. Otherwise, including when time is null, the end date is stretched to
                    // 23:59:59 so the whole last day is included.
                    if (DateTime.Compare(De, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        maxDateTime = (DateTime)time;
                    }
                    else
                    {
                        maxDateTime = ((DateTime)DE).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }

            // @endDate is always added, holding either the default, the supplied time or the end
            // of the chosen day.
            LStSqlPas.Add(new SqlParameter("@endDate", maxDateTime));








            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // item_brand is matched exactly, with no wildcard.
                LStSqlPas.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no, item_clsno, item_no, sup_no and branch_area all get a trailing %, so
                // a branch value of 01 is sent as 01%.
                LStSqlPas.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                LStSqlPas.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                LStSqlPas.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                LStSqlPas.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                LStSqlPas.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }




            // Apart from the two dates, only parameters for filters actually set are returned. The
            // WHERE builder in GetSqlString checks the same keys, so both must change together.
            return LStSqlPas;
        }
    }
}
