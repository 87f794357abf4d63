/*
 * Lists individual pay-flow rows that carry one fixed memo value, joined with branch, branch
 * class, payment name, member and salesperson details. GetSqlString adds an AND clause for each
 * condition whose trimmed value is non-empty, and GetParams adds the matching parameter under the
 * same test, so the two must change together: a clause without its parameter fails when the query
 * runs. The query signs amounts by sell_way and converts them by coin_rate, the base service sorts
 * by oper_date and totals pay_amount, and PosPrintFontSize reads a separate system setting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptPayFlowGiftAppService : BaseReportAppService<RptPayFlowGiftDTO>
    {
        /// <summary>
        /// The fixed memo condition is always the first clause and the grant string from
        /// GrantByBranch goes last; the whole set replaces {0} in the query.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // pay_amount: sell_way B gives -pay_amount except for pay_way GIF, which gives 0; C
            // gives 0; D gives -pay_amount; any other code gives pay_amount; the result is
            // multiplied by coin_rate, so B with 20 at rate 1 yields -20. sell_way comes back as a
            // display label rather than the code, sale_amount is negated only for B, vip_name and
            // sale_name get defaults when no match is joined, and voucher_no is blanked when it is
            // 20 or more characters long.
            string _sql = @"SELECT  t_rm_payflow.com_no,
	                     t_rm_payflow.flow_id,   
                         t_rm_payflow.flow_no,   
                         t_rm_payflow.branch_no,   
                         t_bd_branch_info.branch_name,
                         t_rm_payflow.pay_way,  
						 p.pay_name as pay_name,
						 t_rm_payflow.coin_no,   
                         t_rm_payflow.coin_rate,   
						 ( case t_rm_payflow.sell_way  when 'B' then (case t_rm_payflow.pay_way  when 'GIF' then 0 else -t_rm_payflow.pay_amount  end ) 
                                                       when 'C' then 0  
                                                       when 'D' then  -t_rm_payflow.pay_amount else  t_rm_payflow.pay_amount end ) * t_rm_payflow.coin_rate  as  pay_amount, 
                         ( case t_rm_payflow.sell_way  when 'C' then '赠送' when 'B' then '退货' when 'D' then '找零' else  '销售' end ) as sell_way, 
					     ( case t_rm_payflow.sell_way  when 'B' then  -t_rm_payflow.sale_amount  else  t_rm_payflow.sale_amount end ) as sale_amount,
                         t_rm_payflow.pay_card, 
                         pv.card_no,   
                         t_rm_payflow.card_id as card_id,   
                         isnull(pv.vip_name,'') as vip_name,
                         t_rm_payflow.oper_date,   
                         t_rm_payflow.oper_id,
                         t_rm_payflow.other1,
                         t_rm_payflow.rdm_no,    
                         dbo.fn_get_oper_name(t_rm_payflow.oper_id) as oper_name, 
                         t_rm_payflow.sale_man,   
                         isnull(sm.sale_name,'默认营业员') as sale_name, 
                         t_rm_payflow.memo,
                         t_bd_branch_info.branch_clsno,
                         ba.branch_clsname as branch_clsname,
                         case when len(isnull(t_rm_payflow.voucher_no,''))>=20 then '' else t_rm_payflow.voucher_no end as voucher_no
                    FROM t_rm_payflow
						 left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_payflow.branch_no
                         left join t_bd_payment_info p on (p.pay_way = t_rm_payflow.pay_way and p.pay_flag ='0')
                         left join t_rm_vip_info pv on (pv.card_id=t_rm_payflow.card_id)
                         left JOIN t_rm_saleman sm ON sm.sale_id=t_rm_payflow.sale_man
                         LEFT JOIN t_bd_branch_area ba ON t_bd_branch_info.branch_clsno = ba.branch_clsno
                         {0}";
            StringBuilder where = new StringBuilder();
            //加入默认条件 
            where.Append(" and t_rm_payflow.memo = '积分兑换' ");
            // Both date bounds are inclusive; GetParams widens a midnight endDate to 23:59:59 so
            // the whole end day is covered.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payflow.oper_date <= @endDate ");
            }
            // Branch, operator, salesperson, member, flow, redemption, class, POS and card filters
            // use LIKE with a trailing % added in GetParams, so they match by prefix.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payflow.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payflow.sale_man LIKE @sale_man");
            }
            // One @vip_no value is tested against both card_no and card_id.
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND (t_rm_payflow.card_no LIKE @vip_no OR t_rm_payflow.card_id LIKE @vip_no)");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payflow.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payflow.rdm_no LIKE @rdm_no");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payflow.sell_way = @sell_way");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // SPY expands to four pay_way values, SPY plus SZF, SWX and SUP, each bound as its
                // own parameter in GetParams.
                if (conditions["pay_way"].ToObject<string>().Trim().Equals("SPY"))
                {
                    where.Append(" AND t_rm_payflow.pay_way in (@pay_way,@pay_waySZF,@pay_waySWX,@pay_waySUP) ");
                }
                else
                {
                    where.Append(" AND t_rm_payflow.pay_way = @pay_way");
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            // Characters five to eight of flow_no are compared, for example "ABCD1234XYZ" gives
            // "1234"; with the % suffix, a pos_no of "12" matches it.
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND RIGHT(LEFT(t_rm_payflow.flow_no,8),4) LIKE @pos_no");
            }
            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payflow.pay_card LIKE @pay_card");
            }
            //数据权限控制
            string grantHQL = this.GrantByBranch("t_rm_payflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            where.Append(grantHQL);
            // The accumulated clauses follow WHERE 1=1 so each of them can start with AND.
            string _where = (where.Length > 0) ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            // The query text has no braces other than {0}, so string.Format changes nothing else
            // in it.
            string qrysql = string.Format(_sql, _where);
            return qrysql;
        }

        /// <summary>
        /// The totals row sums only the signed, rate-converted pay_amount.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(pay_amount) AS pay_amount";
        }

        protected override string GetDefaultSort()
        {
            return "oper_date";
        }

        /// <summary>
        /// Mirrors the checks in GetSqlString key by key, so each placeholder the WHERE clause
        /// references is added here exactly when that clause is.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date_from = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    date_from = beginDate.Value;
                parameters.Add(new SqlParameter("@beginDate", date_from));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime date_to = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When endDate is at or after the current time and the caller supplied time,
                    // that time replaces it, so the range stops at the caller's moment.
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0 && time.HasValue)
                    {
                        date_to = time.Value;
                    }
                    else
                    {
                        // An endDate carrying a time of day is used as given; a pure date, at
                        // midnight, is extended to 23:59:59 of the same day, so a date-only end
                        // includes that whole day.
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            date_to = endDate.Value;
                        }
                        else
                        {
                            date_to = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                parameters.Add(new SqlParameter("@endDate", date_to));
            }
            // Each prefix filter is trimmed and given a trailing %, for example "0101" becomes
            // "0101%".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@vip_no", conditions["vip_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@rdm_no", conditions["rdm_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // sell_way is bound without %, matching the = comparison in the query.
                parameters.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // The SPY case binds the entered value plus three fixed codes for the IN list; any
                // other value binds one exact match.
                if (conditions["pay_way"].ToObject<string>().Trim().Equals("SPY"))
                {
                    parameters.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
                    parameters.Add(new SqlParameter("@pay_waySZF", "SZF"));
                    parameters.Add(new SqlParameter("@pay_waySWX", "SWX"));
                    parameters.Add(new SqlParameter("@pay_waySUP", "SUP"));
                }
                else
                {
                    parameters.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // pos_no also gets a trailing %, so it matches the start of the four-character
                // segment.
                parameters.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@pay_card", conditions["pay_card"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        /// <summary>
        /// Reads the posprint_font_size system value through _sysSetSrv on each access; the query
        /// methods do not use it.
        /// </summary>
        public string PosPrintFontSize
        {
            get
            {
                return _sysSetSrv.GetSystemValByVarId("posprint_font_size", "", true);
            }
        }
    }

    /// <summary>
    /// Holds one result row; several selected columns, such as pay_way, sale_name and voucher_no,
    /// have no property here.
    /// </summary>
    public class RptPayFlowGiftDTO : BaseReportDTO
    {

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string flow_no { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// Negated for sell_way B by the query and, unlike pay_amount, not multiplied by coin_rate.
        /// </summary>
        public decimal? sale_amount { get; set; }

        /// <summary>
        /// Holds the display label from the query's CASE, not the raw sell_way code, so it cannot
        /// be sent back as the sell_way filter.
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// Already signed by sell_way and multiplied by coin_rate in the query.
        /// </summary>
        public decimal? pay_amount { get; set; }

        public string pay_name { get; set; }

        public decimal? coin_rate { get; set; }

        public string pay_card { get; set; }

        public string card_id { get; set; }

        /// <summary>
        /// Comes from the joined member record, so it is null when no member matches card_id.
        /// </summary>
        public string card_no { get; set; }

        public string vip_name { get; set; }

        public string oper_id { get; set; }

        /// <summary>
        /// Filled by dbo.fn_get_oper_name from oper_id.
        /// </summary>
        public string oper_name { get; set; }

        public string branch_clsno { get; set; }

        public string branch_clsname { get; set; }

        public string memo { get; set; }

        /// <summary>
        /// 电子券券号
        /// </summary>
        public string other1 { get; set; }

        /// <summary>
        /// 积分兑换券号
        /// </summary>
        public string rdm_no { get; set; }

    }
}
