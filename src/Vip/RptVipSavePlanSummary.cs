/*
 * Builds a single-row summary of stored-value activity from t_rm_vip_savelist rows whose memo ends
 * with a fixed literal. The inner query sums consum_amt separately for two fixed oper_des values,
 * giving consumption and recharge totals. It also computes send_amt as consum_amt minus real_amt
 * on the recharge rows. The outer query derives the retained amount and its share of recharge.
 * Filtering follows the statistic report: GetSqlString adds an AND clause and GetParams adds a
 * parameter for each non-blank condition, using identical tests.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// retain_per is text because the query builds it as a string ending in %.
    /// </summary>
    public class RptVipSavePlanSummaryDTO : BaseReportDTO
    {
        private string _retain_per;
        private decimal? _recharge_amt;
        private decimal? _consum_amt;
        private decimal? _send_amt;
        private decimal? _retain_amt;
        public string retain_per
        {
            get { return _retain_per; }
            set { _retain_per = value; }
        }
        public decimal? recharge_amt
        {
            get { return _recharge_amt; }
            set { _recharge_amt = value; }
        }
        public decimal? consum_amt
        {
            get { return _consum_amt; }
            set { _consum_amt = value; }
        }
        public decimal? send_amt
        {
            get { return _send_amt; }
            set { _send_amt = value; }
        }
        public decimal? retain_amt
        {
            get { return _retain_amt; }
            set { _retain_amt = value; }
        }
    }
    public class RptVipSavePlanSummaryAppService : BaseReportAppService<RptVipSavePlanSummaryDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptVipSavePlanSummaryAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // The inner select has aggregates and no GROUP BY, so it returns exactly one row even
            // when nothing matches, and isnull turns each empty sum into 0. retain_amt is
            // recharge_amt minus consum_amt. retain_per is 100 times retain over recharge,
            // converted to numeric(5,2), then to text with % added. Example: recharge 200 and
            // consumption 50 give 100*150/200 = 75.00, shown as 75.00%. A recharge of 0 gives
            // 0.00% instead of dividing by zero. numeric(5,2) holds at most 999.99 in magnitude.
            string sql = @"select *,(t.recharge_amt - t.consum_amt) retain_amt,(case t.recharge_amt when 0 then '0.00' else convert(varchar(7),convert(numeric(5,2),100.00*(t.recharge_amt - t.consum_amt)/t.recharge_amt)) end) + '%' retain_per from (
                            select isnull(sum(case oper_des when '储值卡消费' then consum_amt else 0 end),0) consum_amt,isnull(sum(case oper_des when '储值卡充值' then consum_amt else 0 end),0) recharge_amt,
                            isnull(sum(case oper_des when '储值卡充值' then consum_amt - real_amt else 0 end),0) send_amt from           t_rm_vip_savelist s 
                            left join t_bd_branch_info b on b.branch_no = s.branch_no
                            where s.memo like '%前台小额储值' {0}
                            ) t";
            StringBuilder whereBuilder = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND s.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND s.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND s.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND s.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND s.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("area") && !string.IsNullOrEmpty(conditions["area"].ToObject<string>().Trim()))
            {
                // Because b is left-joined, rows with no matching branch fail this filter, while
                // the other filters keep them.
                whereBuilder.Append(" AND b.branch_clsno LIKE @area");
            }
            // Each clause begins with AND, so it joins the memo condition directly. With no
            // clauses, {0} becomes empty.
            string where = whereBuilder.Length > 0 ? string.Format(" {0}", whereBuilder.ToString()) : "";
            string queryStr = String.Format(sql, where);
            return queryStr;
        }
        protected override string GetSumSqlString()
        {
            // Empty: the query already returns one aggregated row, so no sum expression is
            // supplied.
            return "";
        }
        /// <summary>
        /// Parameters are added only for conditions whose clauses GetSqlString added; a blank
        /// condition adds neither.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dfBeginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue) dfBeginTime = beginTime.Value;
                paramList.Add(new SqlParameter("@beginDate", dfBeginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime dfEndTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // When the end date is today or later and a time is given, that time caps the
                    // range. An earlier day ends at 23:59:59, and an end date that converts to
                    // null keeps the 9999 bound.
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
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // A trailing % after the trimmed value makes each LIKE a prefix match; for
                // example, branch 01 also matches 011 and 01A.
                paramList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("area") && !string.IsNullOrEmpty(conditions["area"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@area", conditions["area"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
        protected override string GetDefaultSort()
        {
            // The result has a single row, so this sort column has no effect on its order.
            return "consum_amt";
        }
    }
}
