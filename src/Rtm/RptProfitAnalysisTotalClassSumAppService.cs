/*
 * Builds the SQL for a gross-profit report summed by two-character goods class prefix and sale
 * way, for a grouped-report base class that runs it. GetSqlString picks one of three query
 * templates using two settings read when each instance is built. It then fills the template's
 * filter placeholder with a WHERE clause built from the request conditions and the branch, class
 * and brand grants. GetParams must add a parameter for every placeholder that clause names.
 * GetSumSqlString and GetSumDictionary give totals for the same columns, switched by the same two
 * settings, and RptProfitAnalysisTotalClassSumDTO carries each result row, its property names
 * matching the SQL column aliases.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    #region 应用层服务


    /// <summary>
    /// 总部管理报表 - 商品分析 - 商品毛利分析查询（分类汇总）应用层服务
    /// </summary>
    public class RptProfitAnalysisTotalClassSumAppService : BaseGroupReportAppService<RptProfitAnalysisTotalClassSumDTO>
    {

        /// <summary>
        /// Read when each instance is built. True selects the template with tax columns and makes
        /// the total and dictionary methods add not_tax_inPrice and sale_tax_amt. It relies on the
        /// static _sysSettingService, which C# initialises before any instance field even though it
        /// is declared below.
        /// </summary>
        private bool _isShow = _sysSettingService.ShowSysVarId("gross_profit_sale");
        /// <summary>
        /// True only when the setting rptprofit_stockamt reads exactly "1", with "0" passed as the
        /// fallback. It adds stock_amt only when _isShow is false, because GetSqlString checks
        /// _isShow first.
        /// </summary>
        private bool _isShowStockamt = _sysSettingService.GetSystemValByVarId("rptprofit_stockamt","0",true)=="1";
        /// <summary>
        /// One service instance shared by every instance of this class; both setting fields above
        /// read through it.
        /// </summary>
        private static ISysSettingService _sysSettingService = new SysSettingService();

        /// <summary>
        /// 须使用历史表
        /// </summary>
        protected override bool ReportUseHisdb
        { get { return true; } }
        /// <summary>
        /// 获取sql语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // All three templates have the same shape. Subquery t holds one row per class prefix
            // and sale way, and subquery b holds one row of grand totals over the same filtered
            // rows. The comma join pairs each t row with that single b row so the share columns
            // can divide by the totals. Each template contains {0} twice, once per subquery, so
            // both see the same WHERE clause.
            string viewSql = "";
            if (_isShow)
            {
                // Tax template. t is also grouped by b.sale_tax, so one class can return a row per
                // sale tax rate. not_tax_inPrice is net sales times (1 - sale_tax), and
                // sale_tax_amt is net sales times sale_tax, so 1000 at 0.13 gives 870 and 130. In
                // both t and b, profit counts as zero for flag C rows whose sup_ly_rate is null or
                // zero. rate_soamt is t.so_amt over the total, so 250 of 1000 gives 0.25, and it
                // becomes 1 when the total is 0.
                viewSql = @"SELECT  
t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
rate_soamt = (case b.so_amt WHEN 0 then 1 else round(t.so_amt / b.so_amt,4) end),t.not_tax_inPrice,t.sale_tax,t.sale_tax_amt,
rate_profit = (case b.avg_profit_amt WHEN 0 then 1 else round(t.avg_profit_amt / b.avg_profit_amt,4) end)
FROM    ( SELECT    
                    LEFT(b.item_clsno,2) AS item_clsno ,
                    --不含税额
                    SUM
		            (
			            CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
				             WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
				             ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
		            ) AS not_tax_amt,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,2)) AS item_clsname ,                
                    ( CASE ISNULL(a.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    (SUM(a.pos_amt - a.pos_ret_amt)*(1-isnull(b.sale_tax,0))) AS not_tax_inPrice,
                    isnull(b.sale_tax,0) as sale_tax,
                    (SUM(a.pos_amt - a.pos_ret_amt)*isnull(b.sale_tax,0)) as sale_tax_amt,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                   --- SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt 
                    SUM(
						CASE WHEN ISNULL(a.sup_ly_rate,0)=0 AND a.item_sup_flag='C' THEN 0
							 ELSE (a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) END
					) AS avg_profit_amt
                  
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no   
                    INNER JOIN t_bd_branch_area f with(nolock) on f.branch_clsno = e.branch_clsno             
          {0}                
          GROUP BY  LEFT(b.item_clsno,2),
                    a.item_sup_flag,
                    b.sale_tax                   
        ) t ,(
        select 
        SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(CASE WHEN ISNULL(a.sup_ly_rate,0)=0 AND a.item_sup_flag='C' THEN 0 ELSE (a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) END) AS avg_profit_amt                   
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no   
                    INNER JOIN t_bd_branch_area f with(nolock) on f.branch_clsno = e.branch_clsno             
          {0} 
            ) b";
            }
            else { 
                // Stock template. The sales rows grouped as z are left-joined to x, which is
                // cost_amt from t_im_branch_stock summed per class prefix. x has no {0}, so
                // stock_amt ignores the date, branch, class and grant filters. It is null for a
                // class with no stock rows. Profit here is not zeroed for any sale way.
                if (_isShowStockamt)
                {
                    viewSql = @"SELECT  
t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
rate_soamt = (case b.so_amt WHEN 0 then 1 else round(t.so_amt / b.so_amt,4) end),
rate_profit = (case b.avg_profit_amt WHEN 0 then 1 else round(t.avg_profit_amt / b.avg_profit_amt,4) end),t.stock_amt
FROM    ( 
			 select 
			z.item_clsno,
			z.not_tax_amt,
			z.item_clsname,
			z.item_sup_flag,
			z.so_qty,
			z.so_amt,
			z.avg_cost_amt,
			z.avg_profit_amt,
			x.stock_amt
			from(
				SELECT    
                    LEFT(b.item_clsno,2) AS item_clsno ,
                    --不含税额
                    SUM
		            (
			            CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
				             WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
				             ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
		            ) AS not_tax_amt,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,2)) AS item_clsname ,                
                    ( CASE ISNULL(a.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                           
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no   
                    INNER JOIN t_bd_branch_area f with(nolock) on f.branch_clsno = e.branch_clsno             
          {0}                
          GROUP BY  LEFT(b.item_clsno,2),
                   a.item_sup_flag
			 )z
			left join (select  LEFT(s2.item_clsno,2) as item_clsno ,SUM(cost_amt) as  stock_amt
			 from t_im_branch_stock as s with(nolock)   
			INNER JOIN t_bd_item_info s1 with(nolock) ON s.item_no = s1.item_no
            INNER JOIN t_bd_item_cls s2 with(nolock) ON s1.item_clsno = s2.item_clsno
            group by LEFT(s2.item_clsno,2)
            )  as x on z.item_clsno = x.item_clsno 
        ) t ,(
        select 
        SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                   
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no   
                    INNER JOIN t_bd_branch_area f with(nolock) on f.branch_clsno = e.branch_clsno             
          {0} 
            ) b";

                }
                else
                {
                    // Plain template: the same sales columns and totals without tax or stock
                    // columns. A null item_sup_flag is labelled like A (购销), C as 联营, F as 扣率代销,
                    // and any other code as 代销. The join to t_bd_item_info keeps only rows where
                    // sold, returned or sent quantity is non-zero.
                    viewSql = @"SELECT  
t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
rate_soamt = (case b.so_amt WHEN 0 then 1 else round(t.so_amt / b.so_amt,4) end),
rate_profit = (case b.avg_profit_amt WHEN 0 then 1 else round(t.avg_profit_amt / b.avg_profit_amt,4) end)
FROM    ( SELECT    
                    LEFT(b.item_clsno,2) AS item_clsno ,
                    --不含税额
                    SUM
		            (
			            CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
				             WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
				             ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
		            ) AS not_tax_amt,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,2)) AS item_clsname ,                
                    ( CASE ISNULL(a.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                   
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no   
                    INNER JOIN t_bd_branch_area f with(nolock) on f.branch_clsno = e.branch_clsno             
          {0}                
          GROUP BY  LEFT(b.item_clsno,2),
                   a.item_sup_flag
        ) t ,(
        select 
        SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                   
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no   
                    INNER JOIN t_bd_branch_area f with(nolock) on f.branch_clsno = e.branch_clsno             
          {0} 
            ) b";
                }

            }
            // Every fragment starts with " AND " so they can be chained after "WHERE 1=1". Each
            // test here must match the one in GetParams; otherwise the query names a parameter
            // that was never added, and SQL Server rejects it.
            StringBuilder sb = new StringBuilder();

            // Both date bounds are inclusive, and each is applied only when its value is non-blank
            // after trimming, so either bound may be given alone.
            if (conditions.ContainsKey("beginDate") &&
                                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate");
            }

            // GetParams appends "%" to this value, which makes it a prefix match: "10" keeps class
            // 10 and every class number starting with 10.
            if (conditions.ContainsKey("item_clsno") &&
                                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            // A value of "ALL" or a blank value means no sale-way filter, and GetParams then adds
            // no @sale_way.
            if (conditions.ContainsKey("sale_way") &&
                                !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // A null item_sup_flag counts as A, matching how the SELECT labels it. Choosing A
                // therefore also returns rows without a flag.
                sb.Append(" AND ((a.item_sup_flag IS NULL AND 'A'=@sale_way) OR a.item_sup_flag = @sale_way)");
            }

            if (conditions.ContainsKey("branch_no") &&
                                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams adds no "%" for branch_no, so this LIKE acts as an exact match unless
                // the caller's value contains wildcards.
                sb.Append(" AND e.branch_no LIKE @branch_no");
            }

            // The base class builds the grant fragments for the operator's branches, classes and
            // brands, using the aliases a and b from the templates. They are appended after the
            // request filters, into the same clause.
            string byBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(byBranch);

            string byClass = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(byClass);

            string byBrand = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(byBrand);

            // When there are no request filters and all grant fragments are empty, {0} becomes an
            // empty string and both subqueries read every row.
            string sqlWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            // Format replaces both {0} occurrences with the same clause. The templates must
            // contain no other braces, because Format would treat them as placeholders.
            string result = string.Format(viewSql, sqlWhere);
            return result;
        }
        /// <summary>
        /// Expressions for the total row, over the rows GetSqlString returns. profit_rate is
        /// recomputed from summed profit and sales instead of being added up: rows 20/100 and
        /// 30/300 give 50/400 = 0.125. The extra columns follow the template choice, so stock_amt
        /// is totalled only when _isShow is false. rate_soamt and rate_profit get no total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(not_tax_amt) AS not_tax_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate"+(_isShow? ",SUM(not_tax_inPrice) AS not_tax_inPrice,SUM(sale_tax_amt) AS sale_tax_amt":"")+(_isShowStockamt && !_isShow?",SUM(stock_amt) AS stock_amt":"");
        }

        /// <summary>
        /// Holds the same totals as GetSumSqlString, keyed by column name, so the two must be
        /// changed together when a column is added. profit_rate uses SumType.IifAdd with an iif
        /// expression that yields 0 when total sales are 0.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> dict = new Dictionary<string, SumExpression>();

            dict.Add("so_qty", new SumExpression("SUM(so_qty)"));
            dict.Add("so_amt", new SumExpression("SUM(so_amt)"));
            dict.Add("avg_cost_amt", new SumExpression("SUM(avg_cost_amt)"));
            dict.Add("avg_profit_amt", new SumExpression("SUM(avg_profit_amt)"));
            dict.Add("not_tax_amt", new SumExpression("SUM(not_tax_amt)"));
            dict.Add("profit_rate", new SumExpression(SumType.IifAdd, "iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))"));
            if (_isShow)
            {
                dict.Add("not_tax_inPrice", new SumExpression("SUM(not_tax_inPrice)"));
                dict.Add("sale_tax_amt", new SumExpression("SUM(sale_tax_amt)"));
            }
            // Uses the same condition as the template choice: stock_amt exists only in the stock
            // template, which is used only when _isShow is false.
            if (_isShowStockamt && !_isShow)
            {
                dict.Add("stock_amt", new SumExpression("SUM(stock_amt)"));
            }
            return dict;
        }

        /// <summary>
        /// Builds the parameters for the fragments GetSqlString adds, using identical tests, so
        /// each placeholder in the WHERE clause gets exactly one parameter. Every value is passed
        /// as a trimmed string.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the class filter into a prefix match, so "10" becomes
                // "10%".
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // Passes the trimmed sale-way code, which is compared with the raw item_sup_flag
                // code rather than the displayed label.
                result.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            return result;
        }
        /// <summary>
        /// Passes item_clsno to the base class as the only group-by field.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "item_clsno" };
        }

        /// <summary>
        /// Returns an empty list, so no ordering fields are given here, and GetDefaultSort supplies
        /// item_clsno instead.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            var list = new List<string>();
            return list;
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
    }


    /// <summary>
    /// 总部管理报表 - 商品分析 - 商品毛利分析查询（分类汇总）数据传输对象
    /// </summary>
    public class RptProfitAnalysisTotalClassSumDTO : BaseReportDTO
    {

        /// <summary>
        /// 商品类编
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品类名
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 合作方式
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 记录成本额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>
        /// 记录毛利额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }

        /// <summary>
        /// 销售额占比
        /// </summary>
        public decimal? rate_soamt { get; set; }

        /// <summary>
        /// 毛利额占比
        /// </summary>
        public decimal? rate_profit { get; set; }

        /// <summary>
        /// 不含税进价
        /// </summary>
        public decimal? not_tax_inPrice { get; set; }
        /// <summary>
        /// 销项税率
        /// </summary>
        public decimal? sale_tax { get; set; }
        /// <summary>
        /// 销项税额
        /// </summary>
        public decimal? sale_tax_amt { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }
        /// <summary>
        ///库存金额
        /// </summary>
        public decimal? stock_amt { get; set; }
    }
    #endregion
}
