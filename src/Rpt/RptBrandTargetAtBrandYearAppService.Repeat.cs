/*
 * Supplies the totals list, the default sort by code_id and the filter parameters for the yearly
 * brand target report.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBrandTargetAtBrandYearAppService : BaseReportAppService<RptBrandTargetAtBrandYearDTO>
    {
        protected override string GetSumSqlString()
        {
            // Totals cover the target and actual amounts; the percentage column is text and is not
            // summed.
            var sunSqlView = "sum(targetamt) as targetamt,sum(yearamt) as yearamt ";
            return sunSqlView;
        }

        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            // Parameters are added only for keys that are present and non-blank; values are
            // trimmed and get no wildcard. item_brand maps to @code_id, and year_month, which here
            // holds a year, maps to @year_month.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@code_id", conditions["item_brand"].ToObject<string>().Trim()));                         //品牌
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));                            //年份
            }
            return paramList;
        }
    }
}
