/*
 * Reports guide sales commission by class through the stored procedure pr_rm_guide_extract, called
 * with report_type '2' and person_price fixed at 0. The rows are read back from the global
 * temporary table ##RptGuideExtractClass. GetSPParams supplies one value for every parameter the
 * exec text names, using defaults when a condition is missing. Because of that, the procedure call
 * never lacks a parameter. The aggregate and sort apply to the columns read back.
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
    /// 导购销售提成（分类）查询服务
    /// </summary>
    public class RptGuideExtractClassAppService : BaseReportAppService<RptGuideExtractClassDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // This SQL is not filtered by the conditions or the branch arguments. Filtering
            // reaches the procedure only through its parameters, and this select returns whatever
            // the temporary table holds.
            return "select * from ##RptGuideExtractClass";
        }

        protected override string GetSPSqlString()
        {
            // Each @x=@x pair binds a procedure argument to the command parameter of the same
            // name. The exceptions are begin_date and end_date, which take @beginDate and
            // @endDate. Every name used here must be present in the list from GetSPParams.
            return "exec pr_rm_guide_extract @guide_no=@guide_no,@reception_no=@reception_no,@record_no=@record_no,@agency_no=@agency_no,@item_clsno=@item_clsno,@type=@type,@extract_rate=@extract_rate,@person_price=0,@report_type='2',@begin_date=@beginDate,@end_date=@endDate;";
        }

        protected override string GetSumSqlString()
        {
            return "SUM(sale_extract_amt) AS sale_extract_amt,SUM(sale_amt) AS sale_amt";
        }

        protected override string GetDefaultSort()
        {
            return "guide_no";
        }


        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time,string currentOperId, string currentBranchNo,bool isAreaLogin,string currentAreaNo)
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
                    // time instead of at 23:59:59.
                    if (DateTime.Compare(currentTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Example: an end date at midnight becomes 23:59:59 on the same day, so
                        // the whole day is included.
                        var tempDate = currentTime.Value;

                        //对应SQL中的时间控制23:59:59
                        tempDate = tempDate.AddHours(23);
                        tempDate = tempDate.AddMinutes(59);
                        endDate = tempDate.AddSeconds(59);
                    }
                }
            }
            retVal.Add(new SqlParameter("@endDate", endDate));

            // A given record_no gets a trailing "%" as a prefix pattern. Without one, the bare "%"
            // is sent, which is the same pattern with an empty prefix.
            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@record_no", conditions["record_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                retVal.Add(new SqlParameter("@record_no", "%"));
            }

            // reception_no is passed trimmed with no wildcard, unlike record_no and item_clsno,
            // and falls back to an empty string.
            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@reception_no", conditions["reception_no"].ToObject<string>().Trim()));
            }
            else
            {
                retVal.Add(new SqlParameter("@reception_no",""));
            }

            // item_clsno follows the record_no rule: the trimmed value plus "%", or a bare "%".
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                retVal.Add(new SqlParameter("@item_clsno", "%"));
            }

            // guide_no and agency_no are passed as exact trimmed values, with an empty string when
            // absent.
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@guide_no", conditions["guide_no"].ToObject<string>().Trim()));
            }
            else
            {
                retVal.Add(new SqlParameter("@guide_no", ""));
            }

            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                retVal.Add(new SqlParameter("@agency_no", conditions["agency_no"].ToObject<string>().Trim()));
            }
            else
            {
                retVal.Add(new SqlParameter("@agency_no",""));
            }

            // @type defaults to an empty string when no value is supplied.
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
                // With no rate given, the procedure receives SQL NULL rather than 0.
                retVal.Add(new SqlParameter("@extract_rate",SqlDbType.BigInt) { Value = DBNull.Value });
            }

            // The list always holds nine parameters, one for each placeholder in the exec text.
            return retVal;
        }
    }
}
