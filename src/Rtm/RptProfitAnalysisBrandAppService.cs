/// <summary>
/// 品牌销售毛利分析报表
/// </summary> 
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisBrandAppService : BaseGroupReportAppService<RptProfitAnalysisBrandDTO>
    {
        /// <summary>
        /// Read once per instance when it is created: the report carries the stock-cost column only
        /// when the system setting rptprofit_stockamt equals "1", and it falls back to "0". The
        /// static _sysSettingService it uses is ready by then, because static fields are set before
        /// any instance initializer runs, even though it is declared below. GetSqlString,
        /// GetSumSqlString and GetSumDictionary all branch on this same flag, so the SQL columns
        /// and the summary columns stay in step.
        /// </summary>
        private bool _isShowStockamt = RptProfitAnalysisBrandAppService._sysSettingService.GetSystemValByVarId("rptprofit_stockamt", "0") == "1";
        /// <summary>
        /// A single static instance shared by every report object, and used only to read the
        /// stock-column flag. The brand filter reads its setting through the separate member
        /// _sysSetSrv.
        /// </summary>
        private static ISysSettingService _sysSettingService = new SysSettingService();
        /*报表超时处理*/
        protected override bool ReportUseHisdb
        {
            // Returns true unconditionally for this report.
            get { return true; }
        }

        /// <summary>
        /// 组装报表SQL
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>SQL</returns>
        protected override string GetSqlString(Dictionary<string,JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both SQL variants hold exactly one format placeholder, {0}, which is filled with the
            // WHERE clause at the end of the method. Any literal brace added to the SQL text would
            // make string.Format throw or misplace the filter.
            var sql = "";
            // The stock variant wraps the same per-branch, per-brand aggregation in a left join to
            // stock cost. Rows keep their sales figures even when no stock row matches. The join
            // key compares the raw sup_flag, which is kept as a separate column because the
            // selected item_sup_flag has already been turned into a text label.
            if(_isShowStockamt)
            {
                 // The stock figure is current stock cost per brand, grouped by the first four
                 // characters of the stock row's branch_no. It is not narrowed by the date or
                 // other filters in {0}. A sales row gets stock_amt only when its whole branch_no
                 // equals that four-character prefix; otherwise it is NULL. It is split by the
                 // item's sale mode, so each sale mode row carries only its own stock.
                 sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_brand,t.item_brandname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),t.stock_amt
FROM    (		
			select 
		b.branch_clsno,
		b.branch_clsname,
		b.branch_no,
		b.branch_name,
		b.item_brand,
		b.item_brandname,
		b.not_tax_amt,
		b.item_sup_flag,
		b.so_qty,
		b.so_amt,
		b.avg_cost_amt,
		b.avg_profit_amt,
		x.stock_amt
		 from(
				SELECT    
                    a.item_sup_flag AS sup_flag ,
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_brand AS item_brand ,
                    d.item_brandname AS item_brandname ,
					--不含税额
					SUM
					(
						CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
							 WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
							 ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
					) AS not_tax_amt,                 
                    ( CASE ISNULL(a.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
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
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    b.item_brand ,      
                    d.item_brandname ,       
                    a.item_sup_flag 
			) b     left join (select s2.item_brand ,left(s.branch_no,4) as branch_no,s1.item_sup_flag as sup_flag,SUM(cost_amt) as  stock_amt
			 from t_im_branch_stock as s with(nolock)   
			INNER JOIN t_bd_item_info s1 with(nolock) ON s.item_no = s1.item_no
            INNER JOIN t_bd_item_brand s2 with(nolock) ON s1.item_brand = s2.item_brand
            group by s2.item_brand,left(s.branch_no,4),s1.item_sup_flag
            )  as x on b.item_brand = x.item_brand  and b.branch_no = x.branch_no and (b.sup_flag = x.sup_flag or (b.sup_flag is null and x.sup_flag is null))                           
        ) t   ";
            }
            else
            {
                 // Computes the same inner aggregation as the stock variant, grouped by branch
                 // class, branch, brand and raw sale flag. Only rows with a non-zero sale, return
                 // or send quantity join. The item_sup_flag label treats NULL as 'A'. not_tax_amt
                 // picks the daily row's purchase_tax when it is positive, otherwise the item's,
                 // and halves the net amount when neither is positive. For example, 113 with a tax
                 // of 0.13 gives 113/1.13 = 100, and 113 with no tax gives 56.5. avg_profit_amt is
                 // zero for 'C' rows whose sup_ly_rate is NULL or 0. profit_rate is profit divided
                 // by net amount, so 20 over 100 gives 0.2, and it is 0 when the amount is 0.
                 sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_brand,t.item_brandname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_brand AS item_brand ,
                    d.item_brandname AS item_brandname ,
					--不含税额
					SUM
					(
						CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
							 WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
							 ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
					) AS not_tax_amt,                 
                    ( CASE ISNULL(a.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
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
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    b.item_brand ,
                    d.item_brandname ,       
                    a.item_sup_flag                   
        ) t   ";

            }

            // Collects " AND ..." fragments that all refer to the aliases a, b, e and f inside the
            // inner query. Each test here must match the one in GetParams, so that every @name
            // placed in the SQL gets a parameter and no parameter is left without a use.
            var sb = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When brand_one_level_6bit is "1", the brand is matched exactly; otherwise it is
                // matched as a prefix. GetParams reads the same setting to decide whether to
                // append "%", so the two must agree.
                var item_brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (item_brand_one_level_6bit == "1")
                {
                    sb.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            // The value "ALL", like an empty value, applies no sale-mode filter.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // A NULL item_sup_flag counts as 'A', which matches the label mapping in the
                // SELECT.
                sb.Append(" AND ((a.item_sup_flag IS NULL AND 'A'=@sale_way) OR a.item_sup_flag = @sale_way)");
            }

            // The access-scope clauses are appended whether or not they are empty. The aliases
            // passed, "a" for branch and "b" for class and brand, must match the aliases in the
            // SQL text, or the clauses will name columns that do not exist there.
            var grantStrForBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sb.Append(grantStrForBranch);
            var grantStrForClass = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sb.Append(grantStrForClass);
            var grantStrForBrand = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantStrForBrand);


            // "WHERE 1=1" lets every fragment begin with AND. With no fragments the placeholder
            // becomes empty, and the inner query runs unfiltered.
            var whereStr = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            // Only the inner query is filtered, so the stock subquery in the stock variant ignores
            // these conditions.
            var sqlString = string.Format(sql, whereStr);

            return sqlString;
        }

        /// <summary>
        /// 组装统计信息SQL
        /// </summary>
        /// <returns>SQL</returns>
        protected override string GetSumSqlString()
        {
            // Totals are computed over the rows of the report query. profit_rate is recomputed
            // from the summed profit and amount rather than by adding row rates. Rows with 10/100
            // and 30/100 give 40/200 = 0.2, not 0.4. The stock_amt total is added only when the
            // flag is on, because only then does the query produce that column.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt ,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(not_tax_amt) AS not_tax_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate"+(_isShowStockamt?",SUM(stock_amt) AS stock_amt":"");
        }
        /// <summary>
        /// Maps each column name to its total expression. stock_amt is included only when the stock
        /// column exists. not_tax_amt has no entry here, although GetSumSqlString totals it.
        /// profit_rate is built with a different SumType from the plain sums, and it is derived
        /// from the summed profit and amount, with 0 when the amount total is 0.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            var sumDictionary = new Dictionary<string, SumExpression>();
            sumDictionary.Add("so_qty", new SumExpression("SUM(so_qty)"));
            sumDictionary.Add("so_amt", new SumExpression("SUM(so_amt)"));
            if(_isShowStockamt)
            sumDictionary.Add("stock_amt", new SumExpression("SUM(stock_amt)"));
            sumDictionary.Add("avg_cost_amt", new SumExpression("SUM(avg_cost_amt)"));
            sumDictionary.Add("avg_profit_amt", new SumExpression("SUM(avg_profit_amt)"));
            sumDictionary.Add("profit_rate", new SumExpression(SumType.Silbing, "iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))"));
            return sumDictionary;
        }
        /// <summary>
        /// 组装查询语句参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>报表语句参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string,JToken> conditions, DateTime? time)
        {
            // Builds one parameter for each fragment that GetSqlString adds, using the same key,
            // emptiness and "ALL" tests. Values are trimmed before use.
            var res = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // For LIKE filters, a trailing "%" makes the match a prefix match, so "001"
                // matches every branch_no starting with "001".
                res.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Reads the same setting as GetSqlString: an exact brand value when it is "1",
                // otherwise a prefix with "%".
                var item_brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (item_brand_one_level_6bit == "1")
                {
                    res.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    res.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                //如果是强制匹配
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    // Takes the text between the leading "[" and the first "]". For "[S01]x",
                    // IndexOf(']') is 4, so Substring(1, 3) gives "S01".
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    res.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    res.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            // Skipped for "ALL", matching the test in GetSqlString, where no @sale_way appears in
            // the SQL.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                res.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }

            return res;
        }

        /// <summary>
        /// 组装分组的列名集合
        /// </summary>
        /// <returns>列名集（不要带表名和别名）</returns>
        protected override List<string> GetGroupByFields()
        {
            // Names a column of the outer SELECT, which both SQL variants return.
            return new List<string>() { "branch_no"};
        }

        /// <summary>
        /// 组装排序的列名集合
        /// </summary>
        /// <returns>列名集（不要带表名和别名）</returns>
        protected override List<string> GetOrderByFields()
        {
            // No explicit ordering columns are supplied here.
            return new List<string>();
        }
        /// <summary>
        /// When no other sort is given, the default sort is by branch_no, a column present in both
        /// SQL variants.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
