/*
 * Builds a report of active-member consumption grouped by item brand, on top of
 * BaseReportAppService. GetSPParams turns the request's beginDate, endDate and flag values into
 * @from, @to and @brand_len. These feed the pr_vip_active_itembrand_report call that
 * GetSPSqlString returns. GetSqlString then reads the result columns from the global temporary
 * table ##RptVipActiveBrandConsume, sorted by cond_id by default. RptVipActiveBrandConsumeDTO
 * holds one row of that select.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipActiveBrandConsumeAppService : BaseReportAppService<RptVipActiveBrandConsumeDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time,
            string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> listParam = new List<SqlParameter>();

            // Wide defaults stand in for an open range: with no usable beginDate the range starts
            // at 1900-01-01, and with no usable endDate it runs to 9999-01-01.
            DateTime fromDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? tmpDate;

            // A key that is present but blank is treated like a missing one, and a value that
            // converts to null also keeps the default.
            if (conditions.ContainsKey("beginDate") && conditions["beginDate"].ToObject<string>().Trim() != String.Empty)
            {
                tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpDate.HasValue)
                    fromDate = tmpDate.Value;
            }
            if (conditions.ContainsKey("endDate") && conditions["endDate"].ToObject<string>().Trim() != String.Empty)
            {
                tmpDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpDate.HasValue)
                {
                    // An end day of today or later is cut at the supplied time when one is given.
                    // Otherwise the end moves to 23:59:59 of that day so the whole day counts; a
                    // past end day D becomes D 23:59:59.
                    if (DateTime.Compare(tmpDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = tmpDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            listParam.Add(new SqlParameter("@from", fromDate));
            listParam.Add(new SqlParameter("@to", endDate));

            if (conditions.ContainsKey("flag"))
            {
                // "flag" is passed as the brand length. When it is absent @brand_len is passed
                // as NULL.
                listParam.Add(new SqlParameter("@brand_len", conditions["flag"].ToObject<string>()));
            }
            else
            {
                // DBNull.Value sends an explicit SQL NULL, while a SqlParameter whose Value is
                // null would leave the parameter unsupplied.
                listParam.Add(new SqlParameter("@brand_len", DBNull.Value));
            }
            return listParam;
        }

        protected override string GetSPSqlString()
        {
            // Each @name here must match a name added in GetSPParams.
            return "exec pr_vip_active_itembrand_report @from=@from, @to=@to, @brand_len=@brand_len;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // These column names must stay in step with the DTO's properties. The table is a
            // global temporary one, so it must exist on the server when this select runs.
            return @"select 
                        cond_id,item_brandno,item_brandname,
                        other_num,pregnant_num,oxmonth_num,stmonth_num,otyear_num,tsyear_num,sxyear_num,xabove_num,
                        active_talnum,cust_num,cust_amount,cust_price
                    from ##RptVipActiveBrandConsume";
        }

        protected override string GetSumSqlString()
        {
            // An empty string means this report defines no totals expression.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "cond_id";
        }
    }

    /// <summary>
    /// Each property has the same name as a column in GetSqlString's select, so a rename on one
    /// side must be made on the other.
    /// </summary>
    public class RptVipActiveBrandConsumeDTO : BaseReportDTO
    {
        public int cond_id { get; set; }
        public string item_brandno { get; set; }
        public string item_brandname { get; set; }
        public decimal other_num { get; set; }
        public decimal pregnant_num { get; set; }
        public decimal oxmonth_num { get; set; }
        public decimal stmonth_num { get; set; }
        public decimal otyear_num { get; set; }
        public decimal tsyear_num { get; set; }
        public decimal sxyear_num { get; set; }
        public decimal xabove_num { get; set; }
        public decimal active_talnum { get; set; }
        public decimal cust_num { get; set; }
        public decimal cust_amount { get; set; }
        public decimal cust_price { get; set; }
    }


}
