/*
 * Builds the SQL for a daily takings report. It reads payment-flow rows, groups them by
 * four-character branch prefix and calendar day, and spreads each group's amounts into one column
 * per payment way plus several totals. GetSqlString assembles the query with a WHERE clause whose
 * named placeholders appear only when the matching condition is non-blank. GetParams supplies
 * parameters under the very same tests, so the two must be edited together. GetSumSqlString and
 * GetDefaultSort both rely on column aliases produced by GetSqlString.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Report service specialised on RptSaleDailyDateDTO; it only overrides hooks of
    /// BaseReportAppService and declares no fields of its own.
    /// </summary>
    public class RptSaleDailyDateAppService : BaseReportAppService<RptSaleDailyDateDTO>
    {

        /// <summary>
        /// Fixed to true for this report; nothing here varies it by condition.
        /// </summary>
        protected override bool ReportUseHisdb { get { return true; } }

        /// <summary>
        /// Returns the grouped query text with {0} replaced by the WHERE clause. Rows are rolled up
        /// to the first four characters of a.branch_no, so payflow branches '010203' and '010204'
        /// both land in group '0102' and take that branch's name and area. convert(varchar(10),
        /// oper_date, 120) keeps only the yyyy-mm-dd part, so each group is one branch prefix on
        /// one calendar day. Each placeholder added to the WHERE clause is emitted under the same
        /// non-blank test that GetParams uses to create it.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Most columns follow one sign rule: sell_way 'A' adds pay_amount, 'B' and 'D'
            // subtract it, and anything else adds 0. Columns that test only 'A' and 'B' (VIP, ZFB,
            // SWX, SZF, SUP, BD, DZ, EL, JD, MT) give 0 for 'D'. In sale_cash_RMB the CASE order
            // matters: a 'B' row whose memo equals the third branch's literal is added back. A 'B'
            // row with a NULL memo fails both memo tests and falls to the fourth branch, where it
            // is subtracted like a 'D' row. LEV rows are then added whatever their sell_way.
            string sql = @" 
                 SELECT  c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4)as branch_no,
                         branch_name = br.branch_name,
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
                                    when a.pay_way not in('RMB','ORD', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','CZ','CFP','GZH','LEV','WXF','ZFB','WZF','CHG','SWX','SZF','SUP','BD','DZ','EL','JD','MT') and sell_way='A' then isnull(a.pay_amount,0)
                                    when a.pay_way not in('RMB','ORD', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','CZ','CFP','GZH','LEV','WXF','ZFB','WZF','CHG','SWX','SZF','SUP','BD','DZ','EL','JD','MT') and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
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
                        sale_bd  =
							sum(case 
                                 when a.pay_way='BD' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                     when a.pay_way='BD' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end ),
						sale_dz  =
							sum(case 
                                 when a.pay_way='DZ' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                     when a.pay_way='DZ' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end ),
						sale_el  =
							sum(case 
                                 when a.pay_way='EL' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                     when a.pay_way='EL' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end ),
						sale_jd  =
							sum(case 
                                 when a.pay_way='JD' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                     when a.pay_way='JD' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end ),
						sale_mt  =
							sum(case 
                                 when a.pay_way='MT' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                     when a.pay_way='MT' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end )
                        
                FROM t_rm_payflow a with(nolock)
                left join t_bd_payment_info b with(nolock) on b.pay_way = a.pay_way
                LEFT JOIN t_bd_branch_info br with(nolock) ON br.branch_no = left(a.branch_no,4)
                LEFT JOIN t_bd_branch_area c with(nolock) on br.branch_clsno = c.branch_clsno                                         
                {0}
                group by c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4),br.branch_name, convert(varchar(10),a.oper_date,120)
                ";
            // Because b.pay_flag is limited to '0', '1' and '6', sum_pay_RMB_CONVERT only sees
            // those flags. Flag '1' rows count at face value, while '0' and '6' rows are
            // multiplied by coin_rate. Comparing b.pay_flag in WHERE also drops payflow rows with
            // no payment-info match, despite the LEFT JOIN. GIF rows and rows with the listed memo
            // are removed before any column is computed.
            StringBuilder strWhereSum = new StringBuilder();
            strWhereSum.Append(" AND a.pay_way not in ('GIF')");
            strWhereSum.Append(" AND ISNULL(a.memo,'') <> '积分转储值'");
            strWhereSum.Append(@" and b.pay_flag IN ('0','1','6') ");
            // Both date bounds are inclusive; when only a date is given, GetParams widens the
            // upper bound to the end of that day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhereSum.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhereSum.Append(" AND a.oper_date <= @endDate ");
            }

            // Matches on the same four-character prefix the rows are grouped by; GetParams appends
            // '%', so '01' selects every group whose prefix starts with '01'.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhereSum.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }

            // The parameter always ends in '%' after a non-blank value, so rows whose branch has
            // no area class (ISNULL gives '') never match once this filter is set.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                strWhereSum.Append(" AND ISNULL(c.branch_clsno,'') LIKE @branch_clsno");
            }

            // Prefix match on the operator id, with '%' appended in GetParams.
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhereSum.Append(" AND a.oper_id LIKE @oper_id");
            }

            // Only the exact values 'pay' and 'save' change the query: 'pay' drops rows carrying
            // any of the four memo values listed, 'save' keeps only those rows, and any other
            // value leaves both kinds in.
            if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
            {
                string s = conditions["paytype"].ToObject<string>().Trim();
                if (s == "pay")
                {
                    strWhereSum.Append(@" AND (ISNULL(a.memo,'') <> '储值卡充值' and (ISNULL(a.memo,'')) <> '储值卡项目充值' and (ISNULL(a.memo,'')) <> '储值卡批量充值'  and  (ISNULL(a.memo,'')) <> '批量制卡(预存金额)' )");
                }
                else if (s == "save")
                {
                    strWhereSum.Append(@" AND (ISNULL(a.memo,'') = '储值卡充值'  or (ISNULL(a.memo,'')) = '储值卡项目充值' or (ISNULL(a.memo,'')) = '储值卡批量充值' or (ISNULL(a.memo,''))='批量制卡(预存金额)') ");
                }
            }
            // Whatever text GrantByBranch returns for alias a and column branch_no is appended
            // verbatim after the other filters, inside the same WHERE clause.
            string tmpStr = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhereSum.Append(tmpStr);
            // The three fixed filters make the builder non-empty, so the query always gets ' WHERE
            // 1=1' followed by AND-prefixed filters. string.Format runs over the whole SQL text,
            // so any literal brace added to it must be doubled.
            string strWhere = strWhereSum.Length > 0
                ? string.Format(" WHERE 1=1 {0}", strWhereSum.ToString())
                : "";
            string strSql = string.Format(sql, strWhere);
            return strSql;
        }

        /// <summary>
        /// Every alias here must exist in the SELECT of GetSqlString. sum_pay_sj, totalled here,
        /// comes out as follows. It zeroes SAV rows (except those with the exact repayment memo),
        /// plus SHP, VIP, GZH, CHG and DJF rows. It also zeroes CFP rows carrying either of two
        /// specific memos. Any non-GZH row with that exact repayment memo counts as positive
        /// regardless of sell_way. The remaining rows take the usual sign, and all LEP amounts are
        /// then subtracted.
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
                     SUM(sale_spay_sup) AS sale_spay_sup,
                    SUM(sale_bd) AS sale_bd,
                    SUM(sale_dz) AS sale_dz,
                    SUM(sale_el) AS sale_el,
                    SUM(sale_jd) AS sale_jd,
                    SUM(sale_mt) AS sale_mt";
        }

        /// <summary>
        /// Refers to the four-character branch_no alias of the grouped rows, not the raw payflow
        /// column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Builds one parameter per placeholder that GetSqlString can emit, using the same
        /// ContainsKey and non-blank tests. If a placeholder were present without its parameter,
        /// SQL Server would reject the undeclared variable. time is used only for the upper date
        /// bound.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null falls back to midnight of 1900-01-01, leaving the
                // lower bound effectively open.
                DateTime? dtBegin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBegin.HasValue)
                    beginDate = dtBegin.Value;
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<DateTime?>();
                // Used when the endDate token converts to null, leaving the upper bound
                // effectively open.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (end.HasValue)
                {
                    // When the requested end is now or later and the caller passed time, the bound
                    // becomes time instead of the requested end. When time is null, a future end
                    // takes the else branch like a past one.
                    if (DateTime.Compare(end.Value, DateTime.Now) >= 0 && time != null)
                    {
                        endDate = time.Value;
                        if (DateTime.Compare(end.Value, DateTime.Now) < 0)
                        {
                            endDate = end.Value;
                        }
                    }
                    else
                    {
                        DateTime val = end.Value;
                        // An end value with any time of day is used as given. A bare midnight
                        // value is pushed to 23:59:59 of the same day, so rows from that whole day
                        // up to that second pass oper_date <= @endDate.
                        if (val.TimeOfDay.Ticks > 0)
                        {
                            endDate = end.Value;
                        }
                        else
                        {
                            val = end.Value;
                            val = val.AddHours(23);
                            val = val.AddMinutes(59);
                            endDate = val.AddSeconds(59);//23时59分59秒
                        }
                    }
                }

                parameters.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE in GetSqlString into a prefix match; input
                // '0102' becomes '0102%'.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            // May be empty when no optional condition is set, since the fixed filters need no
            // parameters.
            return parameters;
        }
    }
}
