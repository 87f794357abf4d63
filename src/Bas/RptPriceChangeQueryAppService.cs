/*
 * Supplies the price change report's settings to BaseReportAppService: an empty summary query, a
 * default sort on item_no, and SQL parameters built from the query conditions. GetParams always
 * emits both date bounds, falling back to very wide defaults, and emits each filter parameter only
 * when its condition is present and not blank.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RptPriceChangeQueryAppService : BaseReportAppService<RptPriceChangeQueryDTO>
    {
        protected override string GetSumSqlString()
        {
            // The base report class receives an empty string as the summary query for this report.
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();
            // With these defaults an unset bound covers every realistic date, so @oper_date_start
            // and @oper_date_end are always present in the result.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A condition counts only if its key exists and its trimmed string is not empty; if
            // the value then converts to a null date, the default is kept.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? bt = conditions["beginDate"].ToObject<DateTime?>();
                if (bt != null) beginDate = (DateTime)bt;
            }
            result.Add(new SqlParameter("@oper_date_start", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? et = conditions["endDate"].ToObject<DateTime?>();
                if (et != null)
                {
                    // An end date of today or later is passed on unchanged. An earlier date D
                    // gains 23h59m60s, which is midnight at the start of the day after D, so the
                    // whole of D falls inside the range.
                    if (DateTime.Compare((DateTime)et, DateTime.Now.Date) >= 0)
                    {
                        endDate = (DateTime)conditions["endDate"].ToObject<DateTime?>();
                    }
                    else
                    {
                        endDate = ((DateTime)conditions["endDate"].ToObject<DateTime?>()).AddHours(23).AddMinutes(59).AddSeconds(60);
                    }
                }
            }
            result.Add(new SqlParameter("@oper_date_end", endDate));
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // A trailing % turns the class code into a prefix pattern; for example, 01 becomes
                // 01%.
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch number is sent twice, under separate names: once as a prefix pattern
                // and once as the exact trimmed value.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
                result.Add(new SqlParameter("@branch_no1", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item number is wrapped in % on both sides, so it matches anywhere inside the
                // value rather than only at the start.
                result.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            return result;
        }
    }
}
