/*
 * Builds the SQL for a daily business report that sums the payment flow per cashier, with one
 * column per payment way and several totals. GetSqlString fills a fixed SELECT template with a
 * WHERE clause whose optional filters depend on which keys in conditions are non-blank. GetParams
 * must add a SqlParameter for exactly the same keys, since each of those filters names a
 * parameter. GetSumSqlString and GetDefaultSort return a column-sum list and a sort order over the
 * aliases that query produces. Dates, branch, branch class and operator reach the query as
 * parameters, while paytype only selects fixed SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity.Interface;

using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rtm 
{
    /// <summary>
    /// 经营日报表 按收银员汇总
    /// </summary>
    public class RptSaleDailyCasherAppService : BaseReportAppService<RptSaleDailyCasherDTO>
    {
        /// <summary>
        /// Always returns true; no condition or login value changes it.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// In most amount columns a row with sell_way 'A' adds pay_amount and 'B' or 'D' subtracts
        /// it, so a sale of 100 and a return of 30 in one bucket show 70. VIP, ZFB, SWX, SZF and
        /// SUP negate only 'B', while GZH, MOY and sale_cash_GHK count only 'A'. give_cash_RMB adds
        /// 'C' and crd_chg_RMB adds 'D'. currentOperId and the other login arguments are used only
        /// by the GrantByBranch call.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The single {0} placeholder receives the WHERE clause through string.Format, so any
            // literal brace added to this text must be doubled. In sale_cash_RMB a 'B' row with a
            // NULL memo fails both memo tests and reaches the fourth branch, so it is subtracted;
            // LEV amounts are added whatever the sell_way. In sum_pay_sj the listed ways count 0
            // and SAV counts 0 unless its memo is exactly '挂账回款'. A row that passes the zero cases
            // with that memo adds its amount even for 'B', and LEP amounts are subtracted at the
            // end.
            string Sql = @" 
                 SELECT  c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4)as branch_no,
                         branch_name = br.branch_name,
                         a.oper_id,    
                         oper_name = o.oper_name,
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
                        sale_cash_JiCi=sum(case 
                             when a.memo='计次充值' and a.sell_way='A' then isnull(a.pay_amount,0)
                             when a.memo='计次退单' and a.sell_way='B' then isnull(-a.pay_amount,0)
                             else 0 end),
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
                LEFT JOIN t_sys_operator o with(nolock) ON o.oper_id = a.oper_id
                LEFT JOIN t_bd_branch_area c with(nolock) on br.branch_clsno = c.branch_clsno                         
                {0}
                group by c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4),br.branch_name, a.oper_id,o.oper_name
                ";

            var whereCondition = new System.Text.StringBuilder();

            // These three filters are added on every call. A row with no matching
            // t_bd_payment_info entry has a NULL b.pay_flag and is dropped, so the left join on b
            // acts as an inner one. Among the flags kept, only '1' skips coin_rate in
            // sum_pay_RMB_CONVERT.
            whereCondition.Append(" AND a.pay_way not in ('GIF')");
            whereCondition.Append(" AND ISNULL(a.memo,'') <> '积分转储值'");
            whereCondition.Append(" and b.pay_flag IN ('0','1','6') ");
            #region 追加查询条件

            // Each optional filter uses the same blank-after-trim test that GetParams applies to
            // the matching key. If one side changes without the other, the query names a parameter
            // that was never supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND a.oper_date <= @endDate "); 
            }
            // Compares only the first four characters of branch_no. GetParams appends '%', so an
            // input of '00' matches every branch prefix starting with '00'.
            if (conditions.ContainsKey("branch_no")
                   && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }
            // Matches the joined branch class by prefix, using the trimmed input plus '%'.
            if (conditions.ContainsKey("branch_clsno")
                    && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND ISNULL(c.branch_clsno,'') LIKE @branch_clsno");
            }
            // Operator ids also match by prefix, so '10' selects operator '101' too.
            if (conditions.ContainsKey("oper_id")
                   && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND a.oper_id LIKE @oper_id");
            }
            // The comparison below is exact and case-sensitive. Any value other than 'pay' or
            // 'save', 'Pay' included, adds no filter and needs no parameter.
            string strpaytype = "";
            if (conditions.ContainsKey("paytype")
                    && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
            {
                strpaytype = conditions["paytype"].ToObject<string>().Trim();
                if (strpaytype == "pay")
                {
                    // 'pay' keeps rows whose memo is none of the four values listed. ISNULL makes
                    // a NULL memo compare as '', so those rows stay.
                    whereCondition.Append(" AND (ISNULL(a.memo,'') <> '储值卡充值' and (ISNULL(a.memo,'')) <> '储值卡项目充值' and (ISNULL(a.memo,'')) <> '储值卡批量充值' and  (ISNULL(a.memo,'')) <> '批量制卡(预存金额)' )");
                }
                else if (strpaytype == "save")
                {
                    // 'save' keeps only the same four memo values, so rows with a NULL memo are
                    // excluded here.
                    whereCondition.Append(" AND (ISNULL(a.memo,'') = '储值卡充值' or (ISNULL(a.memo,'')) = '储值卡项目充值' or (ISNULL(a.memo,'')) = '储值卡批量充值' or (ISNULL(a.memo,''))='批量制卡(预存金额)') ");
                }
            }

            // The returned text is appended unchanged after the other filters. For the WHERE to
            // parse, it must be empty or begin with a space and a connector such as AND.
            var condition = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereCondition.Append(condition);

            // The 1=1 lets every appended filter start with AND.
            var where = whereCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereCondition.ToString()) : "";

            // The finished query yields one row per branch class, four-character branch prefix,
            // branch name and operator. Branch numbers '000101' and '000102' therefore fold into
            // '0001', which is also the key joined to branch info. In sum_pay_RMB_CONVERT a row
            // whose payment flag is '1' counts pay_amount as is, and any other row is multiplied
            // by coin_rate: a sale of 100 at rate 0.5 adds 50, and a 'B' row of the same subtracts
            // 50.
            var finalSql = string.Format(Sql, where);

            #endregion

            return finalSql;
        }

        /// <summary>
        /// Returns a select-list fragment of SUM(...) AS ... items, each named after a column alias
        /// of the query in GetSqlString, so an alias renamed there must be renamed here.
        /// give_cash_RMB, crd_chg_RMB, sale_SWX and sale_SZF have no entry.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return
            @"SUM(sale_cash_RMB) AS sale_cash_RMB,SUM(sale_cash_HKD) AS sale_cash_HKD,
                     SUM(sale_cash_USD) AS sale_cash_USD,SUM(sale_bill_RMB) AS sale_bill_RMB,
                     SUM(sale_card_BANK) AS sale_card_BANK,SUM(sale_card_SAV) AS sale_card_SAV,
                     SUM(sale_cash_JiCi) AS sale_cash_JiCi,
                     SUM(sale_card_SAV1) AS sale_card_SAV1,SUM(sale_card_SHP) AS sale_card_SHP,
                     SUM(sale_card_VIP) AS sale_card_VIP,SUM(sale_cash_GZH) AS sale_cash_GZH,
                     SUM(sale_cash_GHK) AS sale_cash_GHK,SUM(other_payway) AS other_payway,
                     SUM(trade_cash_RMB) AS trade_cash_RMB,SUM(sum_pay_RMB) AS sum_pay_RMB,
                     SUM(sale_ZFB) AS sale_ZFB,SUM(sale_WZF) AS sale_WZF,
                     SUM(sum_pay_RMB_CONVERT) AS sum_pay_RMB_CONVERT,SUM(sum_pay_sj) AS sum_pay_sj,
                     SUM(sale_wxf) AS sale_wxf,
					 SUM(sale_cash_djf) AS sale_cash_djf,
                     SUM(sale_CHG) AS sale_CHG,
                     SUM(sale_spay_swx) AS sale_spay_swx,
                     SUM(sale_spay_szf) AS sale_spay_szf,
                     SUM(sale_spay_sup) AS sale_spay_sup,
					 SUM(spay_sum) AS spay_sum 
" ;
        }

        /// <summary>
        /// Both names are output columns of the grouped query, and branch_no there is the
        /// four-character prefix.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,oper_id";
        }

        /// <summary>
        /// Adds one parameter per non-blank key, using the same key checks as GetSqlString. When
        /// time has a value, it can replace the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            #region 设置查询参数
           
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dot = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to null, this fixed early default keeps the lower bound
                // effectively open.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dot.HasValue) beginDate = dot.Value;
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dot = conditions["endDate"].ToObject<DateTime?>();
                // A null conversion keeps this far-future default, leaving the upper bound
                // effectively open.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dot.HasValue)
                {
                    // An end date at or after the current moment is replaced by time when time has
                    // a value. It switches back to dot only if DateTime.Now, read a second time,
                    // has meanwhile passed dot.
                    if (DateTime.Compare(dot.Value,DateTime.Now) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                        if (DateTime.Compare(dot.Value, DateTime.Now) < 0)
                        {
                            endDate = dot.Value;
                        }
                    }
                    else
                    {
                        // A past end date, or a future one with no time given, is used as is when
                        // it carries a time of day.
                        if (dot.Value.TimeOfDay.Ticks > 0)
                        {
                            endDate = dot.Value;
                        }
                        else
                        {
                            // A midnight value is stretched to the last whole second of its day,
                            // so D 00:00:00 becomes D 23:59:59 and the <= filter covers that day.
                            endDate = dot.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }                    
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no")
                    && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The '%' suffix turns the LIKE filter into a prefix match; branch_clsno and
                // oper_id below work the same way.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno")
                     && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id")
                    && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            #endregion

            return parameters;
        }
    }
}
