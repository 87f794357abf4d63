/*
 * Builds the query pieces for the member RFM dimension report: a stored procedure call with named
 * parameters, the parameter values taken from the request conditions, a select over the global
 * temporary table ##RptVipRFMAnalysisLatitude, and a default sort column. GetSPSqlString and
 * GetSPParams must agree on parameter names, because every @name in the EXEC text is filled from
 * the list GetSPParams returns. No totals query is supplied.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员RFM维度分析表
    /// </summary>
    public class RptVipRFMAnalysisLatitudeAppService : BaseReportAppService<RptVipRFMAnalysisLatitudeDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Reads the counts and shares for each RFM value from a SQL Server global temporary
            // table (## prefix) rather than a permanent table; no filter is applied here, so the
            // conditions reach the data only through the procedure arguments.
            string sql = @" select rfm_model, one_lnum, one_lnum_percent, tow_lnum, tow_lnum_percent,three_lnum, three_lnum_percent,four_lnum, four_lnum_percent,five_above_lnum, five_above_lnum_percent from ##RptVipRFMAnalysisLatitude ";

            return sql;
        }

        protected override string GetDefaultSort()
        {
            // Column name used as the default ordering for the report rows.
            return "rfm_model";
        }

        protected override string GetSumSqlString()
        {
            // Empty string: this report defines no totals statement.
            return "";
        }

        protected override string GetSPSqlString()
        {
            // Maps each procedure argument to a parameter added in GetSPParams; renaming one side
            // without the other leaves an EXEC parameter unfilled.
            string sql = @" EXEC dbo.pr_vip_rfm_veidoo_analyze @from = @beginDate, @to = @endDate, @branch_no = @branchNo, @st_veidoo = @statisticalDimensions,@st_value=@statisticalRange";

            return sql;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            #region 查询条件

            // Fallback bounds for an open-ended range, used when a date is missing, blank or
            // converts to no value.
            DateTime beginDay = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDay = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? beginDate;
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate.HasValue)
                    beginDay = beginDate.Value;
            }
            // The start is sent as a date-only string, so any time of day in the input is dropped.
            sqlParams.Add(new SqlParameter("@beginDate", beginDay.ToString("yyyy-MM-dd")));

            DateTime? endDate;
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate.HasValue)
                {
                    // An end date of today or later is replaced by the caller-supplied time when
                    // one is given; an earlier end date, or any end date when time is null,
                    // becomes that day at 23:59:59 so the whole day is included.
                    var compareValue = DateTime.Compare(endDate.Value, DateTime.Now.Date);
                    if (compareValue >= 0 && time.HasValue)
                    {
                        endDay = time.Value;
                    }
                    else
                    {
                        endDay = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            sqlParams.Add(new SqlParameter("@endDate", endDay.ToString("yyyy-MM-dd HH:mm:ss")));

            //门店
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrEmpty(conditions["branchNo"].ToObject<string>().Trim()))
            {
                // The branch number is sent with a trailing % (a SQL LIKE wildcard), so 01 becomes
                // 01%; with no branch the value is % alone.
                sqlParams.Add(new SqlParameter("@branchNo", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@branchNo", "%"));
            }

            //统计维度
            if (conditions.ContainsKey("statisticalDimensions") && !String.IsNullOrEmpty(conditions["statisticalDimensions"].ToObject<String>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@statisticalDimensions", conditions["statisticalDimensions"].ToObject<String>().Trim()));
            }
            else
            {
                // DBNull.Value rather than null is needed so ADO.NET sends an explicit SQL NULL; a
                // parameter whose Value is null is not sent at all.
                sqlParams.Add(new SqlParameter("@statisticalDimensions", DBNull.Value));
            }

            //统计RFM类型
            if (conditions.ContainsKey("statisticalRange") && !String.IsNullOrEmpty(conditions["statisticalRange"].ToObject<String>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@statisticalRange", conditions["statisticalRange"].ToObject<String>().Trim()));
            }
            else
            {
                // Same SQL NULL fallback as the dimension parameter when no range is chosen.
                sqlParams.Add(new SqlParameter("@statisticalRange", DBNull.Value));
            }

            #endregion

            return sqlParams;
        }
    }
}
