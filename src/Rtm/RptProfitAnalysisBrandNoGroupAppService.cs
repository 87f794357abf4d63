/*
 * Builds the SQL, the summary-row expression and the parameters for a profit report that totals
 * daily item sales for each store, brand and sale way, with store area columns. A stock setting
 * read at construction chooses one of two templates in GetSqlString. With it on, the sales totals
 * are left-joined to stock cost summed by store prefix, brand and sale-way flag. The filter string
 * built from the request conditions and the three Grant calls fills the sales subquery's {0} slot,
 * and GetParams supplies one parameter per placeholder, so the two must change together.
 * GetSumSqlString totals the outer columns and adds stock only when the query has it.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 品牌利润分析（无大类组）
    /// </summary>
    public class RptProfitAnalysisBrandNoGroupAppService : BaseReportAppService<RptProfitAnalysisBrandDTO>
    {
        /// <summary>
        /// Static and initialized before the instance field below. That field reads
        /// rptprofit_stockamt once per instance; "1" turns the stock column on, and the default "0"
        /// leaves it off.
        /// </summary>
        private static ISysSettingService _sysSettingService = new SysSettingService();

        /// <summary>
        /// 是否显示库存
        /// </summary>
        private bool _isShowStockamt = _sysSettingService.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1";
        /// <summary>
        /// 获取sql字符串
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = "";
            // With stock on, the sales totals become derived table b and the stock totals table x,
            // joined by brand, store number and raw sale-way flag. Both-NULL flags are matched
            // explicitly because NULL = NULL is not true in SQL. A NULL flag on one side still
            // never pairs with 'A' on the other. Stock store numbers are cut to four characters,
            // so "0001A" pools into "0001", and a sales row matches only if its store number
            // equals that value. LEFT JOIN keeps unmatched sales rows with a NULL stock_amt.
            if (_isShowStockamt)
            {
                // Stock is summed across all of the store's stock rows and is not limited by the
                // date, item or supplier filters. It is split by the item's sale way, so each sale
                // way row of the same store and brand carries only its own stock.
                sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_brand,t.item_brandname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),t.stock_amt
FROM    (		
			select 
			b.branch_clsno,
			b.branch_clsname,
			b.branch_no,
			b.branch_name,
			b.item_brand,
			b.item_brandname,
			b.item_sup_flag,
			b.so_qty,
			b.so_amt,
			b.avg_cost_amt,
			b.avg_profit_amt,
			x.stock_amt
			  from(
				SELECT    
                    b.item_sup_flag AS sup_flag ,
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_brand AS item_brand ,
                    d.item_brandname AS item_brandname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                  --  SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt   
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
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    b.item_brand ,
                    d.item_brandname ,       
                    b.item_sup_flag
			)  b   left join (select s2.item_brand ,left(s.branch_no,4) as branch_no,s1.item_sup_flag as sup_flag,SUM(cost_amt) as  stock_amt
			 from t_im_branch_stock as s with(nolock)   
			INNER JOIN t_bd_item_info s1 with(nolock) ON s.item_no = s1.item_no
            INNER JOIN t_bd_item_brand s2 with(nolock) ON s1.item_brand = s2.item_brand
            group by s2.item_brand,left(s.branch_no,4),s1.item_sup_flag
            )  as x on b.item_brand = x.item_brand  and b.branch_no = x.branch_no and (b.sup_flag = x.sup_flag or (b.sup_flag is null and x.sup_flag is null))                           
        ) t   ";
            }
            else
            {
                // Without stock the report is only the sales grouping, one row per store area,
                // store, brand and raw sale-way flag. NULL and 'A' flags are grouped apart, so a
                // store and brand can show two rows with the same label. profit_rate is 0 when
                // so_amt is 0, and 20 profit on 100 sales gives 0.2.
                sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_brand,t.item_brandname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_brand AS item_brand ,
                    d.item_brandname AS item_brandname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                  --  SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt   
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
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    b.item_brand ,
                    d.item_brandname ,       
                    b.item_sup_flag                   
        ) t   ";
            }

            // Every fragment, including the permission text appended below, lands inside the sales
            // subquery, where a is the daily sales row and b the item table, not the stock totals.
            StringBuilder s = new StringBuilder();

            // A condition applies only when its key exists and its trimmed text is not empty;
            // GetParams repeats these tests exactly.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                s.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                s.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                s.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                s.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                s.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                s.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Setting "1" gives an exact brand match and anything else a prefix match;
                // GetParams reads the same setting to decide on the %.
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    s.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    s.Append(" AND b.item_brand LIKE @item_brand");
                }

            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                s.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            // Empty or "ALL" skips the filter. 'A' also matches NULL flags, the same way the
            // select labels them.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                s.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }

            // Permission fragments follow the user filters and are bound to aliases a and b of the
            // sales subquery.
            var strBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            s.Append(strBranch);

            var strClass = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            s.Append(strClass);

            var strBrand = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            s.Append(strBrand);

            // WHERE 1=1 lets each fragment start with AND. An item filter alone gives " WHERE 1=1
            // AND b.item_no LIKE @item_no"; with no fragments the slot stays empty and every daily
            // row with movement is summed.
            string whereStr = s.Length > 0 ? string.Format(" WHERE 1=1 {0}", s.ToString()) : "";
            // Only {0} may appear as a brace in the templates, since Format throws on any other
            // literal brace.
            var retSql = string.Format(sql, whereStr);
            return retSql;
        }

        /// <summary>
        /// 获取合计sql字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // profit_rate is recomputed from the totals, so 10 on 100 and 30 on 100 give 0.2
            // instead of a sum of row rates. stock_amt is added only when the query selects it,
            // and SUM skips the NULL stock of unmatched rows.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate"
                     + (_isShowStockamt ? ",SUM(stock_amt) AS stock_amt" : "");
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            // Must mirror GetSqlString's checks so that each placeholder in the filter gets one
            // parameter.
            var parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A prefix match: "01" becomes "01%".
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
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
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
                string supcustNo = conditions["supcust_no"].ToObject<string>().Trim();
                // A bracketed code is matched exactly. For "[S001]Name", IndexOf(']') is 5 and
                // Substring(1, 4) gives "S001". For "[]x" the result is an empty string, which
                // matches only an empty main supplier.
                if (supcustNo.IndexOf('[') == 0 && supcustNo.Contains('[') && supcustNo.Contains(']'))
                {
                    supcustNo = supcustNo.Substring(1, supcustNo.IndexOf(']') - 1);
                    parameters.Add(new SqlParameter("@supcust_no", supcustNo));
                }
                else
                {
                    // Anything else becomes a prefix match.
                    parameters.Add(new SqlParameter("@supcust_no", supcustNo + "%"));
                }
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // The raw flag letter is expected here, not the displayed label.
                parameters.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }

            return parameters;
        }

        /// <summary>
        /// 默认排序字符
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by store number by default, a column of the outer select in both
            // templates.
            return "branch_no";
        }
    }

}
