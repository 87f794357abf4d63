/*
 * Builds a report of payment-flow rows whose flow number also appears in t_vip_certbags_flow, with
 * branch, operator, member, payment and branch-area names joined in. GetSqlString turns the filter
 * dictionary into AND clauses placed after that EXISTS test. GetParams adds a SqlParameter for
 * each clause under the same key test, so the two methods must stay in step. The base report runs
 * the text with those parameters, sorts by flow_no unless told otherwise and totals the signed
 * pay_amount column.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptPayFlowCertBagAppService : BaseReportAppService<RptPayFlowCertBagDTO>
    {
        //使用历史数据库及备份数据库
        protected override bool ReportUseHisdb
        {
            // This is a fixed true that does not depend on the filter conditions, so every query
            // of this report goes through the base report's historical-database path.
            get
            {
                return true;
            }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {


            // pay_amount is signed by sell_way and then multiplied by coin_rate. 'B' is negated
            // unless pay_way is 'GIF', which gives 0. 'C' always gives 0, 'D' is negated, and any
            // other value stays positive. For example, 50 with rate 1 and sell_way 'D' gives -50.
            // The sell_way column becomes a label for gift, return, change or sale. card_no falls
            // back to card_id when it is null. memoCard reads front-desk recharge only for
            // 19-character flow numbers. The payment name joins only rows with pay_flag '0'.
            string sqlstr = @"SELECT t_rm_payflow.com_no,
	                     t_rm_payflow.flow_id,   
                         t_rm_payflow.flow_no,   
                         t_rm_payflow.branch_no,   
                         t_bd_branch_info.branch_name,
                         t_rm_payflow.pay_way,  
						 t_bd_payment_info.pay_name as pay_name,
						 t_rm_payflow.coin_no,   
                         t_rm_payflow.coin_rate,   
						 ( case t_rm_payflow.sell_way  when 'B' then (case t_rm_payflow.pay_way  when 'GIF' then 0 else -t_rm_payflow.pay_amount  end ) 
                                                       when 'C' then 0  
                                                       when 'D' then  -t_rm_payflow.pay_amount else  t_rm_payflow.pay_amount end ) * t_rm_payflow.coin_rate  as  pay_amount, 
                         ( case t_rm_payflow.sell_way  when 'C' then '赠送' when 'B' then '退货' when 'D' then '找零' else  '销售' end ) as sell_way, 
					     t_rm_payflow.sale_amount,
                         t_rm_payflow.pay_card,   
                         isnull(t_rm_payflow.card_no, t_rm_payflow.card_id) as card_no,   
                         t_rm_payflow.card_id,   
                         isnull(t_rm_vip_info.vip_name,'') as vip_name,
                         t_rm_payflow.oper_date,   
                         t_rm_payflow.oper_id,  
                         t_sys_operator.oper_name as oper_name,  
                         ( case len(t_rm_payflow.flow_no) when 19 then '前台充值' else '后台充值' end ) as memoCard,
                         t_rm_payflow.memo,
                         t_bd_branch_info.branch_clsno,
                         t_bd_branch_area.branch_clsname as branch_clsname,
                         t_rm_payflow.voucher_no
                    FROM t_rm_payflow with(nolock)
                    left join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no = t_rm_payflow.branch_no
                    LEFT JOIN t_sys_operator with(nolock) ON t_rm_payflow.oper_id = t_sys_operator.oper_id
                    LEFT JOIN t_rm_vip_info with(nolock) ON t_rm_vip_info.card_id = t_rm_payflow.card_id
                    LEFT JOIN t_bd_payment_info with(nolock) ON t_bd_payment_info.pay_way = t_rm_payflow.pay_way AND t_bd_payment_info.pay_flag='0'
                    LEFT JOIN t_bd_branch_area with(nolock) ON t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno
                    WHERE exists (select 8 from t_vip_certbags_flow where t_rm_payflow.flow_no=t_vip_certbags_flow.flow_no) 
                    {0}";




            // A key adds a clause only when it is present and not blank after trimming, and an
            // absent key means no filter on that column. Each clause starts with AND because the
            // text lands at {0}, right after the EXISTS condition.
            StringBuilder builder = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.oper_date <= @endDate ");
            }
            // The condition key is branch_no2, but the parameter is @branch_no, which GetParams
            // fills from the same key as a prefix pattern.
            if (conditions.ContainsKey("branch_no2") && !string.IsNullOrEmpty(conditions["branch_no2"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                // One parameter appears twice, so a row matches when either card_no or card_id
                // starts with the entered value.
                builder.Append(" AND (t_rm_payflow.card_no LIKE @vip_no OR t_rm_payflow.card_id LIKE @vip_no)");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.sell_way = @sell_way");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.pay_way = @pay_way");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // This compares characters five to eight of flow_no. A flow number beginning
                // "ABCD1234" is tested as "1234" against the pos_no prefix pattern.
                builder.Append(" AND RIGHT(LEFT(t_rm_payflow.flow_no,8),4) LIKE @pos_no");
            }
            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.pay_card LIKE @pay_card");
            }

            // The branch-privilege text is appended after the user filters and is tied to
            // t_rm_payflow.branch_no. It joins the same AND chain, so it must also begin with a
            // connective.
            string privilegeSql = GrantByBranch("t_rm_payflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(privilegeSql);



            // sqlstr passes through string.Format, so any literal brace later added to it would
            // need doubling to avoid a format error.
            string conditionSql = builder.Length > 0 ? builder.ToString() : "";

            //格式化sql string
            string qryStr = string.Format(sqlstr, conditionSql);
            return qryStr;
        }

        protected override string GetSumSqlString()
        {
            // This sums the already signed and rate-converted column. Returns and change lower the
            // total, and gifts add nothing.
            return @"SUM(pay_amount) AS pay_amount";
        }

        protected override string GetDefaultSort()
        {
            return "flow_no";
        }

        /// <summary>
        /// The gate on each key here must match the one in GetSqlString. A clause without its
        /// parameter, or the reverse, breaks the query.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listPar = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the conversion yields no value, this early fallback keeps the lower bound
                // from excluding anything.
                DateTime beginDateValue = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDateValue = beginDate.Value;
                listPar.Add(new SqlParameter("@beginDate", beginDateValue));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // The far-future fallback applies only when the conversion yields no value.
                DateTime endDateValue = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate.HasValue)
                {
                    endDateValue = endDate.Value;
                    // A date with no time part means the whole day. It is moved to 3 ms before the
                    // next midnight, 23:59:59.997, which is the last value SQL Server datetime can
                    // hold for that day. An end date that includes a time is used as given.
                    if (endDateValue.TimeOfDay == TimeSpan.Zero)
                        endDateValue = endDateValue.AddDays(1).AddMilliseconds(-3);
                }
                listPar.Add(new SqlParameter("@endDate", endDateValue));
            }
            if (conditions.ContainsKey("branch_no2") && !string.IsNullOrEmpty(conditions["branch_no2"].ToObject<string>().Trim()))
            {
                // The trailing % turns each LIKE into a prefix match. Entering "01" matches
                // branches "01", "0101" and so on.
                listPar.Add(new SqlParameter("@branch_no", conditions["branch_no2"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                listPar.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                listPar.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                // These parameters are typed VarChar with size 20, so the trimmed value plus its %
                // wildcard is sent as a varchar of at most that size.
                SqlParameter param = new SqlParameter("@vip_no", SqlDbType.VarChar, 20);
                param.Value = conditions["vip_no"].ToObject<string>().Trim() + "%";
                listPar.Add(param);
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                SqlParameter param = new SqlParameter("@flow_no", SqlDbType.VarChar, 20);
                param.Value = conditions["flow_no"].ToObject<string>().Trim() + "%";
                listPar.Add(param);
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // sell_way and pay_way get no wildcard because their clauses use equality.
                listPar.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                listPar.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                listPar.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                listPar.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                SqlParameter param = new SqlParameter("@pay_card", SqlDbType.VarChar, 20);
                param.Value = conditions["pay_card"].ToObject<string>().Trim() + "%";
                listPar.Add(param);
            }
            return listPar;
        }
    }
}
