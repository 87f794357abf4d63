/*
 * Builds a report of active-member consumption grouped by item class, on the same
 * BaseReportAppService pattern as the brand report. GetSPParams turns beginDate, endDate and flag
 * into @from, @to and @cls_len for pr_vip_active_itemcls_report, the call that GetSPSqlString
 * returns. GetSqlString reads the result from the global temporary table
 * ##RptVipActiveClassConsume, with cond_id as the default sort. RptVipActiveClassConsumeDTO
 * carries one selected row.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipActiveClassConsumeAppService : BaseReportAppService<RptVipActiveClassConsumeDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time,
            string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> listParam = new List<SqlParameter>();

            // Without usable dates the range is open: the start falls back to 1900-01-01 and the
            // end to 9999-01-01.
            DateTime fromDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? tmpDate;

            // A blank string counts as no date, and a value that converts to a null DateTime
            // leaves the default unchanged.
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
                    // When the end day is today or later and a time was passed, that time becomes
                    // the upper bound. In every other case the end is pushed to 23:59:59 of the
                    // chosen day, so a past day D ends at D 23:59:59.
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
                // "flag" is passed as the class length. When it is absent, @cls_len is passed as NULL.
                listParam.Add(new SqlParameter("@cls_len", conditions["flag"].ToObject<string>()));
            }
            else
            {
                // A null Value on a SqlParameter would leave it unsupplied, whereas DBNull.Value
                // passes SQL NULL explicitly.
                listParam.Add(new SqlParameter("@cls_len", DBNull.Value));
            }
            return listParam;
        }

        protected override string GetSPSqlString()
        {
            // The @names in this call must match those built by GetSPParams.
            return "exec pr_vip_active_itemcls_report @from=@from, @to=@to, @cls_len=@cls_len;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Keep this column list in step with the DTO's property names. The source is a global
            // temporary table, so it must already exist when the select runs.
            return @"select 
                        cond_id,item_clsno,item_clsname,
                        other_num,pregnant_num,oxmonth_num,stmonth_num,otyear_num,tsyear_num,sxyear_num,xabove_num,
                        active_talnum,cust_num,cust_amount,cust_price
                    from ##RptVipActiveClassConsume";
        }

        protected override string GetSumSqlString()
        {
            // Returning an empty string gives this report no totals expression.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "cond_id";
        }
    }

    /// <summary>
    /// Property names mirror the columns selected in GetSqlString, so a rename on one side needs
    /// the same rename on the other.
    /// </summary>
    public class RptVipActiveClassConsumeDTO : BaseReportDTO
    {
        public int cond_id { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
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
