/*
 * Supplies the aggregate, the default sort and the SQL parameters for a phone sales report
 * covering quantity, amount and profit. Only two parameters can be produced, @date and @branch_no.
 * Each is added only when its condition is present and not blank.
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
    /// <summary>
    /// 门户 = 移动终端销售统计报表
    /// </summary>
    public partial class ChartTodaySalesAppService : BasePhoneReportAppService<MRptTodaySalesDTO>
    {
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> retVal = new List<SqlParameter>();
            // @date is sent as given, with no end-of-day adjustment. If the value does not convert
            // to a date, the far-past default is sent instead of leaving the parameter out.
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                DateTime? currentTime = conditions["date"].ToObject<DateTime?>();
                if (currentTime != null)
                    beginDate = currentTime.Value;
                retVal.Add(new SqlParameter("@date", beginDate));

            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing "%" turns the trimmed branch number into a prefix pattern, so "01"
                // matches every branch beginning with 01.
                retVal.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return retVal;
        }

        protected override string GetDefaultSort()
        {
            // Largest sale_amt first.
            return "sale_amt desc";
        }
    }
}
