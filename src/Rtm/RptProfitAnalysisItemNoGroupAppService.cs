/*
 * Builds the SQL text, its parameter list, a totals expression and a default sort column for a
 * sales profit report with one row per branch and item, each handed to the BaseReportAppService
 * base through an override. GetSqlString and GetParams test the same condition keys in the same
 * way, so every @name written into the WHERE clause has a matching parameter. A change to one must
 * be mirrored in the other, including the brand_one_level_6bit setting that both read. The inner
 * query aggregates t_da_jxc_daysum rows, the middle query joins current branch stock, and the
 * outer query adds per-row prices and rates.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisItemNoGroupAppService : BaseReportAppService<RptProfitAnalysisItemDTO>
    {
        /// <summary>
        /// Returns the full report query. Filters and permission fragments go into placeholder {0}
        /// of the inner query, and the supplier-name expression goes into {1} of the outer select.
        /// The middle query left-joins t_im_branch_stock rows whose first four branch_no characters
        /// equal the report branch, summing stock_qty per distinct s.avg_cost. Items with no stock
        /// row get NULL stock values. The inner query maps item_sup_flag A, C and F to three
        /// sale-way labels and any other flag to a fourth, with NULL treated as A.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names are shown when the current branch number is "0000" or BranchService
            // returns "1" for it; otherwise the outer query returns the literal '****' as
            // supcust_name.
            bool canShowSupplier = false;//是否允许显示供应商
            BranchService srv = new BranchService();
            if (currentBranchNo == "0000" || srv.GetIsSupVisible(currentBranchNo) == "1")
            {
                canShowSupplier = true;
            }
            // so_qty is sales minus returns plus gift quantity, while so_amt is sales minus
            // returns, so gifts raise quantity and cost but not revenue. For example, 10 sold, 2
            // returned and 2 gifted with amounts 100 and 20 gives so_qty 10, so_amt 80 and
            // avg_sale_price 8. not_cost_amt divides cost by 1 plus purchase_tax (NULL as 0), so
            // 113 at 0.13 gives 100. avg_profit_amt counts 0 for rows with item_sup_flag 'C' and a
            // zero or NULL sup_ly_rate; avg_notsend_profit_amt does not apply that rule.
            string sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_no,t.item_name,t.item_subno,
t.sale_way,t.item_clsno,t.item_clsname,t.item_brand,
t.item_brandname,t.supcust_no,supcust_name={1},t.unit_no,t.item_size,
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
t.pro_code1,t.pro_code2,t.pro_code3,t.pro_code4,t.pro_code5,t.pro_code6,t.stock_qty ,t.avg_cost,t.stock_amt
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
		sum(s.stock_qty) as stock_qty,s.avg_cost,sum(s.stock_qty) * s.avg_cost as stock_amt
	from (
        SELECT    
                    g.branch_clsno,
                    g.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,
                    a.item_no AS item_no ,
                    b.item_name AS item_name ,
                    b.item_subno AS item_subno ,
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS sale_way ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
 SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price)/(1+isnull(b.purchase_tax,0)) AS not_cost_amt ,
                   ---- SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt ,    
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
                    b.main_supcust AS supcust_no ,
                    b.unit_no AS unit_no,
                    b.item_size AS item_size,    
                    f.sup_name AS supcust_name,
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
                    INNER JOIN t_bd_supcust_info f with(nolock) ON b.main_supcust = f.supcust_no AND f.supcust_flag = 'S'
                    INNER JOIN t_bd_branch_area g with(nolock) on g.branch_clsno = e.branch_clsno             
          {0}
          GROUP BY  a.branch_no ,
                    e.branch_name ,
                    a.item_no ,
                    b.item_name ,
                      b.purchase_tax,
                    b.item_subno ,
                    b.item_sup_flag ,
                    b.item_clsno ,
                    c.item_clsname ,
                    d.item_brand ,
                    d.item_brandname ,
                    b.main_supcust ,
                    f.sup_name,
                    b.unit_no,
                    b.item_size,
                    g.branch_clsno,
                    g.branch_clsname
        ) b left join t_im_branch_stock as s with(nolock) on b.branch_no = left(s.branch_no,4) and s.item_no = b.item_no
            group by b.branch_clsno,b.branch_clsname,b.branch_no,b.branch_name,b.item_no,b.item_name,b.item_subno,
		        b.sale_way,b.item_clsno,b.item_clsname,b.item_brand,
		        b.item_brandname,b.supcust_no,b.supcust_name,
		        b.so_qty,b.so_amt,b.avg_cost_amt,b.avg_profit_amt,b.not_cost_amt,b.unit_no,b.item_size,
		        b.pro_code1,b.pro_code2,b.pro_code3,b.pro_code4,b.pro_code5,b.pro_code6 
                ,b.so_notsend_qty,b.so_notsend_amt,b.avg_notsend_profit_amt,b.send_qty,b.send_amt,s.avg_cost
        ) t   ";
            // Each filter appends an AND clause against inner-query aliases: a is t_da_jxc_daysum,
            // b is t_bd_item_info, e is branch info and g is branch area. A key that is absent, or
            // whose value trims to empty, adds nothing.
            StringBuilder whereStr = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive, and they are bound as the trimmed strings
                // supplied in GetParams.
                whereStr.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the value, so "01" matches every branch number starting
                // with 01.
                whereStr.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND ISNULL(g.branch_clsno,'') LIKE @branch_clsno");//合并查询 激活门店默认门店分类代码为空
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // This compares b.item_no from t_bd_item_info; its parameter is the only one given
                // an explicit VarChar type.
                whereStr.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //品牌是否显示为一级代码
                string brandVis = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                // A setting of "1" switches the brand filter to an exact match, and any other
                // value keeps the prefix LIKE. GetParams reads the same setting to decide whether
                // to append %, so both reads must see the same value.
                if (brandVis == "1")
                {
                    whereStr.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    whereStr.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // GetParams binds either an exact code taken from a "[code]" prefix or a prefix
                // pattern, and both go through this single LIKE.
                whereStr.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            // An empty value or "ALL" skips the sale-way filter.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) &&
                conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // A NULL item_sup_flag counts as 'A', matching how the inner query labels NULL
                // flags.
                whereStr.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }

            //添加权限方式
            string byBranchWhereStr = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Permission fragments from the base class are appended after the user filters. The
            // aliases passed in tie them to a.branch_no, b.item_clsno and b.item_brand of the
            // inner query, so renaming those aliases in the SQL requires changing these arguments.
            whereStr.Append(byBranchWhereStr);
            string byClassWhereStr = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereStr.Append(byClassWhereStr);
            string byBrandWhereStr = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereStr.Append(byBrandWhereStr);
            // The 1=1 lets every fragment begin with AND. WHERE is emitted only when at least one
            // filter or permission fragment is non-empty.
            string newWhereStr = whereStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereStr.ToString().ToString()) : "";
            // Fills {0} with the WHERE clause and {1} with either the real column or the quoted
            // literal '****'. The SQL text must contain no other braces, or string.Format would
            // throw.
            string retSql = string.Format(sql, newWhereStr, canShowSupplier ? "t.supcust_name" : "'****'");
            return retSql;
        }

        /// <summary>
        /// Totals are taken over the outer query's columns. profit_rate is recomputed from the
        /// summed amounts rather than adding row rates: rows of 100 sales with 20 profit and 300
        /// sales with 30 profit total 50 / 400 = 0.125, not 0.2 + 0.1. Per-row prices and
        /// notsend_profit_rate get no total here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,sum(stock_qty) as stock_qty, sum(stock_amt) as stock_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate, SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,
                     SUM(so_notsend_qty) AS so_notsend_qty,SUM(so_notsend_amt) AS so_notsend_amt,SUM(avg_notsend_profit_amt) AS avg_notsend_profit_amt,  SUM(not_cost_amt) AS not_cost_amt";
        }

        /// <summary>
        /// Builds one parameter for each filter that GetSqlString turns on, using the same keys and
        /// emptiness tests. Prefix filters get a trailing % here rather than in the SQL.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // item_no alone is bound with an explicit VarChar type of size 40; the other
                // parameters take their type from the string value.
                SqlParameter param = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                param.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                paramList.Add(param);
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brandVis = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandVis == "1")
                {
                    paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supno = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is read as "[code]...", and the
                // text between the brackets is bound without %. For example, "[S001]Name" binds
                // "S001" for an exact LIKE, while "S0" binds as the prefix "S0%".
                if (supno.IndexOf('[') == 0 && supno.Contains('[') && supno.Contains(']'))
                {
                    supno = supno.Substring(1, supno.IndexOf(']') - 1);
                    paramList.Add(new SqlParameter("@supcust_no", supno));
                }
                else
                {
                    paramList.Add(new SqlParameter("@supcust_no", supno + "%"));
                }
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) &&
                conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // The value is bound as given, for example C, and compared directly with
                // item_sup_flag.
                paramList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return paramList;
        }

        /// <summary>
        /// Default ordering uses the outer query's branch_no column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
