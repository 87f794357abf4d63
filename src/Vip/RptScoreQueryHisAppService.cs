/*
 * Builds the query for a report on the history of the points ledger. GetSqlString emits one SELECT
 * over the history ledger table, joined to member info and branch history, and adds a WHERE clause
 * from the optional filters in the conditions dictionary. GetParams creates the matching
 * SqlParameter list. Both methods test each filter key the same way (the key is present and its
 * value is non-blank after trimming), so every @placeholder the SQL references gets exactly one
 * parameter. GetSumSqlString and GetDefaultSort supply a totals expression and a sort order over
 * column aliases of that same SELECT.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptScoreQueryHisAppService : BaseReportAppService<RptScoreQueryHisDTO>
    {
        private EVMETOR.ESHOP5.Domain.Vip.Contract.IVipSettingService _sysVipSet;
        public RptScoreQueryHisAppService()
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }

        /// <summary>
        /// Returns the full SQL text. The {0} slot in the template receives either nothing or a
        /// WHERE clause built from the filters below.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each ledger row's acc_num is signed by db_flag, so a row with db_flag -1 and acc_num
            // 50 yields -50. sub_amt takes sale_amount only for the two listed descriptions and is
            // 0 otherwise. consum_amt sums the signed consum_amt of the save-list history rows
            // that share the row's flow_no, card_id and branch_no, and ISNULL turns a row with no
            // matches into 0.
            var sql = @"
                  SELECT a.flow_id ,
                    a.card_id ,
                    a.card_no ,
                    a.card_type ,
                    ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
                    a.branch_no ,
                    b.branch_name AS branch_name ,
                    ISNULL(a.flow_no, '') AS flow_no ,
                    ( CASE a.oper_des
                        WHEN '会员消费积分' THEN ISNULL(a.sale_amount, 0)
                        WHEN '会员消费' THEN ISNULL(a.sale_amount, 0)
                        ELSE 0
                      END ) AS sub_amt ,
                    a.oper_type ,
                    a.oper_id ,
                    dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
                    a.ope_date ,
                    acc_num = a.db_flag * ISNULL(a.acc_num, 0) ,
                    a.oper_des ,
                    a.memo ,
                    ISNULL(( SELECT SUM(db_flag * consum_amt)
                             FROM   t_rm_vip_savelist_his as savelist 
                             WHERE  savelist.flow_no = a.flow_no
                                    AND savelist.card_id = a.card_id
                                    AND savelist.branch_no = a.branch_no
                           ), 0) AS consum_amt
                FROM   t_rm_vip_acclist_his a
                    LEFT JOIN t_rm_vip_info AS d ON a.card_id = d.card_id
                    left join t_bd_branch_info_his as b on b.branch_no = a.branch_no 
                {0}";

            // Collects AND fragments. Each one is added under the same present-and-non-blank test
            // that GetParams uses, so a filter added here without its matching parameter there
            // would leave an undeclared @name in the SQL.
            StringBuilder condition = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.ope_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.ope_date <= @endDate ");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams appends '%' to the value, so this is a prefix match: '8001' matches
                // every card_id that starts with 8001.
                condition.Append(" AND a.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // Matches on the member record's card number (d), not on the ledger row's own
                // card_no column.
                condition.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.branch_no LIKE @branch_no");
            }

            // Operation codes map to fixed SQL text and need no parameter. A code not listed, such
            // as '1' or '6', adds no restriction. Codes 5 and 7 each take oper_type '2' rows with
            // one named description, and code 2 takes the oper_type '2' rows that have neither of
            // those descriptions.
            if (conditions.ContainsKey("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                var oper_type = conditions["oper_type"].ToObject<string>().Trim();
                switch (oper_type)
                {
                    case "2":
                        condition.Append(" AND (a.oper_type ='2' AND a.oper_des <> '积分奖励' AND a.oper_des <> '签到赠送积分')");
                        break;
                    case "3":
                        condition.Append(" AND ( a.oper_type = '3' AND a.oper_des = '积分付款')");
                        break;
                    case "4":
                        // The OR is wrapped in parentheses so it stays inside the surrounding AND
                        // chain. A row qualifies either by oper_type '1' alone or by the listed
                        // oper_des with any type.
                        condition.Append(" AND (a.oper_type = '1' OR  a.oper_des='兑换礼品减积分')");
                        break;
                    case "5":
                        condition.Append(" AND ( a.oper_type = '2' AND a.oper_des='积分奖励')");
                        break;
                    case "7":
                        condition.Append(" AND ( a.oper_type = '2' AND a.oper_des='签到赠送积分')");
                        break;
                }
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                condition.Append(" AND d.mobile LIKE @mobile");
            }

            // '1=1' lets every fragment start with AND, and with no fragments no WHERE is emitted
            // at all. Example: if only beginDate is given, the result is ' WHERE 1=1  AND
            // a.ope_date >= @beginDate '.
            var where = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";

            // string.Format fills {0}, so the template must hold no other braces or Format throws
            // a FormatException.
            var result = string.Format(sql, @where);
            return result;
        }

        /// <summary>
        /// Totals the SELECT's sub_amt and acc_num aliases, so renaming either column there means
        /// changing this text too.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sub_amt) AS sub_amt,SUM(acc_num) AS acc_num";
        }

        /// <summary>
        /// Builds the parameters for the placeholders GetSqlString emitted, using identical key
        /// tests. When time is given, it can replace the end-date bound as described below.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to no value, a fixed early lower bound is used, which
                // leaves the start of the range effectively open.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDate1 = beginDate.Value;
                param.Add(new SqlParameter("@beginDate", beginDate1));
            }

            // An end date of today or later is replaced by time when time is supplied. Otherwise
            // the date is extended to 23:59:59 of the same day so the whole day is included; for
            // example, a midnight end date becomes 23:59:59 that day. A far-future fallback is
            // used if conversion gives no value.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endDate1 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    if (endDate.Value >= DateTime.Now.Date && time != null)
                    {
                        endDate1 = time.Value;
                    }
                    else
                    {
                        endDate1 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", endDate1));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' makes the LIKE in GetSqlString a prefix match: '01' becomes
                // '01%'.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            return param;
        }

        /// <summary>
        /// Both columns are aliases in the SELECT. Rows with equal card_id and card_no have no
        /// defined order among themselves.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id asc,card_no asc";
        }
    }
}
