/*
 * Builds the SQL text and parameters for a cashier payment summary report that totals payment-flow
 * rows per four-character branch prefix, operator, sale category and payment method. GetSqlString
 * picks one of two query texts by the TradeVersions system setting, then appends filters from the
 * request conditions. Those filters refer to named parameters that GetParams adds under the same
 * tests, so the two methods have to change together. The remaining overrides give the grouping
 * base class the total expressions, default sort and grouping column, all named after aliases of
 * the outer SELECT.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Report rows are RptCashierBillCasherDTO values, filled from the columns of the outer SELECT
    /// built below.
    /// </summary>
    public class RptCashierBillCasherSumAppService : BaseGroupReportAppService<RptCashierBillCasherDTO>
    {

        /// <summary>
        /// Each service instance creates its own settings service, which is read on every
        /// GetSqlString call.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Returns the finished query: a two-level SELECT whose {0} placeholder is replaced by a
        /// WHERE clause built from fixed filters, optional request conditions and the branch
        /// restriction from GrantByBranch.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {            
            string Sql = "";
            StringBuilder str_where = new StringBuilder();

            // Both branches build the same two-level query and append the same fixed filters. They
            // differ only in the memo labels: the non-"A" text passes four more memo values
            // through as their own categories, and drops the leading '#' from two of them.
            if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
            {
                // Per inner row, real_amt negates sell_way B and D amounts. rmb_amt does the same
                // but multiplies by rate (1 when missing) unless pay_flag is '1'. sale_amt counts
                // only A as positive and D as negative. ret_amt counts only B, as a positive
                // rate-adjusted amount. For example, a B row of 10 with rate 2 and pay_flag '0'
                // gives real_amt -10, rmb_amt -20, sale_amt 0 and ret_amt 20.
                Sql = @" 
                 SELECT branch_clsno,
        branch_clsname,
        branch_no ,
        branch_name,
        oper_id ,
        oper_name ,
        sell_way ,    
        pay_name ,
        SUM(real_amt) AS real_amt ,
        SUM(rmb_amt) AS rmb_amt ,
        SUM(sale_amt) AS sale_amt ,
        SUM(ret_amt) AS ret_amt
FROM    ( SELECT   
                    d.branch_clsno,
                    d.branch_clsname,
                    LEFT(a.branch_no,4) AS branch_no ,
                    c.branch_name,
                    a.oper_id ,
                    o.oper_name,
                    --dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
                    ( CASE RTRIM(LTRIM(a.memo))
                        WHEN '储值卡充值' THEN '储值卡充值'
                        WHEN '储值卡批量充值' THEN '储值卡批量充值'
                        WHEN '储值卡项目充值' THEN '储值卡项目充值'
                        WHEN '#挂账回款' THEN '挂账回款'
                        WHEN '充值卡充值' THEN '充值卡充值'
                        WHEN '充值卡项目充值' THEN '充值卡项目充值'
                        WHEN '充值卡退卡' THEN '充值卡退卡'
                        WHEN '订金' THEN '订金'
                        WHEN '批量制卡(预存金额)' THEN '批量制卡(预存金额)'
                        ELSE ( CASE a.sell_way
                                 WHEN 'C' THEN '赠送'
                                 WHEN 'B' THEN '退货'
                                 WHEN 'D' THEN '找零'
                                 ELSE '销售'
                               END )
                      END ) AS sell_way ,
                    REPLACE(a.pay_way, 'LEV', 'RMB') AS pay_way ,
                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') AS pay_name ,
                    ISNULL(b.rate, 1) AS rate ,
                    SUM(CASE a.sell_way
                          WHEN 'B' THEN -a.pay_amount
                          WHEN 'D' THEN -a.pay_amount
                          ELSE a.pay_amount
                        END) AS real_amt ,
                    SUM(CASE b.pay_flag
                          WHEN '1' THEN ( CASE a.sell_way
                                            WHEN 'B' THEN -a.pay_amount
                                            WHEN 'D' THEN -a.pay_amount
                                            ELSE a.pay_amount
                                          END )
                          ELSE ( CASE a.sell_way
                                   WHEN 'B'
                                   THEN -a.pay_amount * ISNULL(b.rate, 1)
                                   WHEN 'D'
                                   THEN -a.pay_amount * ISNULL(b.rate, 1)
                                   ELSE a.pay_amount * ISNULL(b.rate, 1)
                                 END )
                        END) AS rmb_amt ,
                    SUM(CASE b.pay_flag
                          WHEN '1' THEN ( CASE a.sell_way
                                            WHEN 'A' THEN a.pay_amount
                                            WHEN 'D' THEN -a.pay_amount
                                            ELSE 0
                                          END )
                          ELSE ( CASE a.sell_way
                                   WHEN 'A'
                                   THEN a.pay_amount * ISNULL(b.rate, 1)
                                   WHEN 'D'
                                   THEN -a.pay_amount * ISNULL(b.rate, 1)
                                   ELSE 0
                                 END )
                        END) AS sale_amt ,
                    SUM(CASE a.sell_way
                          WHEN 'B' THEN a.pay_amount * ISNULL(b.rate, 1)
                          ELSE 0
                        END) AS ret_amt                    
          FROM      t_rm_payflow a
                    LEFT JOIN t_bd_payment_info b ON b.pay_way = a.pay_way
                    LEFT JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no,4) 
                    LEFT JOIN t_bd_branch_area d on c.branch_clsno = d.branch_clsno 
                    LEFT JOIN t_sys_operator o with(nolock) on o.oper_id = a.oper_id            
          {0}
          GROUP BY  
                    d.branch_clsno,
                    d.branch_clsname,
                    LEFT(a.branch_no,4) ,
                    c.branch_name,
                    a.oper_id ,
                    o.oper_name,
                    a.sell_way ,
                    a.memo ,
                    REPLACE(a.pay_way, 'LEV', 'RMB') ,
                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') ,
                    b.rate
        ) S
GROUP BY branch_clsno,
        branch_clsname,
        branch_no ,
        branch_name,
        oper_id ,
        oper_name ,
        sell_way ,
        pay_way ,
        pay_name ,
        rate
        
                ";

                // Sell_way C rows are excluded in every case.
                str_where.Append(" AND a.sell_way <> 'C'");

                // GZH payments are kept only when is_gzh is present and true; otherwise they are
                // dropped along with RPA, DJF and GIF.
                if (conditions.ContainsKey("is_gzh") && conditions["is_gzh"].ToObject<bool>() == true)
                {
                    str_where.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF')");
                }
                else
                {
                    str_where.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF','GZH')");
                }

                // b comes from a LEFT JOIN, but a row with no t_bd_payment_info match has a NULL
                // pay_flag, which fails this IN test, so such rows are dropped.
                str_where.Append(" AND b.pay_flag IN ( '0', '1', '6','8' )");
                // The IS NULL arm is needed because memo <> 'ORD_PAY' is unknown for a NULL memo
                // and would otherwise drop those rows.
                str_where.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");
            }
            else 
            {                
                // The outer query re-sums the inner rows by their category label, so memo values
                // and sell_way codes that map to the same label collapse into one row. Pay_way and
                // rate stay in the outer GROUP BY without being selected. One pay_name can
                // therefore still span several rows when its pay_way or rate differs. LEV is
                // rewritten to RMB before grouping, so both are counted together.
                Sql = @" 
                 SELECT  branch_clsno,
        branch_clsname,
        branch_no ,
        branch_name,
        oper_id ,
        oper_name ,
        sell_way ,    
        pay_name ,
        SUM(real_amt) AS real_amt ,
        SUM(rmb_amt) AS rmb_amt ,
        SUM(sale_amt) AS sale_amt ,
        SUM(ret_amt) AS ret_amt 
FROM    ( SELECT    
                    d.branch_clsno,
                    d.branch_clsname,
                    LEFT(a.branch_no,4) AS branch_no ,
                    c.branch_name,
                    a.oper_id ,
                    o.oper_name,
                    --dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
                    ( CASE RTRIM(LTRIM(a.memo))
                        WHEN '储值卡充值' THEN '储值卡充值'
                        WHEN '储值卡批量充值' THEN '储值卡批量充值'
                        WHEN '储值卡项目充值' THEN '储值卡项目充值'
                        WHEN '#挂账回款' THEN '挂账回款'
                        WHEN '充值卡充值' THEN '充值卡充值'
                        WHEN '充值卡项目充值' THEN '充值卡项目充值'
                        WHEN '充值卡退卡' THEN '充值卡退卡'
                        WHEN '订金' THEN '订金' 
						WHEN '收订金' THEN '收订金'
						WHEN '退订金' THEN '退订金'
                        WHEN '#订金收取' THEN '订金收取' 
                        WHEN '#订金返还' THEN '订金返还' 
                        WHEN '批量制卡(预存金额)' THEN '批量制卡(预存金额)'
                        ELSE ( CASE a.sell_way
                                 WHEN 'C' THEN '赠送'
                                 WHEN 'B' THEN '退货'
                                 WHEN 'D' THEN '找零'
                                 ELSE '销售'
                               END )
                      END ) AS sell_way ,
                    REPLACE(a.pay_way, 'LEV', 'RMB') AS pay_way ,
                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') AS pay_name ,
                    ISNULL(b.rate, 1) AS rate ,
                    SUM(CASE a.sell_way
                          WHEN 'B' THEN -a.pay_amount
                          WHEN 'D' THEN -a.pay_amount
                          ELSE a.pay_amount
                        END) AS real_amt ,
                    SUM(CASE b.pay_flag
                          WHEN '1' THEN ( CASE a.sell_way
                                            WHEN 'B' THEN -a.pay_amount
                                            WHEN 'D' THEN -a.pay_amount
                                            ELSE a.pay_amount
                                          END )
                          ELSE ( CASE a.sell_way
                                   WHEN 'B'
                                   THEN -a.pay_amount * ISNULL(b.rate, 1)
                                   WHEN 'D'
                                   THEN -a.pay_amount * ISNULL(b.rate, 1)
                                   ELSE a.pay_amount * ISNULL(b.rate, 1)
                                 END )
                        END) AS rmb_amt ,
                    SUM(CASE b.pay_flag
                          WHEN '1' THEN ( CASE a.sell_way
                                            WHEN 'A' THEN a.pay_amount
                                            WHEN 'D' THEN -a.pay_amount
                                            ELSE 0
                                          END )
                          ELSE ( CASE a.sell_way
                                   WHEN 'A'
                                   THEN a.pay_amount * ISNULL(b.rate, 1)
                                   WHEN 'D'
                                   THEN -a.pay_amount * ISNULL(b.rate, 1)
                                   ELSE 0
                                 END )
                        END) AS sale_amt ,
                    SUM(CASE a.sell_way
                          WHEN 'B' THEN a.pay_amount * ISNULL(b.rate, 1)
                          ELSE 0
                        END) AS ret_amt 
          FROM      t_rm_payflow a
                    LEFT JOIN t_bd_payment_info b ON b.pay_way = a.pay_way
                    LEFT JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no,4) 
                    LEFT JOIN t_bd_branch_area d on c.branch_clsno = d.branch_clsno
                    LEFT JOIN t_sys_operator o with(nolock) on o.oper_id = a.oper_id             
          {0}
          GROUP BY  
                    d.branch_clsno,
                    d.branch_clsname,
                    LEFT(a.branch_no,4) ,
                    c.branch_name,
                    a.oper_id ,
                    o.oper_name,
                    a.sell_way ,
                    a.memo ,
                    REPLACE(a.pay_way, 'LEV', 'RMB') ,
                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') ,
                    b.rate
        ) S
GROUP BY branch_clsno,
        branch_clsname,
        branch_no ,
        branch_name,
        oper_id ,
        oper_name ,
        sell_way ,
        pay_way ,
        pay_name ,
        rate
                ";

                // Same fixed filters as the other branch.
                str_where.Append(" AND a.sell_way <> 'C'");

                if (conditions.ContainsKey("is_gzh") && conditions["is_gzh"].ToObject<bool>() == true)
                {
                    str_where.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF')");
                }
                else
                {
                    str_where.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF','GZH')");
                }

                str_where.Append(" AND b.pay_flag IN ( '0', '1', '6','8' )");
                str_where.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");
            }

            // Each filter added from here uses a named parameter only under the same key-present,
            // non-blank test that GetParams uses to add it. A new filter needs a matching
            // parameter there, or the query fails for a missing parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                str_where.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                str_where.Append(" AND a.oper_date <= @endDate ");
            }
            // Only the first four characters of the stored branch number are compared. GetParams
            // appends '%', so an input of "01" matches every branch prefix starting with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                str_where.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a missing area class into '', so rows without an area never match a
                // non-empty prefix pattern.
                str_where.Append(" AND ISNULL(d.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                str_where.Append(" AND a.oper_id LIKE @oper_id");
            }
            // The values "other" and "RMB" get fixed SQL with no placeholder, which is why
            // GetParams adds @pay_way only for other values.
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                if (conditions["pay_way"].ToObject<string>().Trim() == "other")
                {
                    // "other" selects the methods whose payment info has pay_flag 0 and a pay_memo
                    // different from the fixed text.
                    str_where.Append(" AND a.pay_way in(select pay_way from t_bd_payment_info where pay_flag=0 and pay_memo<>'系统默认')");
                }
                else
                {
                    if (conditions["pay_way"].ToObject<string>().Trim() == "RMB")
                    {
                        // RMB also covers LEV, matching the LEV-to-RMB rewrite in the SELECT.
                        str_where.Append(" AND a.pay_way in('RMB','LEV')");
                    }
                    else
                    {
                        str_where.Append(" AND a.pay_way = @pay_way");
                    }
                }
            }

            // Only an explicit false removes CHG rows; true or an absent key adds no condition.
            // The IS NULL arm keeps rows with no pay_way, which the inequality alone would drop.
            if (conditions.ContainsKey("zero") && !string.IsNullOrEmpty(conditions["zero"].ToObject<string>().Trim())){
                if (!conditions["zero"].ToObject<bool>())
                {
                    str_where.Append(" AND (a.pay_way <> 'CHG' OR a.pay_way IS NULL)");
                }
            }

            // "pay" drops rows with that memo and "save" keeps only them. ISNULL makes a NULL memo
            // count as different, so "pay" keeps it and "save" drops it. Any other paytype adds
            // nothing.
            if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
            {
                string paytype = conditions["paytype"].ToObject<string>().Trim();
                if (paytype == "pay")
                {
                    str_where.Append(" AND ISNULL(a.memo,'') <> '储值卡充值'");
                }
                else if (paytype == "save")
                {
                    str_where.Append(" AND ISNULL(a.memo,'') = '储值卡充值'");
                }
            }

            // The base class receives table alias "a" and column "branch_no". Its returned text is
            // appended as is, after the other conditions.
            string str_branch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            str_where.Append(str_branch);

            // str_where always holds at least the sell_way condition, so the WHERE is always
            // emitted. The leading 1=1 lets every appended condition begin with AND.
            string str_whereSql = str_where.Length > 0 ? string.Format(" WHERE 1=1 {0}", str_where.ToString()) : "";
            // string.Format fills {0}, so a literal brace later added to either query text must be
            // doubled or Format throws.
            string strSql = string.Format(Sql, str_whereSql);
            return strSql;
        }

        /// <summary>
        /// Totals expression over the four amount aliases of the outer SELECT, the same columns
        /// listed in GetSumDictionary.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_amt) AS real_amt,SUM(rmb_amt) AS rmb_amt,
                     SUM(sale_amt) AS sale_amt,SUM(ret_amt) AS ret_amt";
        }

        /// <summary>
        /// branch_no here is the outer alias holding the four-character branch prefix.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Builds one SqlParameter for each placeholder GetSqlString emits, using identical key and
        /// blank checks. time serves only to cap an end date that is now or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, the begin bound falls back to 1900-01-01
                // midnight.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime tempbeginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue) tempbeginDate = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", tempbeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The far-future default applies only when the end token converts to null.
                DateTime tempendDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate.HasValue)
                {
                    // When the requested end is now or later and time was supplied, the bound
                    // becomes time. A range reaching into the future is therefore cut at that
                    // moment instead of the end of the requested day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0 && time.HasValue)
                    {
                        tempendDate = time.Value;
                        if (DateTime.Compare(endDate.Value, DateTime.Now) < 0)
                        {
                            tempendDate = endDate.Value;
                        }
                    }
                    else
                    {
                        // Reached for an end before now, or when time is null. An end that carries
                        // a time of day is used as given. A bare day at 00:00:00 becomes 23:59:59
                        // of that day, so the whole day is included.
                        DateTime dt_endDate = endDate.Value;
                        // Any nonzero time, even one tick past midnight, counts as an explicit
                        // time and is not widened.
                        if (dt_endDate.TimeOfDay.Ticks > 0)
                        {
                            tempendDate = endDate.Value;
                        }
                        else
                        {
                            dt_endDate = endDate.Value;
                            dt_endDate = dt_endDate.AddHours(23);
                            dt_endDate = dt_endDate.AddMinutes(59);
                            tempendDate = dt_endDate.AddSeconds(59);
                        }
                    }
                }
                list.Add(new SqlParameter("@endDate", tempendDate));
            }
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE into a prefix match; the same holds for
                // branch_clsno and oper_id below.
                list.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new System.Data.SqlClient.SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                list.Add(new System.Data.SqlClient.SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // The "other" and "RMB" texts in GetSqlString have no @pay_way placeholder, so no
                // parameter is added for them.
                if (conditions["pay_way"].ToObject<string>().Trim() != "other" && conditions["pay_way"].ToObject<string>().Trim() != "RMB")
                {
                    list.Add(new System.Data.SqlClient.SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
                }
            }
            
            return list;
        }

        /// <summary>
        /// Keys are the outer column aliases, each mapped to a SUM over that alias, mirroring
        /// GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                { "real_amt", new SumExpression("SUM(real_amt)") },
                { "rmb_amt", new SumExpression("SUM(rmb_amt)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "ret_amt", new SumExpression("SUM(ret_amt)") },
            };
        }

        /// <summary>
        /// Grouping uses only the branch prefix alias.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> list = new List<string>() { "branch_no" };
            return list;
        }



        /// <summary>
        /// No extra ordering columns are supplied; sorting comes from GetDefaultSort.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> list = new List<string>();
            return list;
        }
    }
}
