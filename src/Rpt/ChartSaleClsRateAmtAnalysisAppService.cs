/*
 * Supplies the parts a base report service needs for a per-class sales amount report: an aggregate
 * over so_amt, a default sort on item_clsno, and SQL parameters built from the request conditions.
 * The date range always gets both parameters, with wide defaults when the caller leaves it open.
 * Branch, brand and class filters become prefix patterns and are added only when the caller fills
 * them in.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;



namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class ChartSaleClsRateAmtAnalysisAppService : BaseReportAppService<ChartSaleClsRateAmtAnalysisDTO>
    {
        protected override string GetSumSqlString()
        {
            return "SUM(so_amt) AS so_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        /// <summary>
        /// time is used only as the cutoff for an end date of today or later; a null time falls
        /// back to the end-of-day rule below.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> retVal = new List<SqlParameter>();

            // Far-past default, so a missing, blank or unconvertible beginDate leaves the range
            // open at the start.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var currentTime = conditions["beginDate"].ToObject<DateTime?>();
                if (currentTime != null)
                    beginDate = currentTime.Value;
            }
            retVal.Add(new SqlParameter("@beginDate", beginDate));

            // Far-future default for a missing or unconvertible endDate, which keeps the range
            // open at the end.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var currentTime = conditions["endDate"].ToObject<DateTime?>();
                if (currentTime != null)
                {
                    // An end date of today or later is capped at the supplied time rather than at
                    // the end of that day, so the report stops at that moment.
                    if (DateTime.Compare(currentTime.Value,DateTime.Now.Date)>=0 && time!=null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Example: an end date given at midnight becomes 23:59:59 on that same
                        // day, so a BETWEEN test includes the whole day.
                        var tempDate = currentTime.Value;

                        //对应SQL中的时间控制23:59:59
                        tempDate = tempDate.AddHours(23);
                        tempDate = tempDate.AddMinutes(59);
                        endDate = tempDate.AddSeconds(59);
                    }
                }
            }
            retVal.Add(new SqlParameter("@endDate", endDate));

            // Each filter is trimmed and gets a trailing "%", so "01" becomes "01%" and a LIKE
            // matches every code starting with 01. Blank or missing filters add no parameter at
            // all.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return retVal;
        }
    }
}
