/*
 * Builds the SQL text and parameters for a report that totals cashier payment-flow rows by branch
 * area, branch, operator, sale type and payment method. GetSqlString picks one of two query
 * templates from the TradeVersions system setting. It then appends fixed and user-chosen filters
 * to one WHERE clause and puts that clause into the template's {0} placeholder. GetParams supplies
 * the matching @-parameters from the same condition dictionary, so a filter added on one side must
 * be added under the same test on the other. GetSumSqlString and GetDefaultSort give the base
 * report its total columns and sort key, and both must name columns the template outputs.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 收银单收款方式统计
    /// </summary>
    public class RptCashierBillPayWayAppService : BaseReportAppService<RptCashierBillCasherDTO>
    {
        /// <summary>
        /// Setting service read on every GetSqlString call to choose the query template; the
        /// constructor creates the concrete implementation directly.
        /// </summary>
        ISysSettingService sysSetSrv;

        public RptCashierBillPayWayAppService()
        {
            sysSetSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
        }

        /// <summary>
        /// Constant true; BaseReportAppService consumes this flag, so changing it changes how the
        /// base runs this report, not the SQL built here.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";

            StringBuilder sqlWhere = new StringBuilder();
            // Exact match on "A"; an empty, null or differently cased value falls to the second
            // template.
            if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
            {
                #region==t_rm_payflow_A
                // The inner query groups by four-character branch prefix, operator, sell_way, memo
                // and payment method, then computes four signed sums; the outer query joins the
                // names and regroups. Example for a row of 10 at rate 2 with pay_flag '0':
                // sell_way 'A' gives real 10, rmb 20, sale 20, ret 0; 'B' gives real -10, rmb -20,
                // sale 0, ret 20; 'D' gives real -10, rmb -20, sale -20, ret 0. With pay_flag '1'
                // the rate is ignored for rmb_amt and sale_amt, while ret_amt still multiplies by
                // it.
                sql = @" 
                 SELECT 
		d.branch_clsno,
        d.branch_clsname,
        s.branch_no ,
        c.branch_name,
        s.oper_id ,
        o.oper_name ,
        sell_way ,    
        pay_name ,
        SUM(real_amt) AS real_amt ,
        SUM(rmb_amt) AS rmb_amt ,
        SUM(sale_amt) AS sale_amt ,
        SUM(ret_amt) AS ret_amt
FROM    ( SELECT   
                    LEFT(a.branch_no,4) AS branch_no ,
                    a.oper_id ,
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
          FROM      t_rm_payflow a with(nolock)
                    LEFT JOIN t_bd_payment_info b with(nolock) ON b.pay_way = a.pay_way            
          {0}
          GROUP BY  
                    LEFT(a.branch_no,4) ,
                    a.oper_id ,
                    a.sell_way ,
                    a.memo ,
                    REPLACE(a.pay_way, 'LEV', 'RMB') ,
                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') ,
                    b.rate
        ) S 
        LEFT JOIN t_bd_branch_info c with(nolock) ON c.branch_no = s.branch_no 
        LEFT JOIN t_bd_branch_area d with(nolock) on c.branch_clsno = d.branch_clsno
        LEFT JOIN t_sys_operator o with(nolock) on o.oper_id = s.oper_id   
GROUP BY 
		d.branch_clsno,
        d.branch_clsname,
        s.branch_no ,
        c.branch_name,
        s.oper_id ,
        o.oper_name ,
        sell_way ,
        pay_way ,
        pay_name ,
        rate
        
                ";
                // Fixed filters for every run drop gift rows (sell_way 'C') and the RPA and GIF
                // methods. Because b.pay_flag is tested in WHERE, rows with no matching
                // t_bd_payment_info record are excluded as well, despite the LEFT JOIN.
                sqlWhere.Append(" AND a.sell_way <> 'C'");
                sqlWhere.Append(" AND a.pay_way NOT IN('RPA','GIF')");
                sqlWhere.Append(" AND b.pay_flag IN ( '0', '1', '6' )");
                // A NULL memo is kept explicitly, because memo <> 'ORD_PAY' is unknown for NULL
                // and would drop those rows.
                sqlWhere.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");
                #endregion

                #region==条件
                // Date bounds are inclusive against a.oper_date; the parameter values, including
                // the end-of-day extension, come from GetParams.
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sqlWhere.Append(" AND a.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sqlWhere.Append(" AND a.oper_date <= @endDate ");
                }
                // Compares only the first four characters of the payflow branch number with a
                // prefix pattern that GetParams builds by appending '%'.
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    sqlWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
                }
                if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                {
                    // In the "A" template, d is only joined in the outer query, so the branch class
                    // is looked up through a subquery on the payflow branch number.
                    sqlWhere.Append(" AND LEFT(a.branch_no,4) IN (SELECT bc.branch_no FROM t_bd_branch_info bc with(nolock) LEFT JOIN t_bd_branch_area ba with(nolock) on bc.branch_clsno = ba.branch_clsno WHERE ISNULL(ba.branch_clsno,'') LIKE @branch_clsno)");
                }
                // Prefix match on the operator: an input of '01' becomes '01%' and also matches
                // '012'.
                if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
                {
                    sqlWhere.Append(" AND a.oper_id LIKE @oper_id");
                }

                // 'other' selects methods whose pay_flag is 0 and whose pay_memo differs from the
                // fixed label. 'RMB' also takes LEV rows, which matches the LEV-to-RMB replacement
                // in the select. Any other value is an exact match through @pay_way, and GetParams
                // adds that parameter only in this case.
                if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
                {
                    if (conditions["pay_way"].ToObject<string>().Trim() == "other")
                    {
                        sqlWhere.Append(" AND a.pay_way in(select pay_way from t_bd_payment_info where pay_flag=0 and pay_memo<>'系统默认')");
                    }
                    else
                    {
                        if (conditions["pay_way"].ToObject<string>().Trim() == "RMB")
                        {
                            sqlWhere.Append(" AND a.pay_way in('RMB','LEV')");
                        }
                        else
                        {
                            sqlWhere.Append(" AND a.pay_way = @pay_way");
                        }
                    }
                }
                // Only an explicit false removes CHG rows; true, or no key at all, keeps them.
                // NULL pay_way is kept, so this filter removes nothing but CHG.
                if (conditions.ContainsKey("zero") && !string.IsNullOrEmpty(conditions["zero"].ToObject<string>().Trim()))
                {
                    if (!conditions["zero"].ToObject<bool>())
                    {
                        sqlWhere.Append(" AND (a.pay_way <> 'CHG' OR a.pay_way IS NULL)");
                    }
                }
                // 'pay' excludes the four listed memo values and 'save' keeps only those four;
                // ISNULL makes a NULL memo count as none of them. Any other paytype adds no
                // filter.
                if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
                {
                    switch (conditions["paytype"].ToObject<string>().Trim())
                    {
                        case "pay":
                            sqlWhere.Append(" AND (ISNULL(a.memo,'') <> '储值卡充值' and (ISNULL(a.memo,'')) <> '储值卡项目充值' and (ISNULL(a.memo,'')) <> '储值卡批量充值' and  (ISNULL(a.memo,'')) <> '批量制卡(预存金额)' )");
                            break;
                        case "save":
                            sqlWhere.Append(" AND (ISNULL(a.memo,'') = '储值卡充值'  or (ISNULL(a.memo,'')) = '储值卡项目充值' or (ISNULL(a.memo,'')) = '储值卡批量充值' or (ISNULL(a.memo,''))='批量制卡(预存金额)') ");
                            break;
                        default:
                            break;
                    }
                }

                // DJF rows are dropped only when showDJF is explicitly false.
                if (conditions.ContainsKey("showDJF") && !string.IsNullOrEmpty(conditions["showDJF"].ToObject<string>().Trim()))
                {
                    if (!conditions["showDJF"].ToObject<bool>())
                    {
                        sqlWhere.Append(" AND a.pay_way NOT IN('DJF')");
                    }
                }
                // The base class builds the branch-permission fragment on alias a and column
                // branch_no, and it is appended last. Because it is concatenated directly after
                // the other fragments, it must be empty or begin with its own connector.
                var sqlWhere1 = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                sqlWhere.Append(sqlWhere1);
                #endregion
            }
            else
            {
                #region==t_rm_payflow_D
                // Same sums and sell_way labels as the first template, and its memo CASE lists
                // additional deposit labels. Branch, area and operator tables are joined inside
                // the inner query, so their columns can be filtered directly. Both GROUP BY levels
                // keep pay_way and rate, so one payment name that appears with two rates yields
                // two output rows.
                sql = @" 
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
          FROM      t_rm_payflow a with(nolock)
                    LEFT JOIN t_bd_payment_info b with(nolock) ON b.pay_way = a.pay_way
                    LEFT JOIN t_bd_branch_info c with(nolock) ON c.branch_no = LEFT(a.branch_no,4) 
                    LEFT JOIN t_bd_branch_area d with(nolock) on c.branch_clsno = d.branch_clsno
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
                // Same fixed filters as the first template, with the same exclusion of rows that
                // have no payment_info match and the same handling of NULL memo.
                sqlWhere.Append(" AND a.sell_way <> 'C'");
                sqlWhere.Append(" AND a.pay_way NOT IN('RPA','GIF')");
                sqlWhere.Append(" AND b.pay_flag IN ( '0', '1', '6' )");
                sqlWhere.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");
                #endregion

                #region==条件
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sqlWhere.Append(" AND a.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sqlWhere.Append(" AND a.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    sqlWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
                }
                if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                {
                    // Here d is joined in the inner query, so the area number is filtered
                    // directly; rows without an area are compared as ''.
                    sqlWhere.Append(" AND ISNULL(d.branch_clsno,'') LIKE @branch_clsno");
                }
                if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
                {
                    sqlWhere.Append(" AND a.oper_id LIKE @oper_id");
                }

                if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
                {
                    if (conditions["pay_way"].ToObject<string>().Trim() == "other")
                    {
                        sqlWhere.Append(" AND a.pay_way in(select pay_way from t_bd_payment_info where pay_flag=0 and pay_memo<>'系统默认')");
                    }
                    else
                    {
                        if (conditions["pay_way"].ToObject<string>().Trim() == "RMB")
                        {
                            sqlWhere.Append(" AND a.pay_way in('RMB','LEV')");
                        }
                        else
                        {
                            sqlWhere.Append(" AND a.pay_way = @pay_way");
                        }
                    }
                }
                if (conditions.ContainsKey("zero") && !string.IsNullOrEmpty(conditions["zero"].ToObject<string>().Trim()))
                {
                    if (!conditions["zero"].ToObject<bool>())
                    {
                        sqlWhere.Append(" AND (a.pay_way <> 'CHG' OR a.pay_way IS NULL)");
                    }
                }
                if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
                {
                    switch (conditions["paytype"].ToObject<string>().Trim())
                    {
                        case "pay":
                            sqlWhere.Append(" AND (ISNULL(a.memo,'') <> '储值卡充值' and (ISNULL(a.memo,'')) <> '储值卡项目充值' and (ISNULL(a.memo,'')) <> '储值卡批量充值' and  (ISNULL(a.memo,'')) <> '批量制卡(预存金额)' )");
                            break;
                        case "save":
                            sqlWhere.Append(" AND (ISNULL(a.memo,'') = '储值卡充值'  or (ISNULL(a.memo,'')) = '储值卡项目充值' or (ISNULL(a.memo,'')) = '储值卡批量充值' or (ISNULL(a.memo,''))='批量制卡(预存金额)') ");
                            break;
                        default:
                            break;
                    }
                }

                if (conditions.ContainsKey("showDJF") && !string.IsNullOrEmpty(conditions["showDJF"].ToObject<string>().Trim()))
                {
                    if (!conditions["showDJF"].ToObject<bool>())
                    {
                        sqlWhere.Append(" AND a.pay_way NOT IN('DJF')");
                    }
                }
                var sqlWhere1 = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                sqlWhere.Append(sqlWhere1);
                #endregion
            }
            
            // Every fragment begins with AND, so 1=1 gives them a valid head; the fixed filters
            // make sqlWhere non-empty on both paths.
            string whereSql = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            
            // Inserts the WHERE clause into {0} of the chosen template; any literal brace added to
            // a template would have to be doubled for string.Format.
            string sqlString = string.Format(sql, whereSql);

            return sqlString;
        }
        /// <summary>
        /// Total-row columns; these names must equal the aliases that the outer query outputs.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_amt) AS real_amt,SUM(rmb_amt) AS rmb_amt,
                     SUM(sale_amt) AS sale_amt,SUM(ret_amt) AS ret_amt";
        }

        /// <summary>
        /// Sorts by default on the four-character branch number that the outer query outputs.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            var sqlParamList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion yields null, a far-past fallback is used as the lower bound.
                var begin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime start = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin != null)
                    start = (DateTime)begin;

                sqlParamList.Add(new SqlParameter("@beginDate", start));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<DateTime?>();
                // Far-future fallback, used when the end value converts to null.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end != null)
                {
                    // An end date at or after the current local time is replaced by the
                    // caller-supplied time when one is given.
                    if (DateTime.Compare((DateTime)end, DateTime.Now) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                        if (DateTime.Compare((DateTime)end, DateTime.Now) < 0)
                        {
                            endTime = (DateTime)end;
                        }
                    }
                    else
                    {
                        // For a past end date, or when no time was supplied: a value with a time
                        // of day is used as given. A bare date at midnight is pushed to 23:59:59
                        // of the same day, so <= takes in the whole day.
                        DateTime d = (DateTime)end;
                        if (d.TimeOfDay.Ticks > 0)
                        {
                            endTime = (DateTime)end;
                        }
                        else
                        {
                            d = (DateTime)end;
                            d = d.AddHours(23);
                            d = d.AddMinutes(59);
                            endTime = d.AddSeconds(59);
                        }
                    }
                }
                sqlParamList.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes a prefix pattern that is compared with four characters:
                // '01' matches '0101' and '0102', while a five-character input can match nothing.
                sqlParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // No @pay_way is added for 'other' or 'RMB', because those fragments use literals
                // or a subquery instead.
                if (conditions["pay_way"].ToObject<string>().Trim() != "other" && conditions["pay_way"].ToObject<string>().Trim() != "RMB")
                {
                    sqlParamList.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
                }
            }
            return sqlParamList;
        }
    }
}
