/*
 * Builds the SQL for a profit report summed by top-level item class and sale way, along with its
 * totals row, parameters and default sort, for a base report service that runs it. GetSqlString
 * picks one of three query texts, chosen by two system settings that are read when the instance is
 * created. It then fills the shared {0} placeholder with a WHERE clause made from the request
 * conditions and the operator's branch, class and brand grants. GetParams must add exactly the
 * parameters that the WHERE clause names, and GetSumSqlString must sum only the columns that the
 * chosen query outputs. Both of them repeat the decisions GetSqlString makes.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// The DTO type argument tells the base service what shape each result row is read into. The
    /// overrides here supply only SQL text, parameters and sort order.
    /// </summary>
    public class RptProfitAnalysisTotalClassSumNoGroupAppService : BaseReportAppService<RptProfitAnalysisTotalClassSumDTO>
    {
        /// <summary>
        /// 决定了是否用仓库历史记录表
        /// </summary>
        protected override bool ReportUseHisdb { get { return true; } }

        /// <summary>
        /// The service is static and shared by all instances. The two instance fields below call it
        /// as each object is constructed, so a change to either setting takes effect for new
        /// service instances only, and one instance always uses the same query shape across all its
        /// calls.
        /// </summary>
        private static ISysSettingService _sysSettingService = new SysSettingService();
        /// <summary>
        /// 是否显示税率、税额、不含税销售金额
        /// </summary>
        private bool _isShow = _sysSettingService.ShowSysVarId("gross_profit_sale");
        /// <summary>
        /// 是否显示库存金额
        /// </summary>
        private bool _isShowStockamt = _sysSettingService.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1";

        /// <summary>
        /// Every query text has the form SELECT ... FROM (per-class rows) t, (overall totals) b.
        /// That is a cross join with a single-row b, so each class row carries the grand totals it
        /// is compared with. Both subqueries contain the same {0} placeholder, and string.Format
        /// fills both with the same WHERE clause, so the totals cover exactly the rows that were
        /// filtered into the class rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlStr = "";
            // When tax display is on, this query wins regardless of the stock setting, so
            // stock_amt is never output together with the tax columns.
            if (_isShow)
            {
                // Rows are grouped by the first two characters of the class number, the sale-way
                // flag and sale_tax, so one class can produce several rows when its items carry
                // different sale tax rates. Gross profit here counts as 0 any row whose
                // item_sup_flag is 'C' and whose sup_ly_rate is null or 0, and the totals subquery
                // applies the same rule. rate_soamt is the class share of total sales: 250 of 1000
                // gives 0.25. When the total is 0, both rate_soamt and rate_profit become 1.
                sqlStr = @"SELECT  
t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
rate_soamt = (case b.so_amt WHEN 0 then 1 else round(t.so_amt / b.so_amt,4) end),t.not_tax_inPrice,t.sale_tax,t.sale_tax_amt,
rate_profit = (case b.avg_profit_amt WHEN 0 then 1 else round(t.avg_profit_amt / b.avg_profit_amt,4) end)
FROM    ( SELECT    
                    LEFT(b.item_clsno,2) AS item_clsno ,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,2)) AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    --不含税额
                    SUM
		            (
			            CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
				             WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
				             ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
		            ) AS not_tax_amt,
                    (SUM(a.pos_amt - a.pos_ret_amt)*(1-isnull(b.sale_tax,0))) AS not_tax_inPrice,
                    isnull(b.sale_tax,0) as sale_tax,
                    (SUM(a.pos_amt - a.pos_ret_amt)*isnull(b.sale_tax,0)) as sale_tax_amt,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    ----SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt 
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
          GROUP BY           
                    LEFT(b.item_clsno,2),
                    b.item_sup_flag,
                    b.sale_tax                   
        ) t,(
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
            ) b  ";
            }
            else
            {
                // The stock variant is used only when tax display is off and the
                // rptprofit_stockamt setting equals "1".
                if (_isShowStockamt)
                {
                    // Here the per-class sales rows are left-joined to stock cost summed from
                    // t_im_branch_stock by the same two-character class prefix. Classes with no
                    // stock rows get a null stock_amt. The stock subquery has no {0}, so date,
                    // branch, class and grant filters do not narrow the stock figure.
                    sqlStr = @"SELECT  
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
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,2)) AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    --不含税额
                    SUM
		            (
			            CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
				             WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
				             ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
		            ) AS not_tax_amt,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                 
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no  
                    INNER JOIN t_bd_branch_area f with(nolock) on f.branch_clsno = e.branch_clsno              
          {0}                
          GROUP BY           
                    LEFT(b.item_clsno,2),
                    b.item_sup_flag
			)z 
			left join (select  LEFT(s2.item_clsno,2) as item_clsno ,SUM(cost_amt) as  stock_amt
			 from t_im_branch_stock as s with(nolock)   
			INNER JOIN t_bd_item_info s1 with(nolock) ON s.item_no = s1.item_no
            INNER JOIN t_bd_item_cls s2 with(nolock) ON s1.item_clsno = s2.item_clsno
            group by LEFT(s2.item_clsno,2)
            )  as x on z.item_clsno = x.item_clsno 
        ) t,(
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
            ) b  ";
                }
                else
                {
                    // This is the plain variant, used when both settings are off. It groups only
                    // by class prefix and sale way, and its profit has no special case for flag
                    // 'C'.
                    sqlStr = @"SELECT  
t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
rate_soamt = (case b.so_amt WHEN 0 then 1 else round(t.so_amt / b.so_amt,4) end),
rate_profit = (case b.avg_profit_amt WHEN 0 then 1 else round(t.avg_profit_amt / b.avg_profit_amt,4) end)
FROM    ( SELECT    
                    LEFT(b.item_clsno,2) AS item_clsno ,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,2)) AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    --不含税额
                    SUM
		            (
			            CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
				             WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
				             ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
		            ) AS not_tax_amt,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                   
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no  
                    INNER JOIN t_bd_branch_area f with(nolock) on f.branch_clsno = e.branch_clsno              
          {0}                
          GROUP BY           
                    LEFT(b.item_clsno,2),
                    b.item_sup_flag
        ) t,(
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
            ) b  ";
                }
            }
            // Each condition is added only when its key is present and its trimmed value is not
            // empty. GetParams uses the same tests, so every @name used here gets exactly one
            // parameter.
            StringBuilder sbWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The matching parameter gets a trailing "%", so this is a prefix match. A value
                // of "01" selects classes 01, 0101, 010203 and so on.
                sbWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            // The value "ALL" means no filter. A null item_sup_flag is treated as 'A', the same
            // default the SELECT uses when it turns the flag into a sale-way name, so filtering by
            // 'A' also catches unflagged items.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                sbWhere.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND e.branch_no LIKE @branch_no");
            }
            //按部门权限
            string branchCond = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The branch, class and brand grant fragments are appended as-is after the request
            // conditions. They are written against aliases a and b, which both subqueries define.
            sbWhere.Append(branchCond);
            //按类别权限
            string classCond = this.GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(classCond);
            //按品牌权限
            string brandCond = this.GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(brandCond);
            // "1=1" lets every fragment start with AND. When no fragment was produced at all, the
            // placeholder becomes empty and the subqueries run without a WHERE clause.
            string strWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // A single Format argument fills both {0} occurrences in the chosen text.
            string strSql = string.Format(sqlStr, strWhere);
            return strSql;
        }

        /// <summary>
        /// These sums run over the result columns of the query above, so every added column has to
        /// match the GetSqlString branch that was taken. The tax sums are added when _isShow is
        /// true, and stock_amt only when stock is on and tax is off. profit_rate is rebuilt from
        /// the summed amounts rather than added up: rows with profit 10 on sales 100 and profit 30
        /// on sales 100 give 40/200 = 0.2, not 0.4.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(not_tax_amt) AS not_tax_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate" + (_isShow ? ",SUM(not_tax_inPrice) AS not_tax_inPrice,SUM(sale_tax_amt) AS sale_tax_amt" : "") + (_isShowStockamt && !_isShow ? ",SUM(stock_amt) AS stock_amt" : "");
        }

        /// <summary>
        /// The time argument is not used. Every parameter value is the trimmed condition string,
        /// and dates are passed as text for the server to convert when it compares them with
        /// oper_date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The "%" appended here is what turns the LIKE in GetSqlString into a prefix
                // match.
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                sqlParams.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }

        /// <summary>
        /// item_clsno is the two-character class prefix produced by the query, so rows sort by
        /// top-level class.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
    }
}
