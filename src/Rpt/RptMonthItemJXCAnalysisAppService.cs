/*
 * Supplies the report-specific hooks of the monthly item stock movement analysis, overriding the
 * base report service: the aggregate list for the totals row, a default sort by item_no, and the
 * SQL parameters built from the query conditions. Each parameter is added only when its condition
 * key exists and its trimmed value is non-blank, so absent filters produce no parameter at all.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptMonthItemJXCAnalysisAppService : BaseReportAppService<RptMonthJXCAnalysisDTO>
    {

        protected override string GetSumSqlString()
        {
            // Each total keeps the name of the column it sums as its alias, so the totals row
            // carries the same field names as the summed columns.
            return @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt)  AS nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt,SUM(kb_sale_amt) AS kb_sale_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            // The ?. guards against a JSON null, which ToObject<string> turns into null. Month is
            // passed trimmed and without a wildcard, unlike the other text filters.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                // A trailing % is appended, the SQL wildcard for any suffix, so the value acts as
                // a prefix; for example, item_no 123 becomes 123%. Supplier, category, area and
                // brand below work the same way.
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            // item_stock yields a parameter only for the value 1; any other non-blank value is
            // treated the same as leaving the filter out.
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>()?.Trim()))
            {
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    result.Add(new SqlParameter("@item_stock", conditions["item_stock"].ToObject<string>().Trim()));
                }
            }

            return result;
        }
    }
}
