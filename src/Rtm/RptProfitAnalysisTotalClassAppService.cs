/*
 * Builds the SQL for a profit report that groups daily sales rows by branch and by the first two
 * characters of the item class number, then adds a grand total and totals rows. GetSqlString picks
 * one of three query templates from two settings read when the service is created. It fills the
 * template's {0} slots with one WHERE clause built from the request conditions and the operator's
 * branch, class and brand permissions. GetParams must add a parameter for every placeholder that
 * clause uses, so the two methods test the same conditions in the same way. GetSumSqlString and
 * GetSumDictionary give the totals for the same columns that the chosen template returns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 大类报表
    /// </summary>
    public class RptProfitAnalysisTotalClassAppService : BaseGroupReportAppService<RptProfitAnalysisTotalClassDTO>
    {
        /// <summary>
        /// Static, so one settings service is shared by every instance; the two flags below read
        /// from it during construction.
        /// </summary>
        private static ISysSettingService _sysSettingService = new SysSettingService();
        /// <summary>
        /// Read once per instance, so a changed setting only affects services created afterwards.
        /// When true, the first template is used and takes precedence over the stock flag.
        /// </summary>
        private bool _isShow = _sysSettingService.ShowSysVarId("gross_profit_sale");
        /// <summary>
        /// True only when the setting equals "1", with "0" as the fallback when it is absent. It
        /// matters only when _isShow is false.
        /// </summary>
        private bool _isShowStockamt = (_sysSettingService.GetSystemValByVarId("rptprofit_stockamt", "0") == "1");


        /// <summary>
        /// This report sets the base flag to true; the base class decides what the flag selects.
        /// </summary>
        protected override bool ReportUseHisdb{
            get { return true; }
        }

        /// <summary>
        /// Returns one finished SQL string. It picks a template, builds a single filter fragment,
        /// and substitutes that fragment into every {0} slot with string.Format. Because of this,
        /// any literal brace added to a template must be written doubled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            // The three branches share the same outer shape: a grouped subquery t cross-joined
            // with a one-row subquery b. The b subquery holds totals under the same filters, so
            // rate_soamt and rate_profit give each row's share of the filtered total.
            if (_isShow)
            {
                // Adds columns for tax-exclusive price and sales tax. Net sales of 200 with
                // sale_tax 0.13 gives sale_tax_amt 26 and not_tax_inPrice 174. Because b.sale_tax
                // is in GROUP BY, one class can split into several rows, one per tax rate. Profit
                // is counted as 0 for rows flagged C whose sup_ly_rate is null or 0, and the
                // totals subquery b does the same, so the shares stay consistent. profit_rate is 0
                // when t.so_amt is 0. A share is 1 when the matching total is 0; otherwise it is
                // rounded to 4 places, for example 250 of 1000 gives 0.25.
                sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,t.not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
rate_soamt = (case b.so_amt WHEN 0 then 1 else round(t.so_amt / b.so_amt,4) end),t.not_tax_inPrice,t.sale_tax,t.sale_tax_amt,
rate_profit = (case b.avg_profit_amt WHEN 0 then 1 else round(t.avg_profit_amt / b.avg_profit_amt,4) end)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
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
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    LEFT(b.item_clsno,2),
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
            else if (_isShowStockamt)
            {
                // Used only when _isShow is false. It left-joins a stock cost sum onto each
                // grouped row, matching on the two-character class prefix and on the first four
                // characters of branch_no. The {0} filter is not applied to the stock subquery,
                // and rows with no matching stock get a null stock_amt. not_tax_amt divides net
                // sales by 1 plus the row's purchase_tax, or by 1 plus the item's purchase_tax
                // when the row's rate is null or not positive. For example, 113 at 0.13 gives 100.
                sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,t.not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
rate_soamt = (case b.so_amt WHEN 0 then 1 else round(t.so_amt / b.so_amt,4) end),
rate_profit = (case b.avg_profit_amt WHEN 0 then 1 else round(t.avg_profit_amt / b.avg_profit_amt,4) end),t.stock_amt
FROM    ( 
			select 
			z.branch_clsno,
			z.branch_clsname,
			z.branch_no,
			z.branch_name,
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
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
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
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    LEFT(b.item_clsno,2),
                    a.item_sup_flag 
			) z     
			left join (select  LEFT(s2.item_clsno,2) as item_clsno,left(s.branch_no,4) as branch_no ,SUM(cost_amt) as  stock_amt
			 from t_im_branch_stock as s with(nolock)   
			INNER JOIN t_bd_item_info s1 with(nolock) ON s.item_no = s1.item_no
            INNER JOIN t_bd_item_cls s2 with(nolock) ON s1.item_clsno = s2.item_clsno
            group by LEFT(s2.item_clsno,2),left(s.branch_no,4)
            )  as x on z.item_clsno = x.item_clsno  and z.branch_no = x.branch_no                      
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
                // Default template with neither extra column set. The profit, cost and quantity
                // columns are built the same way as in the stock template, without the stock join.
                sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,t.not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
rate_soamt = (case b.so_amt WHEN 0 then 1 else round(t.so_amt / b.so_amt,4) end),
rate_profit = (case b.avg_profit_amt WHEN 0 then 1 else round(t.avg_profit_amt / b.avg_profit_amt,4) end)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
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
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    LEFT(b.item_clsno,2),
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

            // Collects filter fragments, each starting with " AND". Every fragment guarded here
            // needs the same guard in GetParams; otherwise the SQL names a parameter that was
            // never supplied.
            var sbDataSql = new StringBuilder();

            // A condition counts only when the key exists and its trimmed text is not empty. Dates
            // are compared with inclusive bounds on a.oper_date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbDataSql.Append(" AND a.oper_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbDataSql.Append(" AND a.oper_date <= @endDate");
            }

            // The LIKE filters here get their trailing % from GetParams, so they act as prefix
            // matches. For example, branch_no "01" matches 0101 and 0102.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbDataSql.Append(" AND e.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbDataSql.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbDataSql.Append(" AND b.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbDataSql.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            // Whether the brand filter is exact (=) or a prefix match (LIKE) depends on a setting.
            // GetParams reads the same setting to decide whether to append %, so the operator and
            // the value stay matched.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string one6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (one6Bit == "1")
                {
                    sbDataSql.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sbDataSql.Append(" AND b.item_brand LIKE @item_brand");
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbDataSql.Append(" AND b.main_supcust LIKE @supcust_no");
            }

            // "ALL" turns the sale way filter off. Otherwise a null a.item_sup_flag is treated as
            // 'A', which matches the CASE that labels null flags as type A in the output.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // With @sale_way = 'A', rows with a null flag and rows flagged 'A' are both kept.
                // Any other value matches only that exact flag.
                sbDataSql.Append(" AND ((a.item_sup_flag IS NULL AND 'A'=@sale_way) OR a.item_sup_flag = @sale_way)");
            }

            //门店权限
            string grantClause = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The permission fragments come after the user filters and end up behind "WHERE 1=1",
            // so each must be empty or begin with AND. They use the aliases a and b, which exist
            // in every subquery that receives {0}.
            sbDataSql.Append(grantClause);

            //商品类型权限
            grantClause = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbDataSql.Append(grantClause);

            //品牌权限
            grantClause = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbDataSql.Append(grantClause);
            
            // " WHERE 1=1" is added only when at least one fragment exists. With no conditions and
            // no permission clauses, {0} becomes empty and the queries run without a WHERE.
            string dataWhereClause = sbDataSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbDataSql.ToString()) : "";

            // One argument fills every {0}, so the grouped rows and the totals subquery b always
            // see identical filters.
            string resultSql = string.Format(sql, dataWhereClause);

            return resultSql;
        }

        protected override string GetSumSqlString()
        {
            // profit_rate is recomputed from the summed columns rather than by adding the row
            // rates. For example, rows with profit 30 on sales 100 and profit 10 on sales 200 give
            // 40/300 ≈ 0.1333. The extra columns use the same flag tests as the template choice,
            // so stock_amt is asked for only when the stock template ran.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(not_tax_amt) AS not_tax_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate" + ((_isShow) ? ",SUM(not_tax_inPrice) AS not_tax_inPrice,SUM(sale_tax_amt) AS sale_tax_amt" : "") + ((_isShowStockamt && !_isShow) ? ",SUM(stock_amt) AS stock_amt" : "");
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys are output column names and must match the columns the chosen template returns.
            // Dictionary.Add throws if a key is added twice.
            var dict = new Dictionary<string, SumExpression>();
            dict.Add("so_qty", new SumExpression("SUM(so_qty)"));
            dict.Add("so_amt", new SumExpression("SUM(so_amt)"));
            dict.Add("avg_cost_amt", new SumExpression("SUM(avg_cost_amt)"));
            dict.Add("avg_profit_amt", new SumExpression("SUM(avg_profit_amt)"));
            // Marked NoSum because the ratio comes from two sums. It also returns 0 when total
            // sales are 0, which avoids dividing by zero.
            dict.Add("profit_rate", new SumExpression(SumType.NoSum, "iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))"));
            if (_isShow)
            {
                dict.Add("not_tax_inPrice", new SumExpression("SUM(not_tax_inPrice)"));
                dict.Add("sale_tax_amt", new SumExpression("SUM(sale_tax_amt)"));
            }
            // The && !_isShow test mirrors the template precedence. When both flags are set, the
            // first template has no stock_amt column, so no stock total is added.
            if (_isShowStockamt && !_isShow)
            {
                dict.Add("stock_amt", new SumExpression("SUM(stock_amt)"));
            }
            return dict;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds parameters in step with the fragments in GetSqlString, using identical key
            // and empty-text guards.
            var p = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates are passed as trimmed strings with no parsing, and SQL Server converts
                // them when comparing them to oper_date.
                p.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % suffix is what makes the LIKE filter a prefix match. branch_clsno, item_no
                // and item_clsno follow the same pattern.
                p.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // This must agree with the check in GetSqlString. "1" gives the exact value for
                // the = filter; any other value gets a % suffix for the LIKE filter.
                string one6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (one6Bit == "1")
                {
                    p.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    p.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // Handles text that starts with '[' and contains ']', such as "[1002]X". That form
                // sends only the code, with no %. Any other text becomes a prefix match.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    // Takes the characters between the leading '[' and the first ']'. For
                    // "[1002]X", IndexOf(']') is 5, so Substring(1, 4) gives "1002". Used with
                    // LIKE and no wildcard, this matches the code exactly, unless the code itself
                    // contains % or _.
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    p.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    p.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
                }
            }

            // Same guard as the SQL fragment, including the "ALL" check, so @sale_way exists
            // exactly when the query refers to it.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                p.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return p;
        }

        protected override List<string> GetGroupByFields()
        {
            // Returns branch_no as the only grouping key.
            var groupByArray = new List<string>()
            {
                "branch_no"
            };
            return groupByArray;
        }

        protected override List<string> GetOrderByFields()
        {
            // Returns an empty list, so no extra ordering fields are supplied.
            var orderByArray = new List<string>
            {
            };
            return orderByArray;
        }

        protected override string GetDefaultSort()
        {
            // Rows are sorted by branch_no by default.
            return "branch_no";
        }
    }
}
