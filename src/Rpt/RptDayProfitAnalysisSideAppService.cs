/*
 * Builds the query, parameters, totals row and default order for a daily gross-profit report over
 * t_da_jxc_daysum, with one row per branch, day and supplier sale way. GetSqlString fills the {0}
 * slot of a fixed SELECT with a WHERE clause made from the filters, the branch permissions and the
 * price-data permissions. GetParams supplies the @-parameters that clause names, and both read the
 * same conditions keys, so a filter added to one must be added to the other.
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
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 侧栏查询日统计毛利分析
    /// </summary>
    public class RptDayProfitAnalysisSideAppService: BaseReportAppService<RptDayProfitAnalysisSideDTO>
    {
        /// <summary>
        /// Returns a constant true to the base report class; nothing in this class reads it.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Only the WHERE clause varies; user-entered filter values reach it as parameters, while
        /// the permission fragments are appended as SQL text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Cost and profit depend on the supplier's sale way. Way A, also used when none is
            // set, takes avg_cost_amt as cost and avg_profit_amt plus kb_amt2 as profit. Other
            // ways take net sales times (1 - sup_rate) as cost and net sales times sup_rate as
            // profit, so net sales of 100 at sup_rate 0.2 give cost 80 and profit 20. avg_percent
            // is 0 when net sales sum to 0. The INNER JOIN keeps only items whose branch main
            // supplier, or else main_supcust, is an 'S' row. Any brace other than {0} would make
            // string.Format throw.
            var sql = @"select left(d.branch_no,4) as branch_no,branch_name = 
                    (select top 1 branch_name from t_bd_branch_info where branch_no = left(d.branch_no,4)),d.oper_date,
                    (case isnull(cc.sale_way,'A') when 'A' then '购销' when 'C' then '联营' when 'B' then '代销' else '扣率代销' end) as item_sup_flag, 
                    sum(isnull(d.so_qty,0)+isnull(d.pos_qty,0)+isnull(d.pos_send_qty,0)-isnull(d.pos_ret_qty,0)) as sale_qty,
                    sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) as sale_amt,
                  --  sum(d.avg_cost_amt) as avg_cost_amt,sum(d.avg_profit_amt) as avg_profit_amt,
                  --  (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else sum(d.avg_profit_amt)/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent
                 
                    sum((case isnull(cc.sale_way,'A') 
                    when 'A' then d.avg_cost_amt
                    else (isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*(1-isnull(b.sup_rate,0)) end )) as avg_cost_amt,---销售成本 
                    
                    sum((case isnull(cc.sale_way,'A') when 'A' then (isnull(d.avg_profit_amt,0)+isnull(d.kb_amt2,0)) 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))  as avg_profit_amt,  ---毛利 

                    (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else  
                    sum((case isnull(cc.sale_way,'A') when 'A' then (isnull(d.avg_profit_amt,0)+isnull(d.kb_amt2,0))
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent
                    ,sum(isnull(d.kb_amt2,0)) as kb_sale_amt
                    from t_da_jxc_daysum d 
                    left join t_bd_branch_info i on d.branch_no=i.branch_no
                    left join t_bd_item_info b on  b.item_no=d.item_no 
                    LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=LEFT(d.branch_no,4) AND bb.item_no=d.item_no
					INNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
{0} 
                     GROUP BY d.branch_no,
                                  i.branch_name,d.oper_date,
                                  isnull(cc.sale_way,'A')";

            // Every later fragment lands after this WHERE, so each must begin with AND; the date
            // bounds come from GetParams.
            var sqlWhere = new StringBuilder();
            sqlWhere.Append(@" where d.oper_date between @beginDate and @endDate ");
            // Drops day rows that have no sale, return, send or kb_amt2 movement.
            sqlWhere.Append(" AND (d.so_qty<>0 or  d.pos_qty<>0 or d.pos_send_qty<>0 or d.pos_ret_qty<>0 or d.kb_amt2<>0)");
            // This test must match the one in GetParams; the clause without its parameter makes
            // SQL Server reject the undeclared @branch_no.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {   
                sqlWhere.Append(@"AND d.branch_no like @branch_no");
            }
           
            // Prefix match, since GetParams appends % to the class code; sale_way below is matched
            // exactly.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {//分类码
                sqlWhere.Append(@" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(@" AND cc.sale_way = @sale_way");
            }
            //处理具体连锁权限
            var chainSql = GrantByBranch("d", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The base class's branch-permission fragment is appended as returned, after the user
            // filters.
            sqlWhere.Append(chainSql);

            //价格权限

            DataRightType rightType;
            string itemstr;
            // Both are evaluated before branching, so CheckDataGrant runs even when price
            // authorization is off.
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool checkDataGrant = CheckDataGrant(currentOperId, out rightType, out itemstr);
            // With price authorization off no item filter is added; with it on and no grant, 1=2
            // returns zero rows.
            if (usePriceDataAuthorization)
            {
                if (checkDataGrant)
                {
                    // itemstr goes into IN(...) as text, so it must already be a comma-separated
                    // SQL list. When brand_one_level_6bit is "1", brands match exactly. Otherwise
                    // the first two or first one characters of item_brand are compared, so a
                    // granted code 12 covers brand 1234. Item-class grants use the same prefix
                    // test on item_clsno, and other right types add no filter.
                    if (rightType == DataRightType.Brand)
                    {//品牌权限  
                        var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level == "1")
                            sqlWhere.AppendFormat(" AND (b.item_brand IN({0})) ", itemstr);
                        else
                            sqlWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left( b.item_brand,1) IN({0})) ", itemstr);
                    }
                    else if (rightType == DataRightType.ItemCls)
                        sqlWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", itemstr);
                }
                else//进行价格权限范围判断，如果没有数据权限，一条数据也不显示
                {
                    sqlWhere.Append(" AND 1=2");
                }
            }


            // The date clause is always appended, so the substituted WHERE is never empty.
            string sqlReturn = string.Format(sql, sqlWhere);
            return sqlReturn;
        }


        /// <summary>
        /// Aggregates over the aliases GetSqlString returns. avg_percent is recomputed from the
        /// sums, so rows with profit/sales of 20/100 and 30/300 total 50/400 = 0.125.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt
,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(sale_amt) end) AS avg_percent
,SUM(kb_sale_amt) AS kb_sale_amt";
        }

        protected override string GetDefaultSort()
        {
            // branch_no here is the four-character prefix the query outputs, then each day.
            return "branch_no,oper_date";

        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            //测试数据日期不能超过系统当天日期（导入旧数据测试可能会涉及到）
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
            // A missing, blank or null begin date keeps the far-past default, leaving the range
            // open at the start.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                beginTime = temp == null ? beginTime : temp.Value;
            }
            paramList.Add(new SqlParameter("@beginDate", beginTime));//对开始时间统一设置 时分秒
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp != null)
                {
                    DateTime inputDate = temp.Value;
                    var sysDayNow = DateTime.Now;
                    // An end date on or after today uses the caller's time when one is passed, so
                    // the range stops at that moment. Other end dates run to 23:59:59 of that day,
                    // and with no end date the far-future default applies.
                    if (DateTime.Compare(inputDate, sysDayNow.Date) >= 0 && time != null)
                        endTime = time.Value;
                    else
                        endTime = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            paramList.Add(new SqlParameter("@endDate", endTime));//对结束时间统一设置 时分秒

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match, so 01 matches 0101 and 0102.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {//分类
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {//销售方式
                paramList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return paramList;
        }
    }
}
