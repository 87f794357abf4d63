/*
 * Reports guide sales commission per guide through the stored procedure pr_rm_guide_extract,
 * called with report_type '1'. Unlike the class variant, person_price comes from the request. The
 * rows are read back from the global temporary table ##RptGuideExtractReception. GetSPParams
 * supplies a value for every parameter the exec text names, using defaults where conditions are
 * missing. The aggregate totals person counts, the commission parts, sale_amt and other_fee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 导购销售提成（按导购）查询服务
    /// </summary>
    public class RptGuideExtractReceptionAppService : BaseReportAppService<RptGuideExtractReceptionDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The conditions and branch arguments do not shape this select. It returns whatever
            // the temporary table holds, and filtering happens only through the procedure
            // parameters.
            return "select * from ##RptGuideExtractReception";
        }

        protected override string GetSPSqlString()
        {
            // Each @x=@x pair binds a procedure argument to the command parameter of the same
            // name. begin_date and end_date take @beginDate and @endDate, and report_type is fixed
            // at '1'. Every name here must exist in the GetSPParams list.
            return "exec pr_rm_guide_extract @guide_no=@guide_no,@reception_no=@reception_no,@record_no=@record_no,@agency_no=@agency_no,@item_clsno=@item_clsno,@type=@type,@extract_rate=@extract_rate,@person_price=@person_price,@report_type='1',@begin_date=@beginDate,@end_date=@endDate;";
        }

        protected override string GetSumSqlString()
        {
            return "SUM(person_num) AS person_num,SUM(sale_extract_amt) AS sale_extract_amt,SUM(person_extract_amt) AS person_extract_amt,SUM(sale_amt) AS sale_amt,SUM(all_extract_amt) AS all_extract_amt,SUM(other_fee) AS other_fee";
        }

        protected override string GetDefaultSort()
        {
            return "guide_no";
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo,bool isAreaLogin,string currentAreaNo)
        {
            List<SqlParameter> retVal = new List<SqlParameter>();

            // Far-past default keeps the range open at the start when beginDate is missing, blank
            // or unconvertible.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var currentTime = conditions["beginDate"].ToObject<DateTime?>();
                if (currentTime != null)
                    beginDate = currentTime.Value;
            }
            retVal.Add(new SqlParameter("@beginDate", beginDate));

            // Far-future default keeps the range open at the end when endDate is missing or
            // unconvertible.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var currentTime = conditions["endDate"].ToObject<DateTime?>();
                if (currentTime != null)
                {
                    // An end date of today or later, with a time supplied, ends the range at that
                    // time instead of at the end of that day.
                    if (DateTime.Compare(currentTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Example: an end date at midnight becomes 23:59:59 on that day, so the
                        // last day is fully included.
                        var tempDate = currentTime.Value;

                        //对应SQL中的时间控制23:59:59
                        tempDate = tempDate.AddHours(23);
                        tempDate = tempDate.AddMinutes(59);
                        endDate = tempDate.AddSeconds(59);
                    }
                }
            }
            retVal.Add(new SqlParameter("@endDate", endDate));

            // record_no becomes a prefix pattern, for example "A1" becomes "A1%". When absent, a
            // bare "%" is sent.
            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@record_no", conditions["record_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                retVal.Add(new SqlParameter("@record_no", "%"));
            }

            // reception_no is sent trimmed and without a wildcard, with an empty string when
            // absent.
            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@reception_no", conditions["reception_no"].ToObject<string>().Trim()));
            }
            else
            {
                retVal.Add(new SqlParameter("@reception_no", ""));
            }

            // item_clsno uses the same prefix rule as record_no, with "%" as the default.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                retVal.Add(new SqlParameter("@item_clsno", "%"));
            }

            // guide_no is sent trimmed and exact, with an empty string when absent.
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@guide_no", conditions["guide_no"].ToObject<string>().Trim()));
            }
            else
            {
                retVal.Add(new SqlParameter("@guide_no", ""));
            }

            // agency_no is sent trimmed and exact, with an empty string when absent.
            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@agency_no", conditions["agency_no"].ToObject<string>().Trim()));
            }
            else
            {
                retVal.Add(new SqlParameter("@agency_no", ""));
            }

            // @type with no value is sent as an empty string.
            if (conditions.ContainsKey("type") && !string.IsNullOrEmpty(conditions["type"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@type", conditions["type"].ToObject<string>().Trim()));
            }
            else
            {
                retVal.Add(new SqlParameter("@type", ""));
            }

            // A non-blank extract_rate is converted by Json.NET to a decimal before it is sent.
            if (conditions.ContainsKey("extract_rate") && !string.IsNullOrEmpty(conditions["extract_rate"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@extract_rate", conditions["extract_rate"].ToObject<decimal>()));
            }
            else
            {
                // With no rate, the procedure receives SQL NULL rather than a number.
                retVal.Add(new SqlParameter("@extract_rate", SqlDbType.BigInt) { Value = DBNull.Value });
            }

            // person_price is read the same way as extract_rate, through a decimal conversion of
            // the condition value.
            if (conditions.ContainsKey("person_price") && !string.IsNullOrEmpty(conditions["person_price"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@person_price", conditions["person_price"].ToObject<decimal>()));
            }
            else
            {
                // A missing person_price is sent as SQL NULL, whereas the class variant always
                // passes 0.
                retVal.Add(new SqlParameter("@person_price", SqlDbType.BigInt) { Value = DBNull.Value });
            }


            // The list always holds ten parameters: the nine shared with the class variant plus
            // @person_price, one for each placeholder in the exec text.
            return retVal;
        }
    }
}
