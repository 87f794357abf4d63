/*
 * Builds the SQL for a per-branch, per-item report of sales quantity, amount, cost and gross
 * profit. It only covers stock-flow rows whose voucher number appears as a flow number in a
 * payment-flow row whose memo contains a fixed marker. GetSqlString fills a {0} placeholder in a
 * two-level aggregate query with a WHERE clause built from the conditions dictionary and the grant
 * helpers. GetParams builds the SqlParameter list from the same keys with the same blank tests, so
 * each @name written by one must be supplied by the other. GetSumSqlString gives totals over the
 * produced columns, and GetDefaultSort gives the sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// 微信商城：商品销售和毛利分析服务 ＝》 微信订单版
    /// </summary>
    public  class RptProfitAnalysisWItemAppService : BaseReportAppService<RptProfitAnalysisWItemDTO>
    {
        /// <summary>
        /// 获取sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //供应商是否可见
            var supcust_name_ = " '****' as supcust_name, ";
            //供应商是否可见
            BranchService branchService = new BranchService();
            // The supplier name is masked as '****' unless the branch is "0000" or the branch
            // service returns "1"; the || short-circuits, so for "0000" GetIsSupVisible is never
            // called.
            if (currentBranchNo == "0000" || branchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                supcust_name_ = "b.supcust_name as supcust_name, ";
            }
            // The inner query groups flow rows by branch, item, supplier, row sale_way, cost_price
            // and sup_ly_rate, and signs each row by a.sale_way. 'A' adds, 'B' subtracts, and 'C'
            // adds to so_qty/so_amt but subtracts in the notsend totals and also feeds
            // send_qty/send_amt. Other codes add 0. For example, rows A(qty 10, amt 100), B(2, 20)
            // and C(1, 10) give so_qty 9, so_amt 90, so_notsend_qty 7, so_notsend_amt 70, send_qty
            // 1 and send_amt 10. Because string.Format is applied at the end, any literal brace
            // added to this text must be doubled.
            string sqlString = @"
							SELECT 
								b.branch_clsno,b.branch_clsname,
								b.branch_no,b.branch_name,b.item_no,b.item_name,b.item_subno,
								b.sale_way,b.item_clsno,b.item_clsname,b.item_brand,
								b.item_brandname,b.supcust_no,
								" + supcust_name_ + @"
								b.unit_no,b.item_size,
								b.so_qty,b.so_amt,
								b.so_notsend_qty ,--不含赠送销售数量
								b.so_notsend_amt ,--不含赠送销售金额
								b.send_qty ,--不含赠送销售金额
								b.send_amt, --不含赠送销售金额  

								--销售均价
								avg_sale_price= CASE b.so_qty WHEN 0 THEN 0 ELSE  b.so_amt/b.so_qty end,
								--成本均价
								avg_cost_price= CASE b.so_qty WHEN 0 THEN 0 ELSE  SUM(b.so_qty * isnull(b.cost_price,0))/b.so_qty end ,

								--毛利率
								profit_rate = (CASE b.so_amt WHEN 0 THEN 0 ELSE 
								SUM(
									CASE WHEN ISNULL(b.sup_ly_rate,0)=0 AND b.item_sup_flag='C' THEN 0
										 ELSE (b.so_amt - ( b.so_qty * isnull(b.cost_price,0))) END
								) / b.so_amt END),

								--不含赠送的毛利率
								notsend_profit_rate = (CASE b.so_notsend_amt WHEN 0 THEN 0 ELSE SUM(b.so_notsend_amt - ( b.so_notsend_qty ) * isnull(b.cost_price,0)) / b.so_notsend_amt END),

								--销售成本
								SUM(b.so_qty * isnull(b.cost_price,0)) AS avg_cost_amt ,
								--不含税成本金额
								SUM(b.so_qty * isnull(b.cost_price,0))/(1+isnull(b.purchase_tax,0)) AS not_cost_amt ,
	
								--毛利
								SUM(
									CASE WHEN ISNULL(b.sup_ly_rate,0)=0 AND b.item_sup_flag='C' THEN 0
										 ELSE (b.so_amt - ( b.so_qty * isnull(b.cost_price,0))) END
								) AS avg_profit_amt,

								 --不含赠送的毛利   
								SUM(b.so_notsend_amt - ( b.so_notsend_qty ) * isnull(b.cost_price,0)) AS avg_notsend_profit_amt  , 

								 --不含税额
								SUM
								(
									CASE WHEN ISNULL(b.purchase_tax,0)<=0 THEN ROUND(b.so_amt/2,4)
										 WHEN ISNULL(b.purchase_tax,0)<=0 THEN ROUND(ISNULL(b.so_amt/(1 + b.purchase_tax),0),4)
										 ELSE ROUND(ISNULL(b.so_amt/(1 + b.purchase_tax),0),4) END
								) AS not_tax_amt,

								--参考原价
								isnull(max(b.source_price),0) as source_price,
								--原价金额
								isnull(max(b.source_price),0)*b.so_qty as source_amt

							FROM (
								select 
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
									f.sale_way as item_sup_flag,

									sum(
									(case ISNULL(a.sale_way, 'A') 
										when 'A' then a.real_qty
										when 'B' then -(a.real_qty) 
										when 'C' then a.real_qty 
										else 0
									end)) as so_qty,

									sum(
									(case ISNULL(a.sale_way, 'A')
										when 'A' then a.sheet_amt 
										when 'B' then -(a.sheet_amt) 
										when 'C' then a.sheet_amt 
										else 0
									end)) as so_amt,

									--不含赠送销售数量
									sum(
									(case ISNULL(a.sale_way, 'A') 
										when 'A' then a.real_qty 
										when 'B' then -(a.real_qty) 
										when 'C' then -(a.real_qty)
										else 0
									end)) AS so_notsend_qty ,

									--不含赠送销售金额
									sum(
									(case ISNULL(a.sale_way, 'A')
										when 'A' then a.sheet_amt 
										when 'B' then -(a.sheet_amt) 
										when 'C' then -(a.sheet_amt)
										else 0
									end)) AS so_notsend_amt ,

									--赠送数量
									sum((case ISNULL(a.sale_way, 'A') when 'C' then a.real_qty else 0 end)) AS send_qty ,

									--赠送金额
									sum((case ISNULL(a.sale_way, 'A') when 'C' then a.sheet_amt else 0 end)) AS send_amt ,    

									max(b.sale_price) as source_price,
									b.purchase_tax,
									a.cost_price,
    
									b.item_clsno AS item_clsno ,
									c.item_clsname AS item_clsname ,
									d.item_brand AS item_brand ,
									d.item_brandname AS item_brandname ,
									f.supcust_no AS supcust_no ,
									f.sup_name AS supcust_name,
									a.sup_ly_rate,

									(select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=max(b.pro_code1)) as pro_code1,
									(select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=max(b.pro_code2)) as pro_code2,  
									(select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=max(b.pro_code3)) as pro_code3,  
									(select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=max(b.pro_code4)) as pro_code4,  
									(select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=max(b.pro_code5)) as pro_code5,  
									(select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=max(b.pro_code6)) as pro_code6  
								from 
								(
									select * from t_im_flow with(nolock)  where voucher_no in
									(select flow_no from t_rm_payflow w with(nolock)  where w.memo like '%微商城微订单%')
								)as a
									INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.real_qty <>0)
									INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
									INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
									INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no
									INNER JOIN t_bd_branch_area g with(nolock) on g.branch_clsno = e.branch_clsno   
		
									LEFT JOIN t_pc_branch_price m  with(nolock) ON m.item_no=b.item_no AND m.branch_no=LEFT(a.branch_no, 4) 
									LEFT JOIN t_bd_supcust_info f with(nolock) ON ISNULL(m.supcust_no,b.main_supcust) = f.supcust_no AND f.supcust_flag = 'S'    
									{0} 
								GROUP BY  a.branch_no ,
										  e.branch_name ,a.item_no ,b.item_name ,b.purchase_tax,
										  b.item_subno ,a.sale_way ,f.sale_way ,
										  b.item_clsno ,c.item_clsname ,d.item_brand ,d.item_brandname ,
										  f.supcust_no ,f.sup_name,b.unit_no,b.item_size,f.sup_name,
										  g.branch_clsno,g.branch_clsname,a.cost_price,a.sup_ly_rate
							) as b
							--LEFT JOIN t_im_branch_stock as s with(nolock) on left(b.branch_no,4) = left(s.branch_no,4) and s.item_no = b.item_no
							group by b.branch_clsno,b.branch_clsname,
									 b.branch_no,b.branch_name,b.item_no,b.item_name,b.item_subno,
									 b.sale_way,b.item_clsno,b.item_clsname,b.item_brand,
									 b.item_brandname,b.supcust_no,b.supcust_name,
									 b.so_qty,b.so_amt,b.unit_no,b.item_size,
									 b.pro_code1,b.pro_code2,b.pro_code3,b.pro_code4,b.pro_code5,b.pro_code6 ,
									 b.so_notsend_qty,b.so_notsend_amt,b.send_qty,b.send_amt,b.purchase_tax 
							";
            // Collects " AND ..." fragments; a filter is added only when its key exists and its
            // value is non-blank after Trim, the same test GetParams uses.
            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin filter is inclusive; its parameter is a full DateTime, so it compares
                // against the time part of oper_date too.
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The end filter is inclusive; GetParams moves the bound to 23:59:59 of that day
                // or to the supplied time.
                sb.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This is a prefix match because GetParams appends "%"; a value "01" matches
                // branch "0101".
                sb.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a missing class into '' so the LIKE compares against a string
                // rather than NULL.
                sb.Append(" AND ISNULL(g.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the item code; the parameter carries a trailing "%".
                sb.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Prefix match on the item class code, for example "01" matches any class
                // beginning with "01".
                sb.Append(" AND b.item_clsno LIKE @item_clsno");

            }



            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The system setting brand_one_level_6bit, with a default of "0", picks exact or
                // prefix matching. GetParams reads the same setting so that the operator and the
                // pattern agree.
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit","0",true);
                if (brand_one_level_6bit == "1")
                {
                    // With the setting "1", brands compare by equality and the parameter gets no
                    // "%".
                    sb.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    // Otherwise it is a prefix LIKE, and the parameter ends in "%".
                    sb.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The same supplier expression used in the join to f is used here: the branch
                // price supplier when present, else the item's main supplier.
                sb.Append(" AND ISNULL(m.supcust_no,b.main_supcust) LIKE @supcust_no");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL") //经营方式
            {
                // A blank value or "ALL" skips this filter. A NULL supplier sale_way is treated as
                // 'A', matching the ISNULL(f.sale_way,'A') used for the displayed label.
                sb.Append(" AND ((f.sale_way IS NULL AND 'A'=@sale_way) OR f.sale_way = @sale_way)");
            }
            //增加调用公共的校验方法：按特性，调出分店，分类，品牌的是否有权限

            //按特性过滤分店
            string branchSql = GrantByBranch("a", "branch_no", conditions, 
                currentOperId, 
                currentBranchNo, 
                currentBranchTradeType, 
                isAreaLogin, 
                currentAreaNo);
            // The grant helper output is appended as-is with no separator added here, so it
            // becomes part of the same WHERE clause as the user filters. The helper is given alias
            // "a" because the filter sits inside the inner query.
            sb.Append(branchSql);

            //按商品分类过滤分类 
            string classSql = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Class permission uses alias "b", the item info table in the inner query.
            sb.Append(classSql);

            //按品牌过滤分类 
            string brandSql = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Brand permission also uses the item info alias "b".
            sb.Append(brandSql);

            // With no fragments there is no WHERE at all; otherwise "1=1" lets every fragment
            // begin with AND.
            string where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            // The clause lands at {0}, after the joins of the inner query, so it can only name the
            // inner aliases a, b, c, d, e, g, m and f.
            string sql = string.Format(sqlString, where);
            return sql;
        }

        /// <summary>
        /// 求和Sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals are over the main query's output aliases. profit_rate is recomputed as summed
            // profit over summed amount rather than by adding row rates. For rows with amount
            // 100/profit 20 and 300/profit 30 it gives 50/400 = 0.125, and it gives 0 when the
            // total amount is 0.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate, SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,
                     SUM(so_notsend_qty) AS so_notsend_qty,SUM(so_notsend_amt) AS so_notsend_amt,SUM(avg_notsend_profit_amt) AS avg_notsend_profit_amt,  SUM(not_cost_amt) AS not_cost_amt";

        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by branch code when no other sort is chosen.
            return "branch_no";
        }

        /// <summary>
        /// 获取Params
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each branch below mirrors a filter in GetSqlString; a parameter added without its
            // placeholder, or the reverse, would break the query.
            List<SqlParameter> parameterList = new List<SqlParameter>();

            DateTime? date;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value is non-blank but converts to null, the lower bound falls back to
                // 1900-01-01 00:00.
                date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                    beginDate = date.Value;
                parameterList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                date = conditions["endDate"].ToObject<DateTime?>();
                // A null converted end date leaves the bound at 9999-01-01, so there is no upper
                // limit in practice.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // For a date of today or later, when a time is supplied, that time replaces
                    // the end of day.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the bound is the last second of that day, for example the 5th
                        // at 00:00 becomes the 5th at 23:59:59.
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameterList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus "%" makes the LIKE a prefix match.
                parameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Prefix pattern for the branch class code.
                parameterList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix pattern for the item code.
                parameterList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Prefix pattern for the item class code.
                parameterList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit","0",true);
                if (brand_one_level_6bit == "1")
                {
                    // This is an exact value, to pair with the "=" chosen in GetSqlString.
                    parameterList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    // A prefix pattern pairs with the LIKE chosen in GetSqlString.
                    parameterList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value beginning with '[' and containing ']' is treated as a bracketed code.
                if (supcust_no.IndexOf('[') == 0
                           && supcust_no.Contains('[')
                           && supcust_no.Contains(']')
                   )
                {
                    // Takes the text between the leading '[' and the first ']'; "[S01]Name" gives
                    // "S01", and "[]" gives an empty string. No "%" is added, so the LIKE matches
                    // only that code unless it contains wildcard characters.
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    parameterList.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    // A plain value becomes a prefix pattern, so "S0" matches every supplier code
                    // starting with "S0".
                    parameterList.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL") //经营方式
            {
                // sale_way is passed exactly, and the same parameter is compared in both arms of
                // the OR in the filter.
                parameterList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }

            // The list holds only the parameters whose filters were appended, so an empty
            // condition set returns an empty list.
            return parameterList;
        }
    }
}
