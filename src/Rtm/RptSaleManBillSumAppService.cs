/*
 * Builds a per-salesperson summary of sales, returns, gifts and stored-value recharges, plus
 * shopping-voucher payments when a system setting is on. GetSqlString unions per-salesperson rows
 * from the sale flow and the payment flow, each with zeros in the columns it does not supply. An
 * outer query groups the union by salesperson code and name and sums each column. The setting
 * rpt_saleman_giftamt is read both when building the SQL and in GetSumSqlString, so the voucher
 * columns appear in rows and totals together. GetParams supplies the named date, branch and
 * salesperson parameters the conditions reference.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManBillSumAppService : BaseReportAppService<RptSaleManBillSumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool isGift = false;
            //购物券
            string sql_gift = string.Empty;
            string sql_payflow = string.Empty;
            // The setting is read on every call. Only the value "1" turns on the voucher columns
            // and the voucher union branch.
            var value = _sysSetSrv.GetSystemValByVarId("rpt_saleman_giftamt", "0", true);
            if (value == "1")
            {
                isGift = true;
            }
            if (isGift)
            {
                // Net receipts subtract vouchers from sales minus returns: sales 500, returns 50
                // and vouchers 30 give 420.
                sql_gift = @"
							 --购物券金额
							 ,SUM(gift_amt)as gift_amt,
							 --实收金额
							 (SUM(sale_money)-SUM(ret_money)-SUM(gift_amt)) as net_receipts_amt ";
                // Voucher rows come from payment flow lines with pay_way SHP. Sell_way A adds the
                // amount and B subtracts it, while any other sell_way gives NULL, which SUM skips.
                // The zeros fill the other columns by position, because UNION matches columns by
                // order, not by name. {3} takes the extra conditions, each starting with "and".
                sql_payflow = @"
									union 
									SELECT 
										t_rm_payflow.sale_man,
										ISNULL(( SELECT sale_name
												 FROM   t_rm_saleman
												 WHERE  t_rm_payflow.sale_man= t_rm_saleman.sale_id
										), '默认营业员') AS sale_name ,
										0,0,0,0,0,0,0,
										0,
										--购物券金额
										SUM(
											case t_rm_payflow.sell_way 
											when 'A' then t_rm_payflow.pay_amount when 'B' then -1*t_rm_payflow.pay_amount end
										)AS gift_amt
										,0,0 
				
									FROM t_rm_payflow with(nolock)  
									WHERE 1=1  AND t_rm_payflow.pay_way='SHP' {3} 

									GROUP BY t_rm_payflow.sale_man ";
            }
            // Each union branch lists sale_man, sale_name, sale_money, sale_qty, ret_money,
            // ret_qty, giv_qty, all_money, all_qty, sum_cz_amt, gift_amt, qty_percent and
            // money_percent in that order, so a new column must sit at the same position in every
            // branch. In the sale branch, sell_way A is a sale, B a return and C a gift, and
            // all_money ignores C and subtracts B: A 100, B 20 and C 5 give 80. The percentages
            // divide by the totals of subquery c and are 0 when that total is 0. A blank or null
            // salesperson shows as 9999.
            string ret = @" 
                            SELECT 
	                            sale_man,sale_name,
	                            SUM(sale_money)as sale_money,
	                            SUM(sale_qty)as sale_qty,
	                            SUM(ret_money)as ret_money,
	                            SUM(ret_qty)as ret_qty,
	                            SUM(giv_qty)as giv_qty,
	                            SUM(all_money)as all_money,
	                            SUM(all_qty)as all_qty,
	                            SUM(sum_cz_amt)as sum_cz_amt,
	                            SUM(qty_percent)as qty_percent,
	                            SUM(money_percent)as money_percent " + sql_gift + @" 
                            from(
                                    SELECT  ( CASE ISNULL(a.sale_man, '9999') WHEN '' THEN '9999'  ELSE a.sale_man END ) AS sale_man ,                        
                                            ISNULL(( SELECT sale_name
                                                     FROM   t_rm_saleman
                                                     WHERE  a.sale_man = t_rm_saleman.sale_id
                                                   ), '默认营业员') AS sale_name , 
                                            SUM(CASE a.sell_way WHEN 'A' THEN a.sale_money ELSE 0 END) AS sale_money ,
                                            SUM(CASE a.sell_way WHEN 'A' THEN a.sale_qnty ELSE 0 END) AS sale_qty , 
                                            SUM(CASE a.sell_way WHEN 'B' THEN a.sale_money ELSE 0 END) AS ret_money , 
                                            SUM(CASE a.sell_way WHEN 'B' THEN a.sale_qnty ELSE 0 END) AS ret_qty , 
                                            SUM(CASE a.sell_way WHEN 'C' THEN a.sale_qnty ELSE 0 END) AS giv_qty ,
                                            SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 * a.sale_money ELSE a.sale_money END) AS all_money ,
                                            SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) AS all_qty , 
                                            0 as sum_cz_amt,
											0 as gift_amt,
                                           ( CASE c.sum_qty
                                                     WHEN 0 THEN 0
                                                     ELSE ( ( SUM(CASE a.sell_way
                                                                    WHEN 'B' THEN -a.sale_qnty
                                                                    ELSE a.sale_qnty
                                                                  END) / c.sum_qty ))
                                                   END ) AS qty_percent , --数量占比
                                            ( CASE c.sum_money
                                                     WHEN 0 THEN 0
                                                     ELSE ( ( SUM(CASE a.sell_way
                                                                    WHEN 'B' THEN -a.sale_money
                                                                    ELSE a.sale_money
                                                                  END) / c.sum_money ))
                                                   END ) AS money_percent --金额占比
                                    FROM    t_rm_saleflow a with(nolock) ,                         
                                            ( SELECT    SUM(CASE sell_way WHEN 'B' THEN -sale_qnty  ELSE sale_qnty END) AS sum_qty ,
                                                        SUM(CASE sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 * sale_money ELSE sale_money END) AS sum_money
                                              FROM      t_rm_saleflow with(nolock)
                                              {0}
                                            ) c
                                    {1}        
                                    GROUP BY a.sale_man,c.sum_qty,c.sum_money

                                    union 
                                    select  
		                                    a.sale_man,
                                            ISNULL(( SELECT sale_name
                                                     FROM   t_rm_saleman
                                                     WHERE  a.sale_man = t_rm_saleman.sale_id
                                                   ), '默认营业员') AS sale_name ,
		                                    0,0,0,0,0,0,0,sum(a.pay_amount) as sum_cz_amt,0,0,0 
                                    from t_rm_payflow  a   with(nolock) 
                                    {2}
                                    group by a.sale_man " + sql_payflow + @" 
                            )AS W 

                            GROUP BY w.sale_man,w.sale_name ";

            // sbCondition filters subquery c through the table name t_rm_saleflow, sbCondition2
            // the aliased sale rows, sbCondition3 the recharge rows and sbCondition5 the voucher
            // rows. The percentages divide by c's totals, so c and the sale rows need the same
            // filters for a share to be taken out of the matching total.
            StringBuilder sbCondition = new StringBuilder();
            StringBuilder sbCondition2 = new StringBuilder();
            StringBuilder sbCondition3 = new StringBuilder();
            StringBuilder sbCondition4 = new StringBuilder();
            StringBuilder sbCondition5 = new StringBuilder();
            #region 自助查询条件

            #region 日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // CONVERT style 20 cut to ten characters leaves the yyyy-mm-dd day. SQL Server
                // converts that back to a datetime at midnight to compare it with the date
                // parameter, so sale rows compare by day while payment rows compare the full time.
                sbCondition.Append(@" AND  CONVERT(VARCHAR(10), t_rm_saleflow.oper_date, 20) >= @beginDate ");
                sbCondition2.Append(@" AND  CONVERT(VARCHAR(10), a.oper_date, 20) >= @beginDate ");
                sbCondition3.Append(@" and a.oper_date >=@beginDate ");
                sbCondition5.Append(@" and t_rm_payflow.oper_date >=@beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(@" AND CONVERT(VARCHAR(10), t_rm_saleflow.oper_date, 20) <= @endDate ");
                sbCondition2.Append(@" AND CONVERT(VARCHAR(10), a.oper_date, 20) <= @endDate ");
                sbCondition3.Append(@" and a.oper_date <=@endDate ");
                sbCondition5.Append(@" and t_rm_payflow.oper_date <=@endDate ");
            }
            #endregion
            #region 门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the branch code are compared. With the % that
                // GetParams appends, input 0001 matches any code starting with 0001.
                sbCondition.Append(@" AND LEFT(t_rm_saleflow.branch_no,4) LIKE @branch_no");
                sbCondition2.Append(@" AND LEFT(a.branch_no,4) LIKE @branch_no");
                sbCondition3.Append(@" AND LEFT(a.branch_no,4) LIKE @branch_no ");
                sbCondition5.Append(@" AND LEFT(t_rm_payflow.branch_no,4) LIKE @branch_no ");
            }
            #endregion
            #region 营业员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbCondition.Append(@" AND t_rm_saleflow.sale_man LIKE @sale_man");
                sbCondition2.Append(@" AND a.sale_man LIKE @sale_man");
                sbCondition3.Append(@" AND a.sale_man LIKE @sale_man ");
                sbCondition5.Append(@" AND t_rm_payflow.sale_man LIKE @sale_man ");
            }
            #endregion
            #endregion
            #region 按权限过滤
            // Permission fragments are built once for the table name used inside subquery c and
            // once for alias a, which serves both the sale rows and the recharge rows. The voucher
            // rows get theirs only in the gift branch below.
            string sbByBranch = GrantByBranch("t_rm_saleflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbCondition.Append(sbByBranch);
            sbByBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbCondition2.Append(sbByBranch);
            sbCondition3.Append(sbByBranch);
            #endregion
            // where and where2 are empty when nothing was collected, but where3 always has its
            // WHERE because the recharge memo filter is fixed.
            String where = sbCondition.Length > 0 ? String.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            String where2 = sbCondition2.Length > 0 ? String.Format(" WHERE 1=1 {0}", sbCondition2.ToString()) : "";
            String where3 = String.Format(" WHERE 1=1  and  (a.memo ='储值卡项目充值' or a.memo ='储值卡充值' or a.memo ='储值卡批量充值')  {0}", sbCondition3.ToString());

            string sqlString;
            // Without vouchers, ret contains no {3}, so three format arguments are enough.
            // string.Format throws FormatException when the text references an index that has no
            // argument, so {3} must stay inside the gift-only text.
            if (!isGift)
            {
                sqlString = string.Format(ret, where, where2, where3);
                return sqlString;
            }
            else
            {
                // The voucher fragments follow "WHERE 1=1 AND pay_way='SHP'" directly, so each one
                // begins with "and".
                sbByBranch = GrantByBranch("t_rm_payflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                sbCondition5.Append(sbByBranch);
                String where4 = sbCondition5.Length > 0 ? String.Format(sbCondition5.ToString()) : "";
                sqlString = string.Format(ret, where, where2, where3, where4);
                return sqlString;
            }
        }

        /// <summary>
        /// 获取分组SQL查询的统计公式
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The base totals leave out the percentage columns. Voucher totals are added under the
            // same setting test as the SQL, so they are requested only when those columns exist.
            string sql = "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(ret_qty) AS ret_qty,SUM(ret_money) AS ret_money,SUM(giv_qty) AS giv_qty,SUM(all_qty) AS all_qty,SUM(sum_cz_amt) AS sum_cz_amt,SUM(all_money) AS all_money";
            var value = _sysSetSrv.GetSystemValByVarId("rpt_saleman_giftamt", "0", true);
            if (value == "1")
            {
                sql += " ,SUM(gift_amt) AS gift_amt,SUM(net_receipts_amt) AS net_receipts_amt ";
            }
            return sql;
        }

        /// <summary>
        /// 获得默认的排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "sale_man";
        }

        /// <summary>
        /// 获取SQL查询的自助查询条件参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameters follow the same key and blank tests as GetSqlString, so each named
            // placeholder there gets one parameter here. A single @beginDate serves every subquery
            // that references it.
            var parameters = new List<SqlParameter>();
            #region 自助查询条件

            #region 日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue) beginDate = date.Value;
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    DateTime userDate = date.Value;
                    // End dates of today or later use the supplied time when there is one, and
                    // other end dates move to 23:59:59 of their day. Sale rows compare by day, so
                    // the end-of-day value takes in the whole last day there as well.
                    if (DateTime.Compare(userDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        userDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        endDate = userDate;
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            #endregion
            #region 门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            #region 营业员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The trailing % makes the salesperson LIKE a prefix match, so 12 matches 12, 120
                // and 1234.
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            #endregion

            return parameters;
        }
    }
}
