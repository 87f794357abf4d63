/*
 * Builds the SQL and parameters for a per-POS sales report. Sale flows are grouped by day, by a
 * four-character branch prefix and by POS id, then set beside the branch's totals for that day.
 * Each row therefore carries its share of amount and of ticket count, plus the average amount per
 * ticket. GetSqlString and GetParams test the same condition keys, so every @placeholder one
 * writes gets a value from the other. GetSumSqlString supplies the totals row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptCustomerConsumePOSAppService : BaseReportAppService<RptCustomerConsumePOSDTO>
    {
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// 获取组合SQL，包括条件语句
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="currentOperId">当前登录操作员</param>
        /// <returns>SQL</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo = "",
                                              string currentBranchTradeType = "", bool isAreaLogin = false, string currentAreaNo = "")
        {
            // Subquery a groups t_rm_saleflow by day, by LEFT(branch_no,4) and by characters 5 to
            // 8 of flow_no as pos_id. CONVERT style 120 cut to varchar(10) leaves yyyy-mm-dd.
            // Subquery b groups the same rows by day and branch only. Both receive the same {0}
            // filter, so a POS share is measured against a total built from the same rows. The
            // CASE guards return 0 instead of dividing by zero. Multiplying by 1.00 forces decimal
            // division, so 3 of 4 tickets gives 0.75, not 0. A POS amount of 300 against a branch
            // total of 1200 gives amt_rate 0.25.
            string sql = @" 
                     SELECT a.branch_no,
                            c.branch_name,
                            c.branch_clsno,
							branch_clsname,
                            a.pos_id,
							pos_desc, 
                            a.oper_date,
                            a.pos_amt,
                            a.pos_qty,a.vip_pos_qty, b.sum_amt, 
							b.sum_qty,
                            (case isnull(b.sum_amt,0) when 0 then 0 else a.pos_amt / b.sum_amt end)  as amt_rate,
                            (case isnull(b.sum_qty,0) when 0 then 0 else (a.pos_qty * 1.00) / (b.sum_qty * 1.00) end)  as qty_rate,
                            (case isnull(a.pos_qty,0) when 0 then 0 else a.pos_amt / a.pos_qty end)  as avg_price 
                           
                            FROM t_sys_pos_status
							left join 
                            (
                                select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                left(branch_no,4) as branch_no,
                                substring(flow_no,5,4) as pos_id,
                                sum(case sell_way when 'B' then -sale_money else sale_money end) as pos_amt,
                                COUNT(DISTINCT flow_no) as pos_qty,
								SUM(CASE WHEN ISNULL(card_id,'')<>'' THEN  (CASE WHEN FLOW_ID = 1 THEN CASE sell_way WHEN 'A' THEN 1 WHEN 'C' THEN 1 ELSE -1 END ELSE 0 END) ELSE 0 end) AS vip_pos_qty

                                from t_rm_saleflow WITH(nolock)
                                 {0}
                                group by left(branch_no,4),substring(flow_no,5,4),CONVERT(varchar(10),oper_date,120)
                            ) a  on t_sys_pos_status.pos_id = a.pos_id
                            left join 
                            (
                                select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                left(branch_no,4) as branch_no,
                                sum(case sell_way when 'B' then -sale_money else sale_money end) as sum_amt,
                                COUNT(DISTINCT flow_no) as sum_qty
                                from t_rm_saleflow WITH(nolock)
                                 {0}
                                group by  left(branch_no,4),CONVERT(varchar(10),oper_date,120)
                            )  b on (a.branch_no = b.branch_no and a.oper_date = b.oper_date)
                            left join t_bd_branch_info c WITH(nolock) on (a.branch_no = c.branch_no)
                            left join t_bd_branch_area WITH(nolock) on t_bd_branch_area.branch_clsno = c.branch_clsno
                            {1}";


            // Filter text placed in both subqueries. Columns are qualified with t_rm_saleflow, the
            // unaliased table each subquery reads, so the names resolve in either one.
            StringBuilder whereString = new StringBuilder();

            // Always appended, so wString always starts with WHERE 1=1. With this filter,
            // vip_pos_qty adds 1 for the FLOW_ID 1 line of each carded ticket sold as 'A' or 'C',
            // and -1 for other sell ways.
            whereString.Append(" AND t_rm_saleflow.sell_way != 'B' ");

            // Each filter is added only when its key exists and its trimmed text is non-empty.
            // GetParams repeats these checks exactly; if the two drift apart, SQL Server rejects a
            // placeholder that has no declared parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND substring(t_rm_saleflow.flow_no,5,4) LIKE @pos_no");
            }
            
            // Adds the filter GrantByBranch returns for t_rm_saleflow's branch_no and the login
            // context. Because it goes into {0}, it narrows both subqueries.
            string GrantByBranchWhere = GrantByBranch("t_rm_saleflow", "branch_no", conditions
                                                     , currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereString.Append(GrantByBranchWhere);

            StringBuilder AfterwhereString = new StringBuilder();
            // A t_sys_pos_status row with no matching sales leaves a.branch_no null. LEN of null
            // is not greater than 0, so such POS rows drop out instead of showing empty columns.
            AfterwhereString.Append(" AND LEN(a.branch_no)>0 ");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Branch class is read from the joined branch row c, so this test belongs in the
                // outer {1}, not in the subqueries over t_rm_saleflow.
                AfterwhereString.Append(" AND c.branch_clsno like @branch_clsno");
            }

            string afterString = AfterwhereString.Length > 0 ? string.Format(" WHERE 1=1 {0}", AfterwhereString.ToString()) : "";
            string wString = whereString.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereString.ToString()) : "";
            string querySqlString = string.Format(sql, wString, afterString);
            return querySqlString;
        }
        protected override string GetSumSqlString()
        {
            // Totals row. Rates are recomputed from summed amounts and counts, not by adding
            // per-row rates. POS sums of 300 and 200 against totals of 1200 and 800 give amt_rate
            // 500/2000 = 0.25, where adding the row rates would give 0.5.
            return @"SUM(pos_amt) AS pos_amt,SUM(pos_qty) AS pos_qty,
                     (case SUM(sum_amt) when 0 then 0 else SUM(pos_amt) / SUM(sum_amt) end)  as amt_rate,
                     (case SUM(sum_qty) when 0 then 0 else (SUM(pos_qty) * 1.00) / (SUM(sum_qty )* 1.00) end)  as qty_rate,
                     (case SUM(pos_qty) when 0 then 0 else SUM(pos_amt) / SUM(pos_qty) end)  as avg_price ,SUM(vip_pos_qty) AS vip_pos_qty ";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 获取SQL参数
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <returns>SQL参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // When ToObject returns null, the lower bound falls back to a fixed early date.
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime != null) endDate = beginTime.Value;
                pList.Add(new SqlParameter("@beginDate", endDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // An end date of today or later, with time supplied, is first replaced by time. It
                // is set back to the end date itself when that is still before now. For an end
                // date of today at 00:00 with now at 14:00, both tests pass, so the bound stays
                // today 00:00. An end date of tomorrow takes time, and a past date is used as
                // given. A fixed far-future date is used when ToObject returns null.
                DateTime? beginTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (beginTime != null)
                {
                    if (DateTime.Compare(beginTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                        if (DateTime.Compare(beginTime.Value, DateTime.Now) < 0)
                        {
                            endDate = beginTime.Value;
                        }
                    }
                    else
                    {
                        endDate = beginTime.Value;
                    }
                }
                pList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending % turns LIKE into a prefix match, so '01' matches every branch number
                // starting with 01. pos_no and branch_clsno below work the same way.
                pList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            return pList;
        }
    }
}
