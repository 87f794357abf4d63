/*
 * Supplies the supplier sales ranking day-sum report with its grand-total columns, its default
 * sort column and the SQL parameters built from the caller's filter conditions. The base report
 * service combines these pieces. GetParams turns the date range into a pair of datetime bounds
 * that are always present. Each non-blank text filter becomes a LIKE prefix parameter. The
 * parameter names must match the ones the report's WHERE clause refers to.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSupplierSaleRankingDaySumAppService : BaseReportAppService<RptSupplierSaleRankingDaySumDTO>
    {
        protected override string GetSumSqlString()
        {
            // The total profit rate is recomputed from the summed profit and summed sales rather
            // than by adding up the row rates, and the CASE returns 0 when total sales are zero so
            // the division never fails. Example: profit 30 on sales 200 gives 0.15.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) as avg_rate,SUM(kb_sale_amt) AS kb_sale_amt";
        }
        protected override string GetDefaultSort()
        {
            // The default order is by supplier number when the caller gives no sort.
            return "supcust_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            DateTime? nullable;
            // When beginDate is missing or blank, this far-past default leaves the lower end of
            // the range open.
            DateTime? minValue = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                nullable = conditions["beginDate"].ToObject<DateTime?>();
                // If the text does not parse to a value, the default stays in place.
                minValue = nullable.HasValue ? nullable.GetValueOrDefault() : minValue;
            }
            list.Add(new SqlParameter("@beginDate", minValue));
            // The far-future default leaves the upper end open when endDate is missing, blank or
            // unparsable.
            DateTime? maxValue = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                nullable = conditions["endDate"].ToObject<DateTime?>();
                if (nullable.HasValue)
                {
                    DateTime? nullable1 = nullable;
                    DateTime now = DateTime.Now;
                    // When the end date is today or later and the caller passed a time, that time
                    // becomes the upper bound, so the range stops at the given moment instead of
                    // running to the end of the day.
                    if ((nullable1.HasValue ? nullable1.GetValueOrDefault() >= now.Date : false) && time.HasValue)
                        maxValue = time;
                    else
                    {
                        nullable = conditions["endDate"].ToObject<DateTime?>();
                        DateTime? nullable2 = nullable;
                        // Otherwise the bound moves to 23:59:59 on the end date so that every
                        // record of that day falls inside the range.
                        maxValue = nullable2.HasValue ? nullable2.GetValueOrDefault().AddHours(23).AddMinutes(59).AddSeconds(59) : maxValue;
                    }
                }
            }
            list.Add(new SqlParameter("@endDate", maxValue));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing % for a prefix LIKE. For example, "01" becomes
                // "01%" and matches any code starting with 01. A blank value adds no parameter at
                // all.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim() + '%'));
            }
            // Only the date bounds are always present. Each other parameter exists only when its
            // condition is non-blank.
            return list;
        }
    }
}
