/*
 * Builds the SQL, parameters, totals expression and default sort for a profit report that rolls
 * daily sales into one row per branch, branch class, two-character item class and supply mode.
 * GetSqlString chooses one of three query texts from two settings read when the service is
 * created, then fills the text's filter placeholder. GetParams must add a parameter for exactly
 * the conditions that GetSqlString turned into clauses, under the same names and after the same
 * tests. Each query pairs the grouped rows with one ungrouped total over the same filter, so every
 * row can show its share of sales and profit.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	public class RptProfitAnalysisTotalClassNoGroupAppService : BaseReportAppService<RptProfitAnalysisTotalClassDTO>
	{
		/// <summary>
		/// Shared by all instances. Static initialisation runs before any instance field
		/// initialiser, so the two settings below can be read through it.
		/// </summary>
		private static ISysSettingService _sysSettingService = new SysSettingService();
		/// <summary>
		/// Read once per service instance. When true, GetSqlString takes the variant that also
		/// returns tax columns, and GetSumSqlString sums them.
		/// </summary>
		private bool _isShow = _sysSettingService.ShowSysVarId("gross_profit_sale"); 
		/// <summary>
		/// True only when the setting's value is exactly "1", and "0" is passed as the default. It
		/// adds stock_amt to the totals and, when _isShow is false, selects the variant with stock
		/// cost.
		/// </summary>
		private bool _isShowStockamt = _sysSettingService.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1";
		/// <summary>
		/// Always reports true to the base report class, which decides what this flag changes.
		/// </summary>
		protected override bool ReportUseHisdb
		{
			get
			{
				return true;
			}
			 
		}

		/// <summary>
		/// Returns the query text with both {0} placeholders replaced by the same WHERE clause, so
		/// the grouped rows t and the single total row b cover the same sales. If they differed,
		/// rate_soamt and rate_profit would compare each row against a different total.
		/// </summary>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) //获取查询字符串
		{ 
			string sql = string.Empty;
			// All three variants share the same ratio rules. profit_rate is 0 when the row's sales
			// are 0, and otherwise profit / sales. rate_soamt and rate_profit are rounded to four
			// places and set to 1 when the filtered total is 0; for example 250 of 1000 gives
			// 0.25.
			if(_isShow)
			{
				// Variant with tax columns: the pretax value is sales times (1 - sale_tax), so
				// 1000 at 0.13 gives 870 and a tax amount of 130. sale_tax is also in the GROUP
				// BY, so one class holding items at two tax rates yields two rows.
				sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
rate_soamt = (case b.so_amt WHEN 0 then 1 else round(t.so_amt / b.so_amt,4) end),t.not_tax_inPrice,t.sale_tax,t.sale_tax_amt,
rate_profit = (case b.avg_profit_amt WHEN 0 then 1 else round(t.avg_profit_amt / b.avg_profit_amt,4) end)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    LEFT(b.item_clsno,2) AS item_clsno ,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,2)) AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    (SUM(a.pos_amt - a.pos_ret_amt)*(1-isnull(b.sale_tax,0))) AS not_tax_inPrice,
                    isnull(b.sale_tax,0) as sale_tax,
                    (SUM(a.pos_amt - a.pos_ret_amt)*isnull(b.sale_tax,0)) as sale_tax_amt,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt    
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
                    b.item_sup_flag,
                    b.sale_tax                   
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
				// Consulted only when _isShow is false.
				if(_isShowStockamt)
				{
				// Variant with stock cost: the grouped sales z are left-joined to stock summed per
				// two-character class and per first four characters of the stock branch number, so
				// a class with sales but no stock gets a NULL stock_amt. The inner join to
				// t_im_branch_stock inside z keeps only sales of items that have a stock record
				// for that branch prefix.
				sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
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
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,2)) AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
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
					INNER JOIN  t_im_branch_stock s with(nolock) ON s.item_no = a.item_no  and    left(s.branch_no,4)  = a.branch_no              
          {0}                
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    LEFT(b.item_clsno,2),
                    b.item_sup_flag 
			 ) z   
			left join (select  LEFT(s2.item_clsno,2) as item_clsno,left(s.branch_no,4) as branch_no ,SUM(cost_amt) as  stock_amt
			 from t_im_branch_stock as s with(nolock)   
			INNER JOIN t_bd_item_info s1 with(nolock) ON s.item_no = s1.item_no
            INNER JOIN t_bd_item_cls s2 with(nolock) ON s1.item_clsno = s2.item_clsno
            group by LEFT(s2.item_clsno,2),left(s.branch_no,4)
            )  as x on z.item_clsno = x.item_clsno  and z.branch_no = x.branch_no                     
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
				// Quantity is sales minus returns plus pos_send_qty, cost is that quantity times
				// cost_price, and profit is net sales minus that cost. The join to t_bd_item_info
				// drops rows whose three quantities are all zero. Item class is cut to its first
				// two characters, so classes 0101 and 0102 both fall into 01, and 01's name comes
				// from the class row with that two-character code.
				sql = @"SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
rate_soamt = (case b.so_amt WHEN 0 then 1 else round(t.so_amt / b.so_amt,4) end),
rate_profit = (case b.avg_profit_amt WHEN 0 then 1 else round(t.avg_profit_amt / b.avg_profit_amt,4) end)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    LEFT(b.item_clsno,2) AS item_clsno ,
                    (select item_clsname from t_bd_item_cls where item_clsno=LEFT(b.item_clsno,2)) AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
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

			// Each clause starts with AND so clauses can be appended in any order after the 1=1
			// added below. A condition counts only when its key is present and its trimmed text is
			// not empty.
			StringBuilder strWhere = new StringBuilder();
			// Dates are passed as text parameters and compared with oper_date, inclusive at both
			// ends.
			if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				strWhere.Append(" AND a.oper_date >= @beginDate");
			}
			if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				strWhere.Append(" AND a.oper_date <= @endDate");
			}
			// The LIKE filters here get a trailing % in GetParams, so they match by prefix:
			// branch_no 01 matches 0101 and 0102.
			if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				strWhere.Append(@" AND e.branch_no LIKE @branch_no");
			}
			if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
			{
				strWhere.Append(@" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
			}
			if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				strWhere.Append(@" AND b.item_no LIKE @item_no");
			}
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				strWhere.Append(" AND b.item_clsno LIKE @item_clsno");
			}
			if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
				// GetParams reads this setting again, and both reads must agree: exact match needs
				// an unpadded value, while LIKE needs a value ending in %.
				string brandSetting = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
				if (brandSetting == "1")
				{
					strWhere.Append(" AND b.item_brand = @item_brand");
				}
				else
				{
					strWhere.Append(" AND b.item_brand LIKE @item_brand");
				}
			}
			if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
			{
				// The parameter is either a prefix pattern or, when the input starts with a
				// bracketed code, the bare code with no added %.
				strWhere.Append(" AND b.main_supcust LIKE @supcust_no");
			}
			// ALL means no supply-mode filter. GetParams repeats this check, so @sale_way is
			// supplied only when this clause is used.
			if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())
				&& conditions["sale_way"].ToObject<string>().Trim() != "ALL")
			{
				// A NULL item_sup_flag counts as 'A', matching the ISNULL(..., 'A') label in the
				// select, so choosing A also returns items with no flag.
				strWhere.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
			}

			// Grant clauses from the base class are appended after the user filters, using alias a
			// for branch and b for class and brand. These aliases must stay the same in every
			// variant and in the total subquery, because the same text fills both.
			string tmpStr = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			strWhere.Append(tmpStr);
			tmpStr = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			strWhere.Append(tmpStr);
			tmpStr = GrantByBrand("b","item_brand",conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			strWhere.Append(tmpStr);
			string sqlFilter;

			// With no clauses at all, the placeholder becomes empty and no WHERE is emitted;
			// otherwise 1=1 lets every clause start with AND.
			sqlFilter = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
			// No brace other than {0} may appear in the query text, because string.Format would
			// read any other brace as a format item.
			string expectSql = string.Format(sql, sqlFilter);
			return expectSql;
		}

		/// <summary>
		/// Totals for the whole result. profit_rate is recomputed from the summed columns rather
		/// than summed itself, so rows of 30/250 and 20/250 give 50/500 = 0.1. The tax and stock
		/// sums are added under the same settings as the fields above.
		/// </summary>
		protected override string GetSumSqlString()
		{
			return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate"+(_isShow ? ",SUM(not_tax_inPrice) AS not_tax_inPrice,SUM(sale_tax_amt) AS sale_tax_amt" : "")
			    + (_isShowStockamt ? ",SUM(stock_amt) AS stock_amt" : "");
		}

		/// <summary>
		/// Builds parameters for the same conditions and tests as GetSqlString. Values are trimmed,
		/// and prefix filters get a trailing %.
		/// </summary>
		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) //获取参数
		{
			List<SqlParameter> p = new List<SqlParameter>();
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				p.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				p.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
			}
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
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
				string brandSetting = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
				if (brandSetting == "1")
				{
					p.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
				}
				else
				{
					p.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
				}
			}
			if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
			{
				string supcustNoVal = conditions["supcust_no"].ToObject<string>().Trim();
				// A value that starts with '[' and contains ']' keeps only the text between them,
				// so "[S001]name" becomes S001 with no %. Any other value becomes a prefix pattern
				// such as S001%.
				if (supcustNoVal.IndexOf('[') == 0 && supcustNoVal.Contains('[') && supcustNoVal.Contains(']'))
				{
					supcustNoVal = supcustNoVal.Substring(1, supcustNoVal.IndexOf(']') - 1);
					p.Add(new SqlParameter("@supcust_no", supcustNoVal));
				}
				else
				{
					p.Add(new SqlParameter("@supcust_no", supcustNoVal + "%"));
				}
			}
			if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())
				&& conditions["sale_way"].ToObject<string>().Trim() != "ALL")
			{
				p.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
			}
			return p;
		}

		/// <summary>
		/// Names the branch_no column of the final select as the sort key.
		/// </summary>
		protected override string GetDefaultSort() //默认查询排序
		{
			return "branch_no";
		}
        public RptProfitAnalysisTotalClassNoGroupAppService()
        {
        }
    }
}
