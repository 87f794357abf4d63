/*
 * Turns the caller's JSON report conditions into SQL parameters for the weighing-scale transfer
 * report. Both date parameters are always supplied, with wide fixed bounds when a date is absent.
 * The branch, item class and item number parameters are added only when non-blank, each as a
 * prefix pattern. No sum query is used, and rows sort by oper_date by default.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core.Utils;

namespace EVMETOR.ESHOP5.Application.Scale
{
    public class WeighingScaleInfoService : BaseReportAppService<WeighingScaleInfoDTO>
    {
        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "oper_date";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            #region 组装参数
            List<SqlParameter> ls = new List<SqlParameter>();

            // These fallback bounds apply when a date condition is missing, blank or parses to
            // null, so the range stays effectively open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? timeTemp;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                timeTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (timeTemp != null)
                    beginDate = (DateTime)timeTemp;
            }
            ls.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                timeTemp = conditions["endDate"].ToObject<DateTime?>();
                if (timeTemp != null)
                {
                    endDate = (DateTime)timeTemp;
                }
                // One day is added so that an end date at midnight of day D gives an exclusive
                // bound at midnight of D+1, covering all of day D. It is added even when the
                // parsed value was null, giving one day past the 9999 fallback.
                endDate = endDate.AddDays(1);
            }
            ls.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing % for prefix matching, so "01" becomes "01%".
                ls.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return ls;

            #endregion
        }
    }
}
