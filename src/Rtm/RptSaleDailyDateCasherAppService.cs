/*
 * Builds the SQL for a daily payment summary, one row per four-character branch prefix, operator
 * and calendar day; a base report class runs it. GetSqlString holds a fixed aggregate query over
 * the payment-flow table. It builds a WHERE clause from the conditions dictionary and the base
 * class's branch grant fragment, then splices that clause into the {0} slot. GetParams supplies
 * the @ values those clauses name, so the two methods must test each key the same way.
 * GetSumSqlString gives grand-total expressions over the result's column aliases, and
 * GetDefaultSort names the column to order by.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售日报表(收银员/日期)
    /// </summary>
    public class RptSaleDailyDateCasherAppService : BaseReportAppService<RptSaleDailyDateCasherDTO>
    {
        /// <summary>
        /// Fixed at true for this report; no condition changes it.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get {
                return true;
            }
        }

        /// <summary>
        /// Returns the finished query text. Only paytype goes in as literal SQL. Dates, branch,
        /// class and operator go in as @ placeholders, whose values come from GetParams under the
        /// identical key-present-and-not-blank test. A placeholder added here without its matching
        /// parameter there leaves the query with an undeclared variable.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows group on the first four characters of branch_no and on operator, and on day via
            // style 120 cut to ten characters (yyyy-mm-dd). Most pay columns add amounts for
            // sell_way A and subtract them for B or D. VIP, ZFB, SWX, SZF and SUP subtract only on
            // B, so a D row adds nothing to those columns. In sale_cash_RMB, a B row whose memo
            // equals '订金返还' adds instead, while a B row with a null memo fails both memo tests and
            // is still negated by the B-or-D branch. Example: RMB rows A 100 and B 30 with an
            // ordinary memo give 70.
            string sql = @" 
                 SELECT  c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4)as branch_no,
                         branch_name = br.branch_name,

                         a.oper_id,    
                         oper_name = o.oper_name,

                         convert(varchar(10),a.oper_date,120) as oper_date,
                         sale_cash_RMB  = sum(case 
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD') and sell_way='A' then isnull(pay_amount,0)
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD')  and (sell_way='B'and a.memo <> '订金返还') then  isnull(-pay_amount,0)
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD')  and (sell_way='B'and a.memo = '订金返还') then  isnull(pay_amount,0) 
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD')  and (sell_way='B' or sell_way='D') then isnull(-pay_amount,0)
                             else 0  end )
                             + sum(case a.pay_way when 'LEV' THEN a.pay_amount else 0 end), --加上(零钱包存款)的总额
                         sale_cash_GZH = sum(case 
				             when a.pay_way='GZH' and a.sell_way='A' then isnull(a.pay_amount,0)
				             else 0  end ),
			             sale_cash_GHK=sum(case
				             when a.pay_way<>'GZH' and a.memo like '%挂账回款' and sell_way='A' then isnull(a.pay_amount,0)
				             else 0  end ), 
                         sale_cash_HKD  = sum(case 
                             when a.pay_way='HKD' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='HKD' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_cash_USD  = sum(case 
                             when a.pay_way='USD' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='USD' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_bill_RMB  = sum(case 
                             when a.pay_way='CHQ' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='CHQ' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_BANK  = sum(case 
                             when a.pay_way='CRD' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='CRD' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_SAV  = sum(case 
                             when a.pay_way='SAV' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='SAV' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                        sale_card_SAV1  = sum(case 
                             when a.pay_way='CFP' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='CFP' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_SHP  = sum(case 
                             when a.pay_way='SHP' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='SHP' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_VIP  = sum(case 
                             when a.pay_way='VIP' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='VIP' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
                         give_cash_RMB  = sum(case 
                             when a.pay_way='GIF' and a.sell_way='C' then isnull(a.pay_amount,0)
                             when a.pay_way='GIF' and a.sell_way='B' then isnull(-a.pay_amount,0)
                             else 0 end ),
                         trade_cash_RMB  = sum(case 
                             when a.pay_way='MOY' and a.sell_way='A' then isnull(a.pay_amount,0)
                             else 0 end ),
                        crd_chg_RMB  = sum(case 
                                     when a.pay_way='RMB' and a.sell_way='D' then isnull(a.pay_amount,0)
                                     else 0 end ),
                        other_payway  = sum(case 
								    when a.pay_way = 'DJF' then 0 
                                    when a.pay_way not in('RMB','ORD', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','CZ','CFP','GZH','LEV','WXF','ZFB','WZF','CHG','SWX','SZF','SUP') and sell_way='A' then isnull(a.pay_amount,0)
                                    when a.pay_way not in('RMB','ORD', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','CZ','CFP','GZH','LEV','WXF','ZFB','WZF','CHG','SWX','SZF','SUP') and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                                    else 0 end ),
                        sale_ZFB  = sum(case 
                             when a.pay_way='ZFB' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='ZFB' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
                        sale_WZF  = sum(case 
                   			when a.pay_way='WZF' and a.sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='WZF' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                            else 0 end ),
                        sale_wxf= sum(case 
                             when a.pay_way='WXF' and a.sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='WXF' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ), 
                       sale_CHG = sum(case 
                                       when a.pay_way='CHG' and a.sell_way='A' then isnull(a.pay_amount,0)
                                       when a.pay_way='CHG' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                                       else 0 end ), 
                        sale_cash_djf = sum((case sell_way when 'A' then  1 when 'B' then -1 when 'D' then -1 else 0 end) * (case when a.pay_way = 'DJF' then pay_amount else 0 end)),
                        sum_pay_RMB = sum((case sell_way when 'A' then  1 when 'B' then -1 when 'D' then -1 else 0 end)*( pay_amount)),
						sum_pay_RMB_CONVERT = sum(case when b.pay_flag = '1' then (case a.sell_way when 'A' then 1 when 'B' then -1 when 'D' then -1 else 0 end)*(a.pay_amount) else (case a.sell_way when 'A' then 1 when 'B' then -1 when 'D' then -1 else 0 end)*(a.pay_amount*a.coin_rate) end),
                        sum_pay_sj = 
                                sum(
				                    (case when a.pay_way='SAV' and ISNULL(a.memo,'')<>'挂账回款' then 0
                                        when a.pay_way='SHP' then 0
										when a.pay_way='VIP' then 0
					                    when a.pay_way='GZH' then 0
                                        when a.pay_way='CHG' then 0  
										when a.pay_way = 'DJF' then 0 
                                        when (a.pay_way='CFP' and (a.memo='项目储值消费' OR a.memo='项目储值退货')) then 0
					                    when a.pay_way<>'GZH' and a.memo='挂账回款' then pay_amount
					                    else case sell_way when 'A' then pay_amount 
						                    when 'B' then -pay_amount when 'D' then -pay_amount 
						                    else 0 
						                    end 
					                    end)
				                    )-sum(case a.pay_way when 'LEP' then a.pay_amount else 0 end),--减去零钱包支付的总额
                       sale_SWX  = sum(case 
                             when a.pay_way='SWX' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='SWX' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
				       sale_SZF  = sum(case 
                             when a.pay_way='SZF' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='SZF' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
       
                      sale_spay_swx  =
                        sum(case 
                             when a.pay_way='SWX' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='SWX' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
                      sale_spay_szf  =
                        sum(case 
                                 when a.pay_way='SZF' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                     when a.pay_way='SZF' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end ),
                       sale_spay_sup  =
                        sum(case 
                                 when a.pay_way='SUP' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                     when a.pay_way='SUP' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end ),
                    
                       spay_sum  =
                        sum(case 
                             when (a.pay_way='SWX' or a.pay_way='SZF' or a.pay_way='SUP') and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when (a.pay_way='SWX' or a.pay_way='SZF' or a.pay_way='SUP') and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end )

                FROM t_rm_payflow a with(nolock)
                left join t_bd_payment_info b with(nolock) on b.pay_way = a.pay_way
                LEFT JOIN t_bd_branch_info br with(nolock) ON br.branch_no = left(a.branch_no,4)
                LEFT JOIN t_bd_branch_area c with(nolock) on br.branch_clsno = c.branch_clsno                
                LEFT JOIN t_sys_operator o with(nolock) ON o.oper_id = a.oper_id                          
                {0}
                group by c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4),br.branch_name, convert(varchar(10),a.oper_date,120),a.oper_id,o.oper_name
                ";


            // Starts with three fixed filters, so the builder is never empty before the optional
            // ones are added.
            StringBuilder sbSql = new StringBuilder();
            // GIF rows never reach the aggregates, whatever the other conditions.
            sbSql.Append(" AND a.pay_way not in ('GIF')");
            // ISNULL makes a missing memo compare as an empty string, so rows without a memo pass
            // instead of being dropped by an unknown comparison.
            sbSql.Append(" AND ISNULL(a.memo,'') <> '积分转储值'");
            // This tests a column from the left-joined payment info. A flow row whose pay_way has
            // no entry there has a null pay_flag and is filtered out, so the join behaves as an
            // inner join.
            sbSql.Append(" and b.pay_flag IN ('0','1','6') ");//1,增加获取储值业务、退款业务付款流水数据的条件
            // A key that is present but blank or whitespace adds no clause, and GetParams then
            // adds no @beginDate either.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The bound is inclusive; GetParams may move a midnight value to the end of that
                // day or replace it with the supplied time.
                sbSql.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Compares the same four-character prefix the query groups on. GetParams appends
                // %, so the value acts as a prefix: a two-character value matches every branch
                // starting with those two characters.
                sbSql.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a branch with no class row into an empty string, which a non-empty
                // prefix never matches, so such branches drop out once this filter is set.
                sbSql.Append(" AND ISNULL(c.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // Prefix match as well: a value of 1 matches operator ids 1, 10 and 123.
                sbSql.Append(" AND a.oper_id LIKE @oper_id");
            }
            
			// paytype only picks one of two fixed literal clauses and never enters the SQL itself,
			// so it needs no parameter.
			if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim())) {
				string payType = conditions["paytype"].ToObject<string>().Trim();

				switch (payType) {
					case "pay"://付款
						// Keeps rows whose memo is none of the four stored-value memo strings;
						// rows with no memo stay because of ISNULL.
						sbSql.Append(" AND (ISNULL(a.memo,'') <> '储值卡充值' and (ISNULL(a.memo,'')) <> '储值卡项目充值' and (ISNULL(a.memo,'')) <> '储值卡批量充值'  and  (ISNULL(a.memo,'')) <> '批量制卡(预存金额)' )");
						break;
					case "save"://储值
						// Exact complement of the pay case over the same four strings, so pay and
						// save together cover every row the other filters leave.
						sbSql.Append(" AND (ISNULL(a.memo,'') = '储值卡充值'  or (ISNULL(a.memo,'')) = '储值卡项目充值' or (ISNULL(a.memo,'')) = '储值卡批量充值' or (ISNULL(a.memo,''))='批量制卡(预存金额)') ");
						break;
					// Any other paytype value adds no clause, leaving both kinds of rows in.
					default:
						break;
				}
			}

            // The base class builds a branch-access fragment for alias a and column branch_no from
            // the current operator, branch and area arguments. It is appended after every other
            // clause, so its text has to continue the chain of AND terms.
            string lastGrant = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSql.Append(lastGrant);

            // The fixed clauses all begin with AND, so WHERE 1=1 gives them a head to attach to.
            string filterSql = sbSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSql.ToString()) : "";
            // The filter lands before GROUP BY, so every CASE sum sees only the filtered rows;
            // with paytype save, for instance, only the stored-value memo rows feed each column.
            string reqSql = string.Format(sql, filterSql);
            return reqSql;
        }

        /// <summary>
        /// Totals the grouped query's columns, so each alias here must match one produced there;
        /// sale_cash_RMB totals therefore include the LEV amounts already folded into each row.
        /// Columns left out, such as give_cash_RMB, crd_chg_RMB, sale_SWX, sale_SZF and spay_sum,
        /// get no total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_cash_RMB) AS sale_cash_RMB,SUM(sale_cash_HKD) AS sale_cash_HKD,
                     SUM(sale_cash_USD) AS sale_cash_USD,SUM(sale_bill_RMB) AS sale_bill_RMB,
                     SUM(sale_card_BANK) AS sale_card_BANK,SUM(sale_card_SAV) AS sale_card_SAV,
                     SUM(sale_card_SAV1) AS sale_card_SAV1,SUM(sale_card_SHP) AS sale_card_SHP,
                     SUM(sale_card_VIP) AS sale_card_VIP,SUM(sale_cash_GZH) AS sale_cash_GZH,
                     SUM(sale_cash_GHK) AS sale_cash_GHK,SUM(other_payway) AS other_payway,
                     SUM(trade_cash_RMB) AS trade_cash_RMB,SUM(sum_pay_RMB) AS sum_pay_RMB,
                     SUM(sale_ZFB) AS sale_ZFB,SUM(sale_WZF) AS sale_WZF,
                     SUM(sum_pay_RMB_CONVERT) AS sum_pay_RMB_CONVERT,SUM(sum_pay_sj) AS sum_pay_sj,
                     SUM(sale_wxf) AS sale_wxf,
                     SUM(sale_CHG) AS sale_CHG,
					 SUM(sale_cash_djf) AS sale_cash_djf,
                     SUM(sale_spay_swx) AS sale_spay_swx,
                     SUM(sale_spay_szf) AS sale_spay_szf,
                     sum(sale_spay_sup) AS sale_spay_sup";
        }

        /// <summary>
        /// Sorts on the four-character branch prefix alias, not the full branch number.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Builds the values for the placeholders GetSqlString adds, using the same
        /// key-present-and-not-blank test for each. The time argument matters only for an end date
        /// at or after the current clock time.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> arrParams = new List<SqlParameter>();

            //Searching for parameters
            DateTime? value;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion yields null, the fixed early fallback is bound, leaving the
                // range open at the bottom.
                value = conditions["beginDate"].ToObject<DateTime?>();
                DateTime p_beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (value.HasValue) p_beginDate = value.Value;

                arrParams.Add(new SqlParameter("@beginDate", p_beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                value = conditions["endDate"].ToObject<DateTime?>();
                // A null conversion keeps this far-future fallback, leaving the range open at the
                // top.
                DateTime p_endDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (value.HasValue)
                {
                    // An end date at or past now, when time is supplied, is replaced by time; an
                    // end date of tomorrow with time set to now binds now.
                    if (DateTime.Compare(value.Value, DateTime.Now) >= 0 && time.HasValue)
                    {
                        p_endDate = time.Value;

                        if (DateTime.Compare(value.Value, DateTime.Now) < 0)
                        {
                            p_endDate = value.Value;
                        }
                    }
                    else
                    {
                        // Reached for past end dates, or for a future one when time is null. A
                        // value with any time-of-day part is used as given.
                        var endDateTemp = (DateTime)value;
                        if (endDateTemp.TimeOfDay.Ticks > 0)
                        { p_endDate = value.Value; }
                        else
                        {
                            // A bare date at midnight is pushed to 23:59:59 of that day so the
                            // inclusive <= test keeps the whole day; a value of some day at
                            // 00:00:00 becomes the same day at 23:59:59.
                            endDateTemp = value.Value;
                            endDateTemp = endDateTemp.AddHours(23);
                            endDateTemp = endDateTemp.AddMinutes(59);
                            p_endDate = endDateTemp.AddSeconds(59);
                        }
                    }

                }

                arrParams.Add(new SqlParameter("@endDate", p_endDate));

            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE a prefix match: 01 becomes 01% and matches branch
                // prefixes 0101 and 0199.
                string p_branch_no = conditions["branch_no"].ToObject<string>().Trim() + "%";
                arrParams.Add(new SqlParameter("@branch_no", p_branch_no));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Same prefix handling for the branch class, tested against ISNULL of the joined
                // class number.
                string p_branch_clsno = conditions["branch_clsno"].ToObject<string>().Trim() + "%";
                arrParams.Add(new SqlParameter("@branch_clsno", p_branch_clsno));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // Same prefix handling for the operator id.
                string p_oper_id = conditions["oper_id"].ToObject<string>().Trim() + "%";
                arrParams.Add(new SqlParameter("@oper_id", p_oper_id));
            }

            // The list is empty when no condition is set, matching a query that then names no
            // placeholders.
            return arrParams;
        }

    }


}
