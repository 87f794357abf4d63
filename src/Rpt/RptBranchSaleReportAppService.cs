/*
 * Builds the SQL and parameters for a branch sales report: quantity, amount, cost, profit, profit
 * rate, branch expenses and net margin per four-character branch. GetBranchSqlString creates the
 * #branch temporary table, filtered by the operator's branch rights. GetSqlString then left-joins
 * aggregated daily sales onto #branch, so the branch script has to run first in the same session.
 * Item-level data rights narrow the summed sales, and GetParams supplies the date and branch
 * prefix values. Net margin is profit plus the signed total of approved AO cash fees, so fees
 * carrying a negative inout_flag lower it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSaleReportAppService : BaseReportAppService<RptBranchSaleReportDTO>
    {
        /// <summary>
        /// Returns true for the base class's ReportUseHisdb switch.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Every branch in #branch appears once. Branches with no qualifying daily rows still
            // appear through the left join, with zeros from isnull. Quantity is so_qty plus POS
            // sales minus POS returns plus POS deliveries. Amount is so_amt plus POS amount minus
            // POS return amount. kb_amt2 is added into avg_profit_amt and is also reported as
            // kb_sale_amt. Rows whose counters are all zero are dropped before grouping. For
            // example, profit 5000 with cash fees of 1200 at inout_flag -1 gives a branch_cost of
            // -1200 and a netmargin_amt of 3800.
            string sqlString = @"select a.branch_no ,
                        a.branch_name ,
                        isnull(b.so_qty,0) as so_qty,
                        isnull(b.so_amt,0)  as so_amt,
                        isnull(b.avg_cost_amt,0)  as avg_cost_amt,
                        isnull(b.avg_profit_amt,0)  as avg_profit_amt,
                        isnull(CASE b.so_amt WHEN 0 THEN 0 ELSE b.avg_profit_amt / b.so_amt END,0) as profit_rate,
                        (select ISnull(SUM(fee_amount*inout_flag),0) from t_fm_cash_master aa, t_fm_cash_detail bb 
                        where aa.sheet_no = bb.sheet_no and aa.approve_flag='1' 
                        and aa.trans_no='AO' and aa.branch_no=a.branch_no and  
                        ( convert(varchar(10),@endDate) >=  convert(varchar(10),aa.work_date,121) )  AND 
                        ( convert(varchar(10),@beginDate ) <=  convert(varchar(10),aa.work_date,121)) )  as branch_cost,

                        --netmargin_amt = isnull( (
                        --isnull(b.avg_profit_amt,0) - (select ISnull(SUM(fee_amount),0) from t_fm_cash_master aa, t_fm_cash_detail bb 
                        --where aa.sheet_no = bb.sheet_no and aa.approve_flag='1' 
                        --and aa.trans_no='AO' and aa.branch_no=a.branch_no and  
                        --( convert(varchar(10),@endDate) >=  convert(varchar(10),aa.work_date,121) )  AND 
                        --( convert(varchar(10),@beginDate ) <=  convert(varchar(10),aa.work_date,121)) )
                        --),0),
                        --修改净利润
                        netmargin_amt = isnull( (
                        isnull(b.avg_profit_amt,0) + (select ISnull(SUM(fee_amount*inout_flag),0) from t_fm_cash_master aa, t_fm_cash_detail bb 
                        where aa.sheet_no = bb.sheet_no and aa.approve_flag='1' 
                        and aa.trans_no='AO' and aa.branch_no=a.branch_no and  
                        ( convert(varchar(10),@endDate) >=  convert(varchar(10),aa.work_date,121) )  AND 
                        ( convert(varchar(10),@beginDate ) <=  convert(varchar(10),aa.work_date,121)) )
                        ),0),

                        isnull(b.kb_sale_amt,0) as kb_sale_amt
                        from #branch a  left join	(SELECT sum(t_da_jxc_daysum.so_qty + pos_qty - pos_ret_qty + pos_send_qty) as so_qty,
                                                            sum(isnull(t_da_jxc_daysum.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ) as so_amt,
                                                            sum(t_da_jxc_daysum.avg_cost_amt) as avg_cost_amt,   
                                                            sum(t_da_jxc_daysum.avg_profit_amt + isnull(t_da_jxc_daysum.kb_amt2,0)) as avg_profit_amt,   
			                                                t_da_jxc_daysum.branch_no ,
                                                            isnull(sum(isnull(t_da_jxc_daysum.kb_amt2,0)),0) as kb_sale_amt
			                                                FROM t_da_jxc_daysum,
			                                                t_bd_item_info
                                                      where ( t_da_jxc_daysum.item_no = t_bd_item_info.item_no) AND
                                                         ( convert(varchar(10),@endDate) >= convert(datetime,t_da_jxc_daysum.oper_date) )  AND 
                                                         ( convert(varchar(10),@beginDate  ) <= convert(datetime,t_da_jxc_daysum.oper_date) ) {0} 
                                                        and (isnull(t_da_jxc_daysum.pos_qty,0) <> 0  or isnull(t_da_jxc_daysum.so_amt,0)<>0 or isnull(t_da_jxc_daysum.pos_amt,0)<>0 or isnull(t_da_jxc_daysum.pos_ret_qty,0)<>0 or isnull(t_da_jxc_daysum.so_qty,0)<>0 
                                                             or isnull(t_da_jxc_daysum.pos_send_qty,0) <> 0 or isnull(t_da_jxc_daysum.kb_amt2,0) <> 0)
                                                        GROUP BY t_da_jxc_daysum.branch_no) b 
                                                        on b.branch_no = a.branch_no {1}";


            // whereBuilder fills {0}, inside the daily sales subquery. It narrows which rows are
            // summed, not which branches are listed.
            StringBuilder whereBuilder = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(@" AND t_da_jxc_daysum.branch_no like @branch_no ");
            }

            DataRightType rightType;
            string rights;
            // With price data authorization on, the operator's rights restrict the summed items by
            // brand or by item class. Without any grant, " AND 1=2" empties the subquery. Every
            // branch is still listed, but with zero sales, profit and kb figures, while
            // branch_cost still comes from the cash tables.
            bool opt = UsePriceDataAuthorization();
            bool hasGrant = CheckDataGrant(currentOperId, out rightType, out rights);
            if (opt)
            {
                if (hasGrant)
                {
                    if (rightType == DataRightType.Brand)
                    {


                        // With the setting at "1", brand codes are matched whole. Otherwise a
                        // brand matches when its first one or two characters are in rights. rights
                        // is placed as-is inside IN(...), so it must already be a SQL value list.
                        var setting = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (setting == "1")
                        {
                            whereBuilder.AppendFormat(@" AND (t_bd_item_info.item_brand IN({0})) ", rights);
                        }
                        else
                        {
                            whereBuilder.AppendFormat(@" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", rights);
                        }

                    }
                    else if (rightType == DataRightType.ItemClass)
                    {
                        // Item class uses the same one- or two-character prefix rule, with no
                        // setting involved.
                        whereBuilder.AppendFormat(@" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", rights);
                    }

                }
                else {

                    whereBuilder.Append(@" AND 1=2");
                }
            }

            StringBuilder branchwhereBuilder = new StringBuilder();
            // This fragment always starts with WHERE. Placed after the join condition as {1}, it
            // becomes the outer query's filter, keeping only four-character branch codes and the
            // optional prefix.
            branchwhereBuilder.Append(@" where len(a.branch_no) = 4");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchwhereBuilder.Append(@" AND a.branch_no like @branch_no ");
            }

            string whereString = whereBuilder.Length > 0 ? whereBuilder.ToString() : "";
            string branchwhereString = branchwhereBuilder.Length > 0 ? branchwhereBuilder.ToString() : "";
            // whereString fills the subquery's {0} and branchwhereString fills the outer {1}. Both
            // are strings, never null.
            sqlString = string.Format(sqlString, whereString, branchwhereString);

            return sqlString;
        }




        /// <summary>
        /// Creates #branch with SELECT INTO from the branch master inner-joined to branch_area, so
        /// a branch whose class has no area row is left out. The operator's branch rights from
        /// GrantByBranch are applied here, which decides which branches the main query can list.
        /// </summary>
        protected override string GetBranchSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
                string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string branchSql = "";

            branchSql =
                @"SELECT branch_no, branch_name, a.branch_clsno, b.branch_clsname
                        INTO #branch
                        FROM t_bd_branch_info a 
                        INNER JOIN t_bd_branch_area b ON a.branch_clsno = b.branch_clsno {0};";
            StringBuilder branchwhere = new StringBuilder();
            string branchwhereString = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            branchwhere.Append(branchwhereString);
            // The WHERE 1=1 prefix lets the AND-led rights fragment attach directly. When
            // GrantByBranch returns nothing, no WHERE is added and every branch with an area is
            // copied.
            string branchWhere = branchwhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", branchwhere.ToString()) : "";
            branchSql = string.Format(branchSql, branchWhere);
            return branchSql;
        }




        protected override string GetSumSqlString()
        {
            // Totals are plain sums, except profit_rate, which is recomputed from the summed
            // profit and amount. For example, 100 on 1000 and 600 on 3000 give 700/4000 = 0.175,
            // whereas adding the two rates would give 0.3.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt
,SUM(avg_cost_amt) AS avg_cost_amt
,SUM(avg_profit_amt) AS avg_profit_amt
,SUM(branch_cost) AS branch_cost
,SUM(netmargin_amt) AS netmargin_amt
--,SUM(profit_rate) AS profit_rate
,(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS profit_rate
,SUM(kb_sale_amt) AS kb_sale_amt";
        }


        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Date bounds are passed as formatted strings. The SQL converts each to its first 10
        /// characters, so only the day part reaches the comparisons. The 23:59:59 or time cut-off
        /// therefore does not change which days are included.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null)
                    beginDate = (DateTime)date;
            }

            paras.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd HH:mm:ss")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {

                var date = conditions["endDate"].ToObject<DateTime?>();
                if (date != null)
                {
                    DateTime checkDate = (DateTime)date;
                    // When the end day is today or later and a time is given, that time becomes
                    // the end. Otherwise the end is the last second of the chosen day.
                    if (DateTime.Compare(checkDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;//默认有结束时间，查询时间内数据
                    }
                    else
                    {
                        endDate = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                  
            }

            paras.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd HH:mm:ss")));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed branch code plus "%" gives a prefix match, used by both the daily
                // sales filter and the outer branch filter.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }
    }
}
