/*
 * Counts and totals, per operator, the t_rm_vip_savelist rows whose oper_des equals a fixed
 * literal and whose memo ends with another fixed literal. GetSqlString appends one AND clause for
 * each non-blank search condition. GetParams adds a parameter for exactly the same conditions, so
 * both must keep identical tests: a clause without its parameter names an undeclared SQL variable.
 * GetSumSqlString supplies SUM expressions over the save_cnt and save_amt output columns.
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
    /// One row per operator. save_cnt and save_amt are plain int and decimal, not nullable as in
    /// the other report rows.
    /// </summary>
    public class RptVipSavePlanStatisticDTO : BaseReportDTO
    {
        private string _oper_id;
        private string _oper_name;
        private int _save_cnt;
        private decimal _save_amt;
        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }
        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }
        public int save_cnt
        {
            get { return _save_cnt; }
            set { _save_cnt = value; }
        }
        public decimal save_amt
        {
            get { return _save_amt; }
            set { _save_amt = value; }
        }
    }
    public class RptVipSavePlanStatisticAppService : BaseReportAppService<RptVipSavePlanStatisticDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptVipSavePlanStatisticAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The left joins keep every savelist row: an unknown operator gives a null oper_name
            // but is still counted, and branch info is joined only for the area filter. count(1)
            // counts the rows, and save_amt sums their consum_amt. The memo pattern starts with %,
            // so it matches any memo ending in the literal. {0} is the only brace pair that
            // String.Format fills, so a literal brace added here would need doubling.
            string sql = @"select s.oper_id,o.oper_name,count(1) save_cnt,sum(s.consum_amt) save_amt from t_rm_vip_savelist s
                            left join t_sys_operator o on o.oper_id = s.oper_id
                            left join t_bd_branch_info b on b.branch_no = s.branch_no
                            where s.oper_des = '储值卡充值' and s.memo like '%前台小额储值' {0} 
                            group by s.oper_id,o.oper_name";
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
                // b comes from a left join, so a row with no matching branch has a null
                // branch_clsno and fails this LIKE.
                whereBuilder.Append(" AND b.branch_clsno LIKE @area");
            }
            // Each clause begins with AND, so it follows the fixed WHERE conditions directly. With
            // no clauses, {0} becomes empty.
            string where = whereBuilder.Length > 0 ? string.Format(" {0}", whereBuilder.ToString()) : "";
            string queryStr = String.Format(sql, where);
            return queryStr;
        }
        protected override string GetSumSqlString()
        {
            // Refers to the save_cnt and save_amt aliases of the query output, not to savelist
            // columns.
            return "SUM(save_cnt) AS save_cnt,SUM(save_amt) AS save_amt";
        }
        /// <summary>
        /// Adds a parameter only for a condition that passes the same test GetSqlString used to add
        /// its clause. Blank conditions get no default here.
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
                    // The same end-bound rule as the reserve report applies. A day of today or
                    // later, with a time given, ends at that time; an earlier day ends at
                    // 23:59:59.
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
                // With the trailing %, the LIKE clause becomes a prefix match; for example, card
                // type A1 matches A1, A10 and A1X.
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
            return "oper_id";
        }
    }
}
