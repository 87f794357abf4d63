/*
 * Supplies the new-item sales analysis report with its totals list, a default sort by branch then
 * item, and its SQL parameters. Unlike the optional filters, @beginDate and @endDate are always
 * added, falling back to wide defaults when no usable date arrives. The end date may be replaced
 * by the passed time when the range reaches today. Supplier numbers in bracket form are matched
 * exactly, and the other text filters are matched by prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptNewItemAnalysisAppService : BaseReportAppService<RptNewItemAnalysisDTO>
    {

        protected override string GetSumSqlString()
        {
            // Only sales quantity, amount and profit are totalled; profit_rate and added_days are
            // left out of the totals row.
            return @"SUM(sale_num) AS sale_num,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,item_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            // These defaults span practically the whole calendar, so a missing or unparsable date
            // leaves that side of the range open.
            var beginDate = new DateTime(1900, 1, 1, 00, 00, 00);
            var endDate = new DateTime(9999, 1, 1, 00, 00, 00);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginTime = conditions["beginDate"].ToObject<DateTime?>();
                if (beginTime.HasValue) beginDate = beginTime.Value;
            }
            result.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endTime = conditions["endDate"].ToObject<DateTime?>();
                if (endTime.HasValue)
                {
                    var endDateData= endTime.Value;
                    var nowTime=DateTime.Now;
                    // An end date on or after today's date is replaced by the caller's time when
                    // one is supplied. Otherwise 23:59:59 is added, so an end date given at
                    // midnight covers its whole day; a future end date with no time also takes
                    // this second path.
                    if(DateTime.Compare(endDateData, nowTime.Date)>=0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        nowTime = endTime.Value;
                        nowTime = nowTime.AddHours(23);
                        nowTime=nowTime.AddMinutes(59);
                        endDate = nowTime.AddSeconds(59);
                    }
                }
            }
            result.Add(new SqlParameter("@endDate", endDate));


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                var supNo = conditions["sup_no"].ToObject<string>().Trim();//传有中括号必然为精准查询，无则为模糊查询
                // For input [S01]Shop, the text between the first [ and the first ] is kept,
                // giving an exact @sup_no of S01, while input S01 becomes S01%.
                if (supNo.IndexOf('[') == 0 && supNo.Contains('[') && supNo.Contains(']'))
                {
                    supNo = supNo.Substring(1, supNo.IndexOf(']') - 1);
                    result.Add(new SqlParameter("@sup_no", supNo));
                }
                else
                {
                    result.Add(new SqlParameter("@sup_no", supNo + "%"));
                }
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("day") && !string.IsNullOrEmpty(conditions["day"].ToObject<string>().Trim()))
            {
                // The day value is converted to an integer rather than sent as a prefix string.
                result.Add(new SqlParameter("@day", conditions["day"].ToObject<int>()));
            }
            return result;
        }
    }
}
