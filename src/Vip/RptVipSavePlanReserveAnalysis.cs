/*
 * Produces a stored-value plan reserve report whose rows come from a stored procedure, not from a
 * query built here. GetSPParams turns the caller's condition dictionary into six SQL parameters.
 * GetSPSqlString names all six in the pr_rm_vipsave_plan call, with @rpt_type fixed to '0'.
 * GetSqlString then selects every column of the global temporary table
 * ##RptVipSavePlanReserveAnalysis. The search conditions reach the database only through the
 * procedure parameters, and RptVipSavePlanReserveAnalysisDTO holds one row of the report.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One report row. Amounts are nullable decimals and counts are nullable ints, so a NULL column
    /// can stay null. The two *_per values are held as text and are not computed in this type.
    /// </summary>
    public class RptVipSavePlanReserveAnalysisDTO : BaseReportDTO
    {
        private decimal? _recharge_amt;
        private int? _recharge_cnt;
        private decimal? _recharge_avg;
        private decimal? _sale_amt;
        private decimal? _consum_amt;
        private string _consum_per;
        private int? _sale_cnt;
        private int? _consum_cnt;
        private string _consum_cnt_per;
        private decimal? _sale_avg;
        private decimal? _consum_avg;
        private decimal? _other_avg;
        public decimal? recharge_amt
        {
            get { return _recharge_amt; }
            set { _recharge_amt = value; }
        }
        public int? recharge_cnt
        {
            get { return _recharge_cnt; }
            set { _recharge_cnt = value; }
        }
        public decimal? recharge_avg
        {
            get { return _recharge_avg; }
            set { _recharge_avg = value; }
        }
        public decimal? sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }
        public decimal? consum_amt
        {
            get { return _consum_amt; }
            set { _consum_amt = value; }
        }
        public string consum_per
        {
            get { return _consum_per; }
            set { _consum_per = value; }
        }
        public int? sale_cnt
        {
            get { return _sale_cnt; }
            set { _sale_cnt = value; }
        }
        public int? consum_cnt
        {
            get { return _consum_cnt; }
            set { _consum_cnt = value; }
        }
        public string consum_cnt_per
        {
            get { return _consum_cnt_per; }
            set { _consum_cnt_per = value; }
        }
        public decimal? sale_avg
        {
            get { return _sale_avg; }
            set { _sale_avg = value; }
        }
        public decimal? consum_avg
        {
            get { return _consum_avg; }
            set { _consum_avg = value; }
        }
        public decimal? other_avg
        {
            get { return _other_avg; }
            set { _other_avg = value; }
        }
    }
    public class RptVipSavePlanReserveAnalysisAppService : BaseReportAppService<RptVipSavePlanReserveAnalysisDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptVipSavePlanReserveAnalysisAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Every argument is ignored because filtering is done by the procedure call; this only
        /// reads its output table. The ## prefix makes the table a global temporary table in SQL
        /// Server, visible to other connections while it exists.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            return "select * from ##RptVipSavePlanReserveAnalysis";
        }
        protected override string GetSPSqlString()
        {
            // Each @name on the right must match a parameter added by GetSPParams, which adds all
            // six on every call, so none is missing. The condition key area reaches the procedure
            // as its @branch_area argument.
            return "exec pr_rm_vipsave_plan @begin_date=@beginDate,@end_date=@endDate,@branch_no=@branch_no,@oper_id=@oper_id,@card_type=@card_type,@branch_area=@area,@rpt_type='0';";
        }
        protected override string GetSumSqlString()
        {
            // Empty: this report supplies no sum expression, unlike the statistic report, which
            // returns SUM columns.
            return "";
        }
        /// <summary>
        /// Unlike the query-built reports, this adds every parameter on each call and puts in a
        /// catch-all default when its condition is absent or blank, because the fixed EXEC text
        /// refers to all of them.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            // A blank or missing beginDate still adds @beginDate, set to the start of 1900, since
            // the procedure call names it.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null keeps the 1900 default set on the next
                // line.
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dfBeginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue) dfBeginTime = beginTime.Value;
                paramList.Add(new SqlParameter("@beginDate", dfBeginTime));
            }
            else
            {
                paramList.Add(new SqlParameter("@beginDate", new DateTime(1900, 1, 1, 0, 0, 0)));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime dfEndTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end date of today or later is replaced by the caller's time, when one is
                    // given, so the range stops at that moment. DateTime.Now.Date is midnight
                    // today, so any value within today counts. Otherwise the day is widened to its
                    // last second: a date at midnight plus 23h 59m 59s ends at 23:59:59 of that
                    // day.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dfEndTime = time.Value;
                    }
                    else
                    {
                        dfEndTime = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", dfEndTime));
            }
            else
            {
                // Without an end date, the upper bound is the start of year 9999.
                paramList.Add(new SqlParameter("@endDate", new DateTime(9999, 1, 1, 0, 0, 0)));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing %, so A1 is sent as A1%. A missing or blank
                // condition sends % alone, as do the three branches below.
                paramList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()+"%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@card_type", "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@branch_no", "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@oper_id", "%"));
            }
            if (conditions.ContainsKey("area") && !string.IsNullOrEmpty(conditions["area"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@area", conditions["area"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@area", "%"));
            }
            return paramList;
        }
        protected override string GetDefaultSort()
        {
            // consum_amt is a column of the report row, as in the DTO.
            return "consum_amt";
        }
    }
}
