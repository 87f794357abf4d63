/*
 * Builds the SQL for a store sales profit report, grouped by branch area, branch, item subclass
 * and sale mode. It also builds the matching parameter list and totals row. GetSqlString picks one
 * of two query templates using the rptprofit_stockamt setting, which is read when the instance is
 * created. It then fills the single {0} placeholder with a WHERE clause built from the request
 * conditions and from the operator's branch, class and brand grants. GetParams must add a
 * parameter for each @name that GetSqlString writes into that clause, so both methods test the
 * same condition keys in the same way.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 门店小类毛利分析服务
    /// </summary>
    public class RptProfitAnalysisClassNoGroupAppService : BaseReportAppService<RptProfitAnalysisClassDTO>
    {
        /// <summary>
        /// Static and shared by all instances; in this class it is only used to read the
        /// stock-amount setting when each instance is initialised.
        /// </summary>
        private static ISysSettingService _sysSettingService = new SysSettingService();
        /// <summary>
        /// True when the rptprofit_stockamt setting is "1" (default "0"). It is read once per
        /// instance, so GetSqlString and GetSumSqlString agree, for the life of this object, on
        /// whether the stock_amt column exists.
        /// </summary>
        private bool _isShowStockamt = (_sysSettingService.GetSystemValByVarId("rptprofit_stockamt", "0", true)=="1");

        #region 公共方法
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the full report query. A filter key is used only when it is present and
        /// non-blank after trimming, and the grant fragments are appended after the filters. Both
        /// templates net out returns, and they add gift quantity to so_qty and cost but not to
        /// so_amt. For example, pos_qty 10, pos_ret_qty 2, pos_send_qty 1, pos_amt 100, pos_ret_amt
        /// 20 and cost_price 5 give so_qty 9, so_amt 80, avg_cost_amt 45, avg_profit_amt 35 and
        /// profit_rate 0.4375. Daily rows with sale mode C and a null or zero sup_ly_rate
        /// contribute 0 profit.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            // Stock rows are totalled per subclass, per sale mode and per the first four
            // characters of the stock branch number. They are then matched by equality with the
            // sales branch_no, so a stock total attaches only to sales rows whose branch_no equals
            // that four-character prefix. The stock subquery gets no {0} filter, so date and other
            // filters do not narrow stock_amt.
            if (_isShowStockamt)
            {
                // Stock branch of the query: sales rows are left-joined to stock cost per subclass
                // and branch and sale mode, so a subclass with sales but no stock row gets a NULL stock_amt
                // instead of being dropped.
                sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),t.stock_amt
FROM    ( 
			select 
			b.branch_clsno,
			b.branch_clsname,
			b.branch_no,
			b.branch_name,
			b.item_clsno,
			b.item_clsname,
			b.item_sup_flag,
			b.so_qty,
			b.so_amt,
			b.avg_cost_amt,
			b.avg_profit_amt,
			x.stock_amt  
			from(
				SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_clsno AS item_clsno ,
                    c.item_clsname AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                  ---  SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt  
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
                    b.item_clsno ,
                    c.item_clsname ,       
                    b.item_sup_flag  
			) b left join (select s2.item_clsno,left(s.branch_no,4) as branch_no ,( CASE ISNULL(s1.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,SUM(cost_amt) as  stock_amt
			 from t_im_branch_stock as s with(nolock)   
			INNER JOIN t_bd_item_info s1 with(nolock) ON s.item_no = s1.item_no
            INNER JOIN t_bd_item_cls s2 with(nolock) ON s1.item_clsno = s2.item_clsno
            group by s2.item_clsno,left(s.branch_no,4),( CASE ISNULL(s1.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
            )  as x on b.item_clsno = x.item_clsno   and b.branch_no = x.branch_no   and b.item_sup_flag = x.item_sup_flag                        
        ) t   ";
            }
            else {
                // Same sales aggregation without the stock join; the outer SELECT has no stock_amt
                // column, which is why GetSumSqlString leaves out its total in this mode.
                sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_clsno AS item_clsno ,
                    c.item_clsname AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                  ---  SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt  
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
                    b.item_clsno ,
                    c.item_clsname ,       
                    b.item_sup_flag                   
        ) t   ";
            }           

            // Every fragment begins with " AND", so the fragments can follow the "WHERE 1=1" added
            // below in any combination.
            StringBuilder where = new StringBuilder();

            // Both date bounds compare against a.oper_date and are inclusive.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date <= @endDate");
            }
            // These LIKE filters are prefix matches because GetParams appends "%" to the values,
            // e.g. branch_no "01" matches "0101" and "0102".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit setting chooses between exact and prefix matching.
                // GetParams reads the same key to decide whether to append "%", so the operator
                // and the parameter value stay consistent.
                string brand_1_level_6 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_1_level_6 == "1")
                {
                    where.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    where.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            // Filters on b.main_supcust; GetParams binds a bracketed value without "%" and any
            // other value as a prefix.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            // Skipped when blank or "ALL". Items with a NULL item_sup_flag match only when the
            // requested mode is "A", the same way the query labels and groups NULL as A.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                where.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }

            // The operator's branch, class and brand restrictions are bound to the sales alias a
            // and the item alias b. These aliases must stay in the sales subquery for the appended
            // fragments to resolve.
            string grantByBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            where.Append(grantByBranch);

            string grantByClass = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            where.Append(grantByClass);

            string grantByBrand = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            where.Append(grantByBrand);

            // If no filter or grant produced any text, {0} becomes an empty string and the sales
            // subquery runs without a WHERE clause.
            string whereSql = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            // string.Format treats braces as placeholders, so any literal brace added to either
            // template would need doubling.
            string sqlStr = string.Format(sql, whereSql);
            return sqlStr;
        }

        /// <summary>
        /// Totals row. profit_rate is recomputed as summed profit over summed sales rather than by
        /// adding row rates: rows of 50 on 100 and 90 on 900 give 140/1000 = 0.14. A zero sales
        /// total yields 0 instead of a division error, and stock_amt is summed only when the query
        /// selects it.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate"+ (_isShowStockamt ? ",SUM(stock_amt) AS stock_amt" : "");
        }

        /// <summary>
        /// 设置参数对象的值
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Uses the same key checks and trimming as GetSqlString, so each @name placed in the
            // WHERE clause gets exactly one matching parameter.
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates are passed as trimmed strings, and SQL Server converts them for the
                // comparison with oper_date.
                parameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes the LIKE a prefix match.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Must read the same setting as GetSqlString: "1" binds the brand unchanged for
                // the = comparison, otherwise it is bound with "%" for a prefix LIKE.
                string brand_1_level_6 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_1_level_6 == "1")
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with "[" and contains "]" is taken as a bracketed code:
                // "[S001]Name" becomes "S001". The code is bound without "%", so the LIKE must
                // match it whole. Text after the first "]" is dropped.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    parameters.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    // Any other supplier value is bound as a prefix.
                    parameters.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }

            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                parameters.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }

            return parameters;
        }

        /// <summary>
        /// Sorts by the branch_no column exposed by the outer SELECT.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        #endregion
    }
}
