/*
 * Builds the SQL and parameters for a sales profit report with one row per branch and item. The
 * report includes quantities, sales amounts, cost, gross profit, tax-exclusive amount, gift
 * figures, list price and current stock. GetSqlString fills a fixed query template with a WHERE
 * clause and a supplier-name column, and GetParams builds values for the @ names that clause uses.
 * Both methods run the same tests on the same condition keys, so they must be changed together.
 * The remaining overrides give the base report class its total expressions, its grouping by
 * branch_no and its default sort.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisItemAppService : BaseGroupReportAppService<RptProfitAnalysisItemDTO>
    {
        /// <summary>
        /// Returns the full report query. Its two pieces are a WHERE clause for the innermost query
        /// and either the real supplier name column or a masked literal.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The supplier name is shown when the current branch number is "0000" or when
            // BranchService reports "1" for that branch; any other result masks it.
            bool isSupVisible = false;
            BranchService iBranchService = new BranchService();
            if (currentBranchNo == "0000" || iBranchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }

            // The inner query sums daily rows per branch and item. It keeps only rows where the
            // sale, return or gift quantity is non-zero, and inner joins drop items lacking a
            // matching class, brand, branch or branch area. The supplier comes from the branch
            // main-supplier row matched on the first four characters of the branch number, falling
            // back to the item's main supplier. For example, 10 sold, 2 returned and 1 gift gives
            // so_qty 9; a tax rate of 0.13 turns 113 of net sales into 100 of not_tax_amt. Profit
            // is zero for flag 'C' rows with no rate.
            string str = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_no,t.item_name,t.item_subno,
t.sale_way,t.item_clsno,t.item_clsname,t.item_brand,t.unit_no,t.item_size,
t.item_brandname,t.supcust_no,supcust_name={1},
t.so_qty,t.so_amt,t.avg_cost_amt,t.not_cost_amt,t.avg_profit_amt,
t.so_notsend_qty ,--不含赠送销售数量
t.so_notsend_amt ,--不含赠送销售金额
t.send_qty ,--赠送
t.send_amt ,--赠送销售金额
avg_sale_price= CASE t.so_qty WHEN 0 THEN 0 ELSE  t.so_amt/t.so_qty end,
 avg_cost_price= CASE t.so_qty WHEN 0 THEN 0 ELSE  t.avg_cost_amt/t.so_qty end ,
t.avg_notsend_profit_amt ,  --不含赠送的毛利
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),
notsend_profit_rate = (CASE t.so_notsend_amt WHEN 0 THEN 0 ELSE t.avg_notsend_profit_amt / t.so_notsend_amt END),
t.pro_code1,t.pro_code2,t.pro_code3,t.pro_code4,t.pro_code5,t.pro_code6,t.stock_qty ,t.not_tax_amt,t.source_price,t.source_amt,t.stock_amt
FROM    
    ( 
    select
        b.branch_clsno,b.branch_clsname,
        b.branch_no,b.branch_name,b.item_no,b.item_name,b.item_subno,
		b.sale_way,b.item_clsno,b.item_clsname,b.item_brand,
		b.item_brandname,b.supcust_no,b.supcust_name,b.unit_no,b.item_size,
		b.so_qty,b.so_amt,b.avg_cost_amt,b.not_cost_amt,b.avg_profit_amt,
        b.so_notsend_qty ,--不含赠送销售数量
        b.so_notsend_amt ,--不含赠送销售金额
           b.send_qty ,--不含赠送销售金额
           b.send_amt ,--不含赠送销售金额  
		b.avg_notsend_profit_amt ,  --不含赠送的毛利
		b.pro_code1,b.pro_code2,b.pro_code3,b.pro_code4,b.pro_code5,b.pro_code6,
		sum(s.stock_qty) as stock_qty ,b.not_tax_amt,isnull( max(b.source_price),0) as source_price,isnull(max(b.source_price),0)*b.so_qty as source_amt,sum(s.stock_qty) * s.avg_cost as stock_amt
	from (
        SELECT    
                    g.branch_clsno,
                    g.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,
                    a.item_no AS item_no ,
                    b.item_name AS item_name ,
                    b.item_subno AS item_subno ,
                    b.unit_no AS unit_no,
                    b.item_size AS item_size,
                    ( CASE ISNULL(f.sale_way, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS sale_way ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price)/(1+isnull(b.purchase_tax,0)) AS not_cost_amt ,
                 ---   SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt ,
                    SUM(
						CASE WHEN ISNULL(a.sup_ly_rate,0)=0 AND a.item_sup_flag='C' THEN 0
							 ELSE (a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) END
					) AS avg_profit_amt,
 
                    SUM(a.pos_qty - a.pos_ret_qty) AS so_notsend_qty ,--不含赠送销售数量
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_notsend_amt ,--不含赠送销售金额
                     SUM(a.pos_send_qty) AS send_qty ,
                      SUM(a.pos_send_qty*a.sale_price) AS send_amt ,
					SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty ) * a.cost_price) AS avg_notsend_profit_amt ,  --不含赠送的毛利          
                    b.item_clsno AS item_clsno ,
                    c.item_clsname AS item_clsname ,
                    d.item_brand AS item_brand ,
                    d.item_brandname AS item_brandname ,
                    f.supcust_no AS supcust_no ,
                    f.sup_name AS supcust_name,
                    --不含税额
                    SUM
					(
						CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
							 WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
							 ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
					) AS not_tax_amt,max(b.sale_price) as source_price,
                --isnull(max(isnull(b.sale_price,0))* isnull(round(sum(a.pos_qty - a.pos_ret_qty + a.pos_send_qty),4),0),0) as source_amt,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=max(b.pro_code1)) as pro_code1,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=max(b.pro_code2)) as pro_code2,  
                    (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=max(b.pro_code3)) as pro_code3,  
                    (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=max(b.pro_code4)) as pro_code4,  
                    (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=max(b.pro_code5)) as pro_code5,  
                    (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=max(b.pro_code6)) as pro_code6        
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no
                    INNER JOIN t_bd_branch_area g with(nolock) on g.branch_clsno = e.branch_clsno             
                    LEFT JOIN t_bd_branch_mainsup m with(nolock) ON m.item_no = b.item_no AND m.branch_no = LEFT(a.branch_no,4) 
                    LEFT JOIN t_bd_supcust_info f with(nolock) ON ISNULL(m.supcust_no,b.main_supcust) = f.supcust_no AND f.supcust_flag = 'S'            
          {0}
          GROUP BY  a.branch_no ,
                    e.branch_name ,
                    a.item_no ,
                    b.item_name ,
                    b.purchase_tax,
                    b.item_subno ,
                    f.sale_way ,
                    b.item_clsno ,
                    c.item_clsname ,
                    d.item_brand ,
                    d.item_brandname ,
                    f.supcust_no ,
                    f.sup_name,
                    b.unit_no,
                    b.item_size,
                    f.sup_name,
                    g.branch_clsno,
                    g.branch_clsname
        ) b left join t_im_branch_stock as s with(nolock) on b.branch_no = left(s.branch_no,4) and s.item_no = b.item_no
            group by b.branch_clsno,b.branch_clsname,
                b.branch_no,b.branch_name,b.item_no,b.item_name,b.item_subno,
		        b.sale_way,b.item_clsno,b.item_clsname,b.item_brand,
		        b.item_brandname,b.supcust_no,b.supcust_name,
		        b.so_qty,b.so_amt,b.not_tax_amt,b.avg_cost_amt,b.not_cost_amt,b.avg_profit_amt,b.unit_no,b.item_size,
		        b.pro_code1,b.pro_code2,b.pro_code3,b.pro_code4,b.pro_code5,b.pro_code6 
                ,b.so_notsend_qty,b.so_notsend_amt,b.avg_notsend_profit_amt,b.send_qty,b.send_amt,s.avg_cost
        ) t   ";

            // Each predicate begins with " AND" so it can follow "WHERE 1=1". A key is used only
            // when present and non-blank after trimming, the same test GetParams applies.
            StringBuilder sqlCondition = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates are bound as the trimmed strings from GetParams, so SQL Server converts
                // them when comparing to oper_date. Both bounds are inclusive.
                sqlCondition.Append(" AND a.oper_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND a.oper_date <= @endDate");
            }

            // Written as LIKE because GetParams appends "%", giving a prefix match; for example
            // "01" matches every branch starting with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL lets a branch with no class be compared as an empty string instead of
                // dropping out through NULL.
                sqlCondition.Append(" AND ISNULL(g.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            // The brand_one_level_6bit setting is read again in GetParams. A value of "1" gives an
            // exact brand match; any other value gives a prefix match with "%" appended.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var oLevelStr = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (oLevelStr == "1")
                {
                    sqlCondition.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sqlCondition.Append(" AND b.item_brand LIKE @item_brand");
                }
            }

            // Stays LIKE even when GetParams extracts a bracketed code without a wildcard, which
            // then behaves as an equality test.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND f.supcust_no LIKE @supcust_no");
            }

            // "ALL" or blank skips the filter. Rows whose item_sup_flag is NULL are treated as
            // sale way 'A'.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                sqlCondition.Append(" AND ((a.item_sup_flag IS NULL AND 'A'=@sale_way) OR a.item_sup_flag = @sale_way)");
            }

            // The access filters use aliases "a" and "b", which name the daily-sum and item tables
            // inside the innermost query where {0} is placed. Their text is appended after the
            // user filters.
            String grantByBranchStr = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlCondition.Append(grantByBranchStr);

            String grantByClassStr = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlCondition.Append(grantByClassStr);

            String grantByBrandStr = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlCondition.Append(grantByBrandStr);

            // With no filters and empty access strings, {0} becomes empty and the inner query has
            // no WHERE clause.
            string cond = sqlCondition.Length > 0 ?
                         String.Format(" WHERE 1=1 {0}", sqlCondition.ToString()) : "";

            // The template goes through string.Format, so any literal brace added to the SQL must
            // be doubled or formatting throws. {1} becomes either t.supcust_name or the literal
            // '****'.
            string sql = string.Format(str, cond, (isSupVisible ? "t.supcust_name" : "'****'"));
            return sql;
        }

        /// <summary>
        /// Column list for the totals row. profit_rate is recomputed from summed profit and sales
        /// rather than by adding the row rates. source_price is summed like the other columns.
        /// </summary>
        protected override String GetSumSqlString()
        {
            String sqlSum = @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,sum(stock_qty) as stock_qty,sum(stock_amt) as stock_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(not_tax_amt) AS not_tax_amt,
                     SUM(source_price) AS source_price,SUM(source_amt) AS source_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate,    SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,
                     SUM(so_notsend_qty) AS so_notsend_qty,SUM(so_notsend_amt) AS so_notsend_amt,SUM(avg_notsend_profit_amt) AS avg_notsend_profit_amt,  SUM(not_cost_amt) AS not_cost_amt";
            return sqlSum;
        }

        /// <summary>
        /// Maps each report column to its total expression. These must stay consistent with
        /// GetSumSqlString. profit_rate is an EXPRESSIONSUM: rows with sales 100 and profit 20 plus
        /// sales 300 and profit 30 total 50/400 = 0.125, not the average of 0.2 and 0.1. Zero total
        /// sales yields 0.
        /// </summary>
        protected override Dictionary<String, SumExpression> GetSumDictionary()
        {
            Dictionary<String, SumExpression> dicArray = new Dictionary<string, SumExpression>();
            dicArray.Add("so_qty", new SumExpression("SUM(so_qty)"));
            dicArray.Add("so_amt", new SumExpression("SUM(so_amt)"));
            dicArray.Add("stock_qty", new SumExpression("SUM(stock_qty)"));
            dicArray.Add("stock_amt", new SumExpression("SUM(stock_amt)"));
            dicArray.Add("avg_cost_amt", new SumExpression("SUM(avg_cost_amt)"));
            dicArray.Add("avg_profit_amt", new SumExpression("SUM(avg_profit_amt)"));
            dicArray.Add("source_price", new SumExpression("SUM(source_price)"));
            dicArray.Add("source_amt", new SumExpression("SUM(source_amt)"));
            dicArray.Add("profit_rate", new SumExpression(SumType.EXPRESSIONSUM, "iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))"));
            dicArray.Add("so_notsend_qty", new SumExpression("SUM(so_notsend_qty)"));
            dicArray.Add("so_notsend_amt", new SumExpression("SUM(so_notsend_amt)"));
            dicArray.Add("avg_notsend_profit_amt", new SumExpression("SUM(avg_notsend_profit_amt)"));
            dicArray.Add("not_cost_amt", new SumExpression("SUM(not_cost_amt)"));
            dicArray.Add("send_qty", new SumExpression("SUM(send_qty)"));
            dicArray.Add("send_amt", new SumExpression("SUM(send_amt)"));


            return dicArray;
        }

        /// <summary>
        /// Builds one parameter for each predicate GetSqlString added, using the same key tests. A
        /// parameter added here without its predicate, or the reverse, causes an unused or
        /// undeclared @ name.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> reValue = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                reValue.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                reValue.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the LIKE predicate into a prefix match on branch number.
                reValue.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                reValue.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item number parameter is declared as VarChar with length 40, including the
                // appended "%", instead of leaving the type to be inferred.
                SqlParameter paraItemNo = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                paraItemNo.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                reValue.Add(paraItemNo);
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                reValue.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Must read the same setting as GetSqlString. The "=" predicate there receives the
                // value without "%", and the LIKE predicate receives it with "%".
                var oLevelStr = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (oLevelStr == "1")
                {
                    reValue.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    reValue.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcust_noStr = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with "[" and containing "]" is taken as "[code]text". Only the
                // code is passed, with no wildcard. For example, "[S01]Name" gives IndexOf(']') =
                // 4, so Substring(1, 3) = "S01". Any other value becomes a prefix pattern.
                if (supcust_noStr.IndexOf('[') == 0 && supcust_noStr.Contains('[') && supcust_noStr.Contains(']'))
                {
                    supcust_noStr = supcust_noStr.Substring(1, supcust_noStr.IndexOf(']') - 1);
                    reValue.Add(new SqlParameter("@supcust_no", supcust_noStr));
                }
                else
                {
                    reValue.Add(new SqlParameter("@supcust_no", supcust_noStr + "%"));
                }
            }

            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // Passed unchanged so it can be compared both with item_sup_flag and with the
                // literal 'A'.
                reValue.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return reValue;
        }

        /// <summary>
        /// Report rows are grouped by branch_no for the base class's group totals.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<String> ListField = new List<String>();
            ListField.Add("branch_no");
            return ListField;
        }
        /// <summary>
        /// Returns an empty list, adding no ordering fields beyond the default sort.
        /// </summary>
        protected override List<String> GetOrderByFields()
        {
            List<String> ListField = new List<String>();
            return ListField;
        }

        /// <summary>
        /// Rows are sorted by branch_no unless another sort is requested.
        /// </summary>
        protected override String GetDefaultSort()
        {
            return "branch_no";
        }

    }
}
