/*
 * Builds the query, parameters, totals and sort order for a per-branch, per-day gross-profit
 * report from t_da_jxc_daysum, splitting the overall figures into retail (pos) and wholesale (so)
 * parts. GetSqlString places an optional branch filter and a branch-permission clause in the {0}
 * slot. GetParams supplies the date bounds and the branch pattern those clauses name, and
 * GetSumSqlString totals the query's column aliases.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 日统计毛利分析
    /// </summary>
    public class RptDaySumAndGrossProfitAnalysisProfitAppService : BaseReportAppService<RptDaySumAndGrossProfitAnalysisProfitDTO>
    {//t_da_jxc_daysum

        /// <summary>
        /// Each fragment in sqlWhere starts with AND because it lands between the date BETWEEN and
        /// the movement filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            // Each rate returns 0 when its sales sum is 0 instead of dividing by zero. Wholesale
            // profit is so_amt minus cost_price times so_qty, so 500 - 4 × 100 = 100 gives a rate
            // of 0.2. Retail uses net pos amount and pos quantity including pos_send_qty.
            // oper_date is converted to datetime to compare with the parameter bounds. Any brace
            // other than {0} would make string.Format throw.
            sql.Append(@" SELECT a.branch_no, a.oper_date,
                                 dbo.fn_get_branch_name(a.branch_no) as branch_name,
                                 sum(a.avg_cost_amt) as avg_cost_amt, --销售总成本
                                 sum(a.avg_profit_amt) as avg_profit_amt,  --销售毛利
                                 sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0) + isnull(so_amt,0)) as total_amt, --销售金额
                                 case isnull(sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0) + isnull(so_amt,0)),0) when 0 then 0 else
                                 isnull(sum(a.avg_profit_amt),0) / isnull(sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0) + isnull(so_amt,0)),0) end  avg_rate, -- 销售毛利率

                                sum( pos_qty - pos_ret_qty + pos_send_qty) as sale_qty, --零售数量
                                 sum( isnull(pos_amt,0) - isnull(pos_ret_amt,0) ) as sale_amt, --零售金额
                                 sum(cost_price *(pos_qty - pos_ret_qty + pos_send_qty)) as sale_cost, --零售成本
                                 sum((pos_amt - pos_ret_amt) - cost_price * (pos_qty - pos_ret_qty + pos_send_qty)) as sale_profit,--零售毛利
                                 case isnull(sum( isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0) when 0 then 0 else
                                 isnull((sum((pos_amt - pos_ret_amt) - cost_price * (pos_qty - pos_ret_qty + pos_send_qty))),0) / isnull(sum( isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0) end sale_rate, --零售毛利率

                                 sum(a.so_qty) as so_qty, --批发数量 
		                         sum(a.so_amt) as so_amt,  --批发金额
		                         sum(cost_price*so_qty) as so_cost, --批发成本
		                         sum(a.so_amt- a.cost_price * a.so_qty) as so_profit, --批发毛利
                                 case isnull(sum(a.so_amt),0) when 0 then 0 else 
                                 isnull(sum(a.so_amt- a.cost_price * a.so_qty),0)/isnull(sum(a.so_amt),0) end so_rate --批发毛利率
                        FROM t_da_jxc_daysum a
                        WHERE (CONVERT(datetime,a.oper_date) between @oper_date_start and @oper_date_end )  {0} 
                              --and (a.pos_qty <> 0 or a.pos_ret_qty <> 0 or a.pos_send_qty <> 0 ) 
                              and (isnull(a.pos_qty,0) <> 0 or isnull(a.pos_ret_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(a.pos_send_qty,0) <> 0 ) 
                              group by a.branch_no,a.oper_date
                          ");

            //过滤条件
            StringBuilder sqlWhere = new StringBuilder();
            // Must stay in step with GetParams, which adds @branch_no with a trailing % under the
            // same test.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.branch_no like @branch_no");
            }
            //处理具体连锁权限
            {
                // grantBranch is concatenated into the SQL as text, so it must carry its own
                // quoting, or be a list in the area case.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // Operator 1001 gets no branch restriction; any other operator with an empty
                // grantBranch gets 1=2 and sees no rows.
                if (currentOperId != "1001")
                {
                    if (currentBranchNo != "0000")//表示总管理处
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {

                            // A header branch sees prefixes of branches it heads, plus its own
                            // branch when trade_type is '1'; any other branch sees only its own
                            // prefix.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sqlWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch +
                                    " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                sqlWhere.Append(" AND left(a.branch_no,4)=" + grantBranch);
                            }
                        }
                        else
                            sqlWhere.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000" && isAreaLogin) //只有管理处才会传大区
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // With area login at the head office, rows are limited to the granted
                            // list, and trade_type '1' branches are removed even if listed.
                            sqlWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");

                            sqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                            sqlWhere.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // Without area login, grantBranch is only tested for emptiness; rows
                            // are dropped when their prefix is a branch whose header is not 0000
                            // or whose trade_type is '1'.
                            sqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");

                        }
                        else
                            sqlWhere.Append(" AND 1=2");
                    }
                }
            }

            string sqlReturn = string.Format(sql.ToString(), sqlWhere.ToString());
            return sqlReturn;
        }

        /// <summary>
        /// Rates are recomputed from summed profit and sales, not averaged: 20/100 and 30/300 total
        /// 0.125, not 0.15.
        /// </summary>
        protected override string GetSumSqlString()
        {
            //合计
            return @"SUM(total_amt) AS total_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     CASE ISNULL(SUM(total_amt),0) WHEN 0 THEN 0 ELSE ISNULL(SUM(avg_profit_amt),0)/ISNULL(SUM(total_amt),0) END  avg_rate ,
                     SUM(sale_amt) AS sale_amt,SUM(sale_cost) AS sale_cost,SUM(sale_profit) AS sale_profit,
                     CASE ISNULL(SUM(sale_amt),0) WHEN 0 THEN 0 ELSE ISNULL(SUM(sale_profit),0)/ISNULL(SUM(sale_amt),0) END sale_rate,
                     SUM(so_amt) AS so_amt,SUM(so_cost) AS so_cost,SUM(so_profit) AS so_profit,
                     CASE ISNULL(SUM(so_amt),0) WHEN 0 THEN 0 ELSE ISNULL(SUM(so_profit),0)/ISNULL(SUM(so_amt),0) END so_rate";
        }

        protected override string GetDefaultSort()
        {
            // Sorts by branch only; SQL leaves the order of days within a branch unspecified.
            return "branch_no";

        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            //测试数据日期不能超过系统当天日期（导入旧数据测试可能会涉及到）
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                beginTime = temp == null ? beginTime : temp.Value;
            }
            paramList.Add(new SqlParameter("@oper_date_start", beginTime));//对开始时间统一设置 时分秒
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp != null)
                {
                    DateTime inputDate = temp.Value;
                    var sysDayNow = DateTime.Now;
                    // An end date on or after today uses the caller's time when given; other end
                    // dates extend to 23:59:59 of that day.
                    if (DateTime.Compare(inputDate, sysDayNow.Date) >= 0 && time != null)
                        endTime = time.Value;
                    else
                        endTime = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            paramList.Add(new SqlParameter("@oper_date_end", endTime));//对结束时间统一设置 时分秒
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the branch filter a prefix match.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }

    }
}
