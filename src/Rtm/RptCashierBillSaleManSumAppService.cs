/*
 * Builds the SQL for a cashier payment summary that totals t_rm_payflow amounts per branch prefix,
 * area, operator, sale-way label and payment name, and supplies the matching parameters and total
 * expressions to the grouping report base class. GetSqlString reads the TradeVersions setting to
 * pick one of two query texts, then puts filters built from the conditions dictionary into the {0}
 * slot. GetParams adds a SqlParameter under the same tests on the same keys, so every placeholder
 * inserted by GetSqlString gets exactly one value. The sum, sort and group-by overrides name
 * aliases of the outer select, so renaming a column there means changing them too.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// The only state is the settings service, read on every GetSqlString call to choose the query
    /// text; the other overrides depend only on their arguments.
    /// </summary>
    public class RptCashierBillSaleManSumAppService : BaseGroupReportAppService<RptCashierBillCasherDTO>
    {
        /// <summary>
        /// 系统设置
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// Two-level query: the inner select groups raw rows by memo and sell_way so the CASE can
        /// turn each memo into a label, and the outer select regroups by that label, merging memos
        /// that share one. pay_way and rate stay in the outer GROUP BY without being selected, so
        /// one pay_name can show on two rows when it is reached through two pay_way codes or two
        /// rates.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sign rules, worked for a sell_way 'B' payment of 50 with pay_flag '0' and rate 2:
            // real_amt -50, rmb_amt -100, sale_amt 0, ret_amt 100. With pay_flag '1' the rate is
            // ignored, so rmb_amt is -50. A 'D' row subtracts from real_amt, rmb_amt and sale_amt,
            // and only 'A' adds to sale_amt. A NULL rate counts as 1, LEV codes are folded into
            // RMB, and a memo not in the list falls back to a label taken from sell_way.
            string sql = @" 
                 SELECT branch_clsno,
        branch_clsname,
        branch_no ,
        branch_name,
        oper_id as oper_id ,
        oper_name as oper_name ,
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
                    a.oper_id,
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


            // Same query as sql except that the memo CASE recognises four more memo values, each
            // given its own sell_way label instead of the sell_way fallback; it is formatted only
            // when TradeVersions is not "A".
            string oldVersionSql = @" 
                 SELECT  branch_clsno,
        branch_clsname,
        branch_no ,
        branch_name,
        oper_id as oper_id ,
        oper_name as oper_name ,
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
                    a.oper_id,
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
            // "A" selects sql; any other value, including null, selects oldVersionSql. Both
            // branches build the same filter clauses and differ only in which text they format.
            if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
            {
                // The text assigned here matches the initial value of sql, so the "A" branch
                // formats the shorter memo mapping.
                sql = @" 
                 SELECT branch_clsno,
        branch_clsname,
        branch_no ,
        branch_name,
        oper_id as oper_id ,
        oper_name as oper_name ,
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
                    a.oper_id,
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


                // The first clauses are unconditional, so where is never empty and the query
                // always gets a WHERE; every clause begins with AND so that it can follow the 1=1
                // added at the end.
                StringBuilder where = new StringBuilder();
                where.Append(" AND a.sell_way <> 'C'");//2022-4-20 销售排除赠送的金额
                // is_gzh true keeps GZH payments; absent or false also excludes them along with
                // RPA, DJF and GIF. NOT IN drops rows whose pay_way is NULL, and the pay_flag test
                // that follows drops payflow rows with no t_bd_payment_info match, since their
                // NULL flag fails IN.
                if (conditions.ContainsKey("is_gzh") && conditions["is_gzh"].ToObject<bool>())
                {
                    where.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF')");
                }
                else
                {
                    where.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF','GZH')");
                }
                where.Append(" AND b.pay_flag IN ( '0', '1', '6','8' )");
                where.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");//2023-08-15 添加销售收订金的时候排除

                // Each date clause is added only when the key holds non-blank text, the same test
                // GetParams uses before adding the parameter; a key that holds only spaces adds
                // neither.
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    where.Append(" AND a.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    where.Append(" AND a.oper_date <= @endDate ");
                }
                // Branch, area and operator filters use LIKE with values that GetParams ends with
                // %, giving prefix matches. branch_no is cut to four characters as in the select,
                // and ISNULL makes a row with no area compare as an empty string.
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    where.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
                }
                if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                {
                    where.Append(" AND ISNULL(d.branch_clsno,'') LIKE @branch_clsno");
                }
                if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
                {
                    where.Append(" AND a.oper_id LIKE @oper_id");
                }
                // pay_way is trimmed and compared three times; only the final branch uses
                // @pay_way, matching GetParams, which skips that parameter for "other" and "RMB".
                if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
                {
                    // "other" selects pay ways whose payment info has pay_flag 0 and a pay_memo
                    // different from the literal in the subquery; "RMB" also takes LEV rows, in
                    // line with the LEV-to-RMB fold in the select.
                    if (conditions["pay_way"].ToObject<string>().Trim() == "other")
                    {
                        where.Append(" AND a.pay_way in(select pay_way from t_bd_payment_info where pay_flag=0 and pay_memo<>'系统默认')");
                    }
                    else if (conditions["pay_way"].ToObject<string>().Trim() == "RMB")
                    {
                        where.Append(" AND a.pay_way in('RMB','LEV')");
                    }
                    else
                    {
                        where.Append(" AND a.pay_way = @pay_way");
                    }
                }
                // zero is read as a string to check that it is non-blank, then converted to bool;
                // only false adds the clause, which drops CHG rows while keeping rows whose
                // pay_way is NULL.
                if (conditions.ContainsKey("zero") && !string.IsNullOrEmpty(conditions["zero"].ToObject<string>().Trim()))
                {
                    if (!conditions["zero"].ToObject<bool>())
                    {
                        where.Append(" AND (a.pay_way <> 'CHG' OR a.pay_way IS NULL)");
                    }
                }
                // pay keeps rows whose memo differs from the value in the clause, save keeps only
                // rows equal to it, and ISNULL lets NULL memos count as different; any other
                // paytype adds no filter.
                if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
                {
                    string paytype = conditions["paytype"].ToObject<string>().Trim();
                    if (paytype == "pay")
                        where.Append(" AND ISNULL(a.memo,'') <> '储值卡充值'");
                    else if (paytype == "save")
                        where.Append(" AND ISNULL(a.memo,'') = '储值卡充值'");
                }

                // Permission clause from the base class for alias a on branch_no; it is appended
                // as returned, after the AND clauses, so it has to fit at that position in the
                // text.
                string grantWhere = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                where.Append(grantWhere);
                // Turns the clauses into " WHERE 1=1 AND ..."; because where always holds the
                // unconditional clauses, the empty-string arm is not taken in this branch.
                string condition = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
                // The clause lands in the inner select before its GROUP BY, so filters act on raw
                // payflow rows rather than on totals. The SQL text has no other braces, which
                // string.Format would otherwise read as placeholders.
                string result = string.Format(sql, condition);

                return result;


            }
            else
            {

                // Same filter construction as the "A" branch; a change to either set of clauses
                // has to be repeated in the other to keep both query texts filtered alike.
                StringBuilder where = new StringBuilder();
                where.Append(" AND a.sell_way <> 'C'");//2022-4-20 销售排除赠送的金额
                if (conditions.ContainsKey("is_gzh") && conditions["is_gzh"].ToObject<bool>())
                {
                    where.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF')");
                }
                else
                {
                    where.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF','GZH')");
                }
                where.Append(" AND b.pay_flag IN ( '0', '1', '6','8' )");

                where.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");//2023-08-15 添加销售收订金的时候排除

                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    where.Append(" AND a.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    where.Append(" AND a.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    where.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
                }
                if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                {
                    where.Append(" AND ISNULL(d.branch_clsno,'') LIKE @branch_clsno");
                }
                if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
                {
                    where.Append(" AND a.oper_id LIKE @oper_id");
                }
                if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
                {
                    if (conditions["pay_way"].ToObject<string>().Trim() == "other")
                    {
                        where.Append(" AND a.pay_way in(select pay_way from t_bd_payment_info where pay_flag=0 and pay_memo<>'系统默认')");
                    }
                    else if (conditions["pay_way"].ToObject<string>().Trim() == "RMB")
                    {
                        where.Append(" AND a.pay_way in('RMB','LEV')");
                    }
                    else
                    {
                        where.Append(" AND a.pay_way = @pay_way");
                    }
                }
                if (conditions.ContainsKey("zero") && !string.IsNullOrEmpty(conditions["zero"].ToObject<string>().Trim()))
                {
                    if (!conditions["zero"].ToObject<bool>())
                    {
                        where.Append(" AND (a.pay_way <> 'CHG' OR a.pay_way IS NULL)");
                    }
                }
                if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
                {
                    string paytype = conditions["paytype"].ToObject<string>().Trim();
                    if (paytype == "pay")
                        where.Append(" AND ISNULL(a.memo,'') <> '储值卡充值'");
                    else if (paytype == "save")
                        where.Append(" AND ISNULL(a.memo,'') = '储值卡充值'");
                }

                string grantWhere = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                where.Append(grantWhere);
                string condition = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
                // Identical to the "A" branch result except that the filters are placed into
                // oldVersionSql.
                string result = string.Format(oldVersionSql, condition);

                return result;
            }
        }


        /// <summary>
        /// Totals over the report's result columns; every alias used here must exist in the outer
        /// select of GetSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_amt) AS real_amt,SUM(rmb_amt) AS rmb_amt,
                     SUM(sale_amt) AS sale_amt,SUM(ret_amt) AS ret_amt";
        }

        /// <summary>
        /// Default sort column, one of the outer select's aliases.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_id";
        }



        /// <summary>
        /// Follows the conditional tests of GetSqlString so each placeholder gets one parameter;
        /// time is used only when the requested end date has not yet passed.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            DateTime? temp;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null falls back to the early default below, leaving the
                // lower bound open.
                temp = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                    beginDate = temp.Value;
                result.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                temp = conditions["endDate"].ToObject<DateTime?>();
                // Far-future default used when the end date converts to null, leaving the upper
                // bound open.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                {
                    // An end date at or after the current moment, with time supplied, becomes
                    // time; the inner check returns to temp only if the clock has moved past temp
                    // between the two DateTime.Now reads.
                    int tempCompare = DateTime.Compare(temp.Value, DateTime.Now);
                    if (tempCompare >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                        if (DateTime.Compare(temp.Value, DateTime.Now) < 0)
                        {
                            endDate = temp.Value;
                        }

                    }
                    else
                    {
                        // A past end date, or any end date when time is null, lands here. A value
                        // with a time of day is kept as given, so 14:30 stays 14:30. A bare date
                        // at midnight is moved to 23:59:59 of that day so the <= test covers the
                        // whole day.
                        if (temp.Value.TimeOfDay.Ticks > 0)
                        {
                            endDate = temp.Value;
                        }
                        else
                        {
                            endDate = temp.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                result.Add(new SqlParameter("@endDate", endDate));
            }
            // The trailing % makes a prefix match: an entry of 01 matches branch prefixes 0101 and
            // 0199.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // "other" and "RMB" are written as literal lists in GetSqlString, so they get no
                // @pay_way parameter.
                if (conditions["pay_way"].ToObject<string>().Trim() != "other" && conditions["pay_way"].ToObject<string>().Trim() != "RMB")
                {
                    result.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
                }
            }

            return result;
        }

        /// <summary>
        /// Total expressions keyed by result column; keys and sums match the aliases in
        /// GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                { "real_amt", new SumExpression("SUM(real_amt)") },
                { "rmb_amt", new SumExpression("SUM(rmb_amt)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "ret_amt", new SumExpression("SUM(ret_amt)") }
            };
        }

        /// <summary>
        /// Group key passed to the base report: only oper_id, a column of the outer select.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> groupByFields = new List<string>() { "oper_id" };
            return groupByFields;
        }

        /// <summary>
        /// Returns an empty list, so no extra order-by fields are supplied.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> result = new List<string>();
            return result;
        }
    }
}
