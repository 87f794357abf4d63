/*
 * Supplies the sum columns, default sort column and SQL parameters of RptSaleMaxClsRateService to
 * the generic base report service. GetParams turns the JSON conditions into bound parameters. It
 * always supplies both date bounds and adds branch and category prefixes only when they are given.
 */
using EVMETOR.Common.SqlDataBase;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleMaxClsRateService : BaseReportAppService<RptSaleClsRateDTO>
    {
        /// <summary>
        /// 设置报表需要合计的列
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Only the seven base measures are summed for the total row. The rate_ columns are
            // shares of a whole and are not included.
            return @"SUM(pos) AS pos
                    ,SUM(pos_qty) AS pos_qty
                    ,SUM(so) AS so
                    ,SUM(so_qty) AS so_qty
                    ,SUM(totalall) AS totalall
                    ,SUM(total_qty) AS total_qty
                    ,SUM(profit) AS profit";
        }

        /// <summary>
        /// 设置报表默认排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 处理特殊查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            var userDefPrs = new List<System.Data.SqlClient.SqlParameter>();

            // These defaults make a missing bound open-ended: 1900-01-01 for the start and
            // 9999-01-01 for the end. Dates are sent as "yyyy-MM-dd" strings.
            DateTime begindate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime enddate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A key that is present with only whitespace is treated as absent. A value that does
            // not convert to a date also leaves the default in place.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                    begindate = date.Value;
            }
            userDefPrs.Add(new System.Data.SqlClient.SqlParameter("@beginDate", begindate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    enddate = date.Value;
                }
            }
            userDefPrs.Add(new System.Data.SqlClient.SqlParameter("@endDate", enddate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing "%" turns the value into a prefix match, e.g. "01" becomes "01%" and
                // matches 0101 and 0102. The parameter is added only under the same condition that
                // adds the matching LIKE clause to the query text, and the two must stay in step.
                userDefPrs.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                userDefPrs.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return userDefPrs;
        }
    }
}
