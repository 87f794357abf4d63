/*
 * Serves the guide commission summary through a stored procedure rather than a built query.
 * GetSPSqlString gives the exec text for pr_rm_guide_extract, GetSPParams supplies every argument
 * that text names, and GetSqlString only reads the global temporary table
 * ##RptGuideExtractSummary. The request conditions never reach GetSqlString; they travel only as
 * procedure arguments. The summary list and default sort name columns of that table, including
 * other_fee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 导游带团提成汇总报表；
    /// </summary>
    public class RptGuideExtractSummaryAppService : BaseReportAppService<RptGuideExtractSummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The '##' prefix makes this a SQL Server global temporary table, visible by name to
            // other sessions while it exists. The text has no filter and no parameters.
            string sql = "select * from ##RptGuideExtractSummary";
            return sql;
        }

        protected override string GetSPSqlString()
        {
            // Each argument is passed by name, with C# @beginDate and @endDate mapped to
            // begin_date and end_date, and the report type is fixed here as the literal '0'.
            // Renaming a parameter means changing it here and in GetSPParams together.
            string sql = @"exec pr_rm_guide_extract @guide_no=@guide_no,@reception_no=@reception_no,@record_no=@record_no,@agency_no=@agency_no,@item_clsno=@item_clsno,@type=@type,@extract_rate=@extract_rate,@person_price=@person_price,@report_type='0',@begin_date=@beginDate,@end_date=@endDate;";
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Every name here must be a column of the rows read from the temp table.
            return "SUM(person_num) AS person_num,SUM(sale_extract_amt) AS sale_extract_amt,SUM(person_extract_amt) AS person_extract_amt,SUM(sale_amt) AS sale_amt,SUM(all_extract_amt) AS all_extract_amt,SUM(other_fee) AS other_fee";
        }

        protected override string GetDefaultSort()
        {
            return "guide_no";
        }

        /// <summary>
        /// 设置查询变量；
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Every procedure argument gets a value, with "" or "%" as the empty
            // default, because the exec text names them all.
            List<SqlParameter> list = new List<SqlParameter>();
            // These bounds go to the procedure whenever a date is missing, so an open range
            // becomes far past to far future.
            DateTime defaultBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime defaultEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin != null) defaultBeginDate = begin.Value;
            }
            list.Add(new SqlParameter("@beginDate", defaultBeginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                if (end != null)
                {
                    DateTime endTime = end.Value;
                    // An end date of today or later becomes the supplied time when there is one;
                    // any other end date is moved to 23:59:59 of its day.
                    if (DateTime.Compare(endTime, DateTime.Now.Date) >= 0 && time != null)
                    {
                        defaultEndDate = time.Value;
                    }
                    else
                    {
                        defaultEndDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            list.Add(new SqlParameter("@endDate", defaultEndDate));

            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@record_no", conditions["record_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                // A bare '%' is the match-all default for record_no and item_clsno, and entered
                // values get '%' appended for a prefix match.
                list.Add(new SqlParameter("@record_no", "%"));
            }
            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@reception_no", conditions["reception_no"].ToObject<string>().Trim()));
            }
            else
            {
                // reception_no, guide_no and agency_no get no wildcard; when absent they are sent
                // as ''.
                list.Add(new SqlParameter("@reception_no", ""));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                list.Add(new SqlParameter("@item_clsno", "%"));
            }
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@guide_no", conditions["guide_no"].ToObject<string>().Trim()));
            }
            else
            {
                list.Add(new SqlParameter("@guide_no", ""));
            }
            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@agency_no", conditions["agency_no"].ToObject<string>().Trim()));
            }
            else
            {
                list.Add(new SqlParameter("@agency_no", ""));
            }
            // The exec text always names @type, so a request without "type" gets "" as well.
            if (conditions.ContainsKey("type") && !string.IsNullOrEmpty(conditions["type"].ToObject<string>().Trim()))
            {
                // The type is trimmed before sending, so ' 1 ' arrives as '1'.
                list.Add(new SqlParameter("@type", conditions["type"].ToObject<string>().Trim()));
            }
            else
            {
                list.Add(new SqlParameter("@type", ""));
            }
            //提成比例 
            if (conditions.ContainsKey("extract_rate") && !string.IsNullOrEmpty(conditions["extract_rate"].ToObject<string>().Trim()))
            {
                // An entered rate is converted to decimal before it is sent.
                list.Add(new SqlParameter("@extract_rate", conditions["extract_rate"].ToObject<decimal>()));
            }
            else
            {
                // With no rate entered this goes as a BigInt holding DBNull, i.e. NULL to the
                // procedure.
                list.Add(new SqlParameter("@extract_rate", System.Data.SqlDbType.BigInt) { Value = DBNull.Value });
            }
            //人头提成价
            if (conditions.ContainsKey("person_price") && !string.IsNullOrEmpty(conditions["person_price"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@person_price", conditions["person_price"].ToObject<decimal>()));
            }
            else
            {
                // A missing per-person price is likewise a BigInt holding DBNull, so the procedure
                // receives NULL, while an entered price goes as a decimal.
                list.Add(new SqlParameter("@person_price", System.Data.SqlDbType.BigInt) { Value = DBNull.Value });
            }

            list.Add(new SqlParameter("@report_type", "0")); //报表类型：0- 汇总；1 - 未返佣详情；2 - 已返佣详情
            return list;
        }
    }
}
