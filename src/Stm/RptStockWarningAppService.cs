/*
 * Supplies the stock warning report's pieces to the base report service: totals of stock and
 * purchase quantity, ordering by item code, and filter parameters built from the caller's
 * conditions.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockWarningAppService : BaseReportAppService<RptStockWarningDTO>
    {
        /// <summary>
        /// Only these two quantity columns are totalled, each under its own name.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(pur_qty) AS pur_qty";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Missing or blank conditions add no parameter; the values that remain are trimmed before
        /// binding.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Unlike the other filters here, the item code matches anywhere in the value: "12"
                // becomes "%12%".
                parms.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The supcust_no condition is bound as @main_supcust, not @supcust_no, and no
                // bracket parsing is done on it.
                parms.Add(new SqlParameter("@main_supcust", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand is always a prefix match here; no system setting is read.
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            return parms;
        }
    }
}
