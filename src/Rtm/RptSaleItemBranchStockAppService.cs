/*
 * Builds the SQL, the total columns and the parameters for a per-item sales report drawn from
 * daily sales summaries, optionally with profit and current stock columns. It also reports whether
 * an operator's supplier view is restricted. GetSqlString assembles one SQL Server query with
 * three placeholders, for the WHERE clause, extra select columns and an extra join, and fills them
 * at the end. GetParams must supply every @name that GetSqlString emits under the same conditions,
 * and GetSumSqlString sums by the aliases that query produces. The saletotal_col_filter setting in
 * t_sys_system, read separately by the query and the totals, switches the profit and stock columns
 * on for both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleItemBranchStockAppService : BaseReportAppService<RptSaleAnalysisItemNoBranchDTO>
    {
        /// <summary>
        /// Used only to read the saletotal_col_filter row from t_sys_system.
        /// </summary>
        EvmetorRepository rep = new EvmetorRepository();
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //临时 供应商隐藏后，从商品资料里取主厂商
            var supName = " '****' as sup_name, ";
            // The supplier name defaults to the literal '****'. The real name from
            // dbo.fn_get_sup_name is selected only for branch 0000 or when BranchService returns
            // "1" for the current branch. The alias sup_name is the same either way.
            var branchBll = new BranchService();
            //主部门或者自动开启供应商
            if (currentBranchNo == "0000" || branchBll.GetIsSupVisible(currentBranchNo) == "1")
            {
                supName = " dbo.fn_get_sup_name(pc.supcust_no, 'S') as sup_name, ";
            }


            // Everything appended to sb becomes the format string for string.Format at the end.
            // Any literal { or } added to it would make that call throw. Only {0}, {1} and {2} are
            // placeholders.
            var sb = new StringBuilder();
            // Quantities net as sale minus return plus gift: sale 10, return 2 and gift 1 give
            // sum_qty 9, and with purchase_spec 3, large_qty is 3. Amounts net only sale minus
            // return. Tax is backed out of the net amount using the item's sale_tax, or 0.17 when
            // null: a net of 117 gives not_tax_amt 100 and tax_amt 17. Each non-aggregated column
            // must also appear in the GROUP BY.
            sb.Append(@"
                SELECT e.item_no,   
                b.item_name as item_name,
                round(sum(e.sale_qty),4) as sale_qty,   
                --(round(sum(e.sale_qty),4) + round(sum(e.giv_qty),4) - round(sum(e.ret_qty),4))as sale_qty,
                round(sum(e.sale_amt),4) as sale_amt,g.price,   
                round(sum(e.ret_qty),4) as ret_qty, 
                round(sum(e.ret_amt),4) as ret_amt,   
                round(sum(e.giv_qty),4) as giv_qty,   
                round(sum(e.giv_amt) ,4) as giv_amt,  
                round(sum(e.dct_amount),4) as pre_amt,
                round(sum(e.sale_qty)-sum(e.ret_qty) +sum(e.giv_qty),4) as sum_qty,
                round(sum(e.sale_qty)-sum(e.ret_qty) +sum(e.giv_qty),4)/b.purchase_spec AS large_qty,
                round(sum(e.sale_amt)-sum(e.ret_amt),4) as sum_amt,
                b.item_subno,   
                b.item_subname,   
                b.unit_no,   
                b.item_size,
                b.item_clsno as item_clsno,
                c.item_clsname,
                b.item_brand,
                (case 
				when b.sale_flag ='0' then '正常' 
				when b.sale_flag ='1' then '停售' 
				when b.sale_flag ='2' then '淘汰' 
				when b.sale_flag ='3' then '停购' 
				else '其他' end )as sale_flag ,
(case b.combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta,
                ib.item_brandname,
                round(sum(isnull((e.sale_amt - e.ret_amt)/(1 + isnull(b.sale_tax,0.17)),0)),4) as not_tax_amt,
                round(sum((e.sale_amt - e.ret_amt) - (isnull((e.sale_amt - e.ret_amt)/(1 + isnull(b.sale_tax,0.17)),0))),4) as tax_amt,
                pc.supcust_no as main_supcust, 
                " + supName + @" 
                ISNULL(b.sale_tax,0.17) sale_tax 
                {1}              
                FROM t_rm_daysum e with(nolock)
                ");
            // The inner join drops summary rows whose item has no t_bd_item_info record. The class
            // and brand restrictions and the item filters below are appended right after it, so
            // they extend this join's ON clause and must stay before the next join.
            sb.Append(" inner join t_bd_item_info b with(nolock) on e.item_no = b.item_no ");
            string strZhclsno = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(strZhclsno);
            string strZhbrand = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(strZhbrand);



            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            // Uses = or LIKE according to brand_one_level_6bit, matching how GetParams shapes
            // @item_brand from the same setting: the exact value, or the value plus %.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var brandsingle = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandsingle == "1")
                {
                    sb.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND b.item_brand LIKE @item_brand");
                }
                
            }
            // The parameter carries no wildcard, so this LIKE matches the status code exactly
            // unless the value itself contains % or _.
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.combine_sta LIKE @combine_sta");
            }
            
            
            
            // The store-class filter extends this join's ON clause. ISNULL turns a missing class
            // into '', which never matches a non-empty prefix pattern, so stores without a class
            // are dropped when this filter is used.
            sb.Append(" inner join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no = e.branch_no ");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }
            // Store price and main supplier come from the store named by the first four characters
            // of the summary's branch_no. Only suppliers flagged 'S' join as sup. Rows are not
            // grouped by store but are grouped by pc.supcust_no, so an item appears once per
            // distinct main supplier among the matched stores.
            sb.Append(@" left join t_bd_item_cls c on c.item_clsno = b.item_clsno
                left join t_bd_item_brand ib on ib.item_brand = b.item_brand
                left join t_bd_item_info g on g.item_no=e.item_no

                --left join t_bd_branch_mainsup m on m.item_no = g.item_no and m.branch_no = left(e.branch_no,4)
                --left join t_bd_supcust_info sup on sup.supcust_no = isnull(m.supcust_no,g.main_supcust)

				LEFT JOIN t_pc_branch_price pc  with(nolock) ON g.item_no=pc.item_no AND pc.branch_no=LEFT(e.branch_no, 4) 
				LEFT JOIN t_bd_supcust_info sup  with(nolock) ON sup.supcust_no=pc.supcust_no AND sup.supcust_flag='S'

                {2}
                {0}
                GROUP BY b.sale_flag,b.combine_sta,e.item_no, b.item_name,b.item_subno,b.item_subname,b.unit_no,b.item_size,b.item_clsno,c.item_clsname,b.item_brand,ib.item_brandname,ISNULL(b.sale_tax,0.17),g.price,b.purchase_spec,pc.supcust_no ");

            // sbWhere collects the WHERE conditions. sbLef collects the same store restriction,
            // phrased for the t_im_branch_stock subqueries.
            var sbWhere = new StringBuilder();
            var sbLef = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND e.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND e.oper_date <= @endDate");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND e.branch_no LIKE @branch_no");
                // @branch_no_left is the entered store number without %, compared with the first
                // four characters of each stock row's branch.
                sbLef.Append("  and    left(branch_no,4) =@branch_no_left "); 
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Falls back to the item's main_supcust when no 'S' supplier row joined for that
                // store.
                sbWhere.Append(" AND isnull(sup.supcust_no,g.main_supcust) LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Also matches barcodes: with 0123% an item is kept when its number or any of its
                // barcodes starts with 0123.
                sbWhere.Append(" AND (e.item_no LIKE @item_no OR e.item_no in(select item_no from t_bd_item_barcode where item_barcode like @item_no ))");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND g.item_name LIKE @item_name");
            }

            // The store restriction text joins the WHERE conditions and, like them, ends up inside
            // the formatted string.
            string strZhbranch = GrantByBranch("e", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(strZhbranch);

            var hasColumn = rep.t_sys_system.Any(p => p.sys_var_id == "saletotal_col_filter" && p.sys_var_value == "1");
            // avg_rate divides profit (avg_profit_amt plus kb_amt2) by so_amt plus pos_amt minus
            // pos_ret_amt, and returns 0 instead of dividing when that base is 0: profit 20 on a
            // base of 100 gives 0.2. stock and stock_amount are correlated subqueries per item
            // over the stock table, narrowed to one store only when a store filter was given.
            var selectStockStr = hasColumn ?
               @"
            ,isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
            CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
            isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)), 0)  END AS avg_rate,          
          stock=(SELECT SUM(stock_qty ) FROM t_im_branch_stock with(nolock) WHERE  1=1 and item_no=e.item_no " + sbLef.ToString() + @"),            
             stock_amount=(SELECT SUM(stock_qty*y.price ) FROM t_im_branch_stock x left join t_bd_item_info y on x.item_no=y.item_no
             WHERE  1=1 and x.item_no=e.item_no   " + sbLef.ToString() + ")" : "";
            // Joins the stock-flow summary on the same item, the same four-character store prefix
            // and the same business date as the sales row, which supplies the A columns above.
            var othertable = hasColumn ? @"
            left join t_da_jxc_daysum A with(nolock)    on A.item_no=b.item_no and A.branch_no=left(e.branch_no,4) and e.oper_date=A.oper_date " : "";
            // With no condition added, {0} becomes empty and the query has no WHERE clause at all.
            var sWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // When the setting is off, {1} and {2} become empty, leaving only the basic sales
            // columns and joins.
            var sql = string.Format(sb.ToString(), sWhere, selectStockStr, othertable);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Reads the setting again, independently of GetSqlString. The extra sums name
            // avg_profit_amt, stock and stock_amount, which exist only when the query was built
            // with the setting on. avg_rate is not totalled.
            var hasColumn = rep.t_sys_system.Any(p => p.sys_var_id == "saletotal_col_filter" && p.sys_var_value == "1");
            if (hasColumn)
            {
                return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                                 SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                                 SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                                 SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,SUM(large_qty) as large_qty
                                ,SUM(avg_profit_amt) AS avg_profit_amt
                                ,SUM(stock) AS stock,SUM(stock_amount) AS stock_amount";
                                 
            }
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,
                     SUM(sum_amt) AS sum_amt,SUM(large_qty) as large_qty";
        }

        /// <summary>
        /// Every parameter here pairs with text that GetSqlString adds under the same condition.
        /// Adding one without the other leaves an undeclared or unused parameter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates are passed as the trimmed string, without parsing here.
                sqlParams.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Two parameters come from one entry: a prefix pattern for the summary rows and
                // the bare value for the four-character stock comparison.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
                sqlParams.Add(new SqlParameter("@branch_no_left", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var brandsingle = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandsingle == "1")
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Substring match on the item name, for example %milk%.
                sqlParams.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            // Runs last, so it sees every parameter added above.
            FilterExactQueryFields(conditions, sqlParams);
            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }
        /// <summary>
        /// 是否供应商查看机制控制
        /// </summary>
        /// <param name="CurrentOperId"></param>
        /// <returns></returns>
        public string SupGrantFlag(string CurrentOperId)
        {
            // Starts at "0" and is replaced by the operator's stored flag when the operator
            // exists, so an unknown operator id yields "0".
            var sup_grant_flag = "0";
            var objOper = this.Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (objOper != null)
            {
                sup_grant_flag = objOper.sup_grant_flag;
            }
            // Runs after the lookup, so this id always gets "0" whatever flag is stored for it.
            if (CurrentOperId == "1001")
            {
                //admin账户不控制
                sup_grant_flag = "0";
            }
            return sup_grant_flag;
        }


        /// <summary>
        /// 库存
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public List<BranchStock> GetItemStock(string itemNo)
        {
            // Delegates to POItemService and returns its list unchanged.
            var poBLL = new POItemService();

            var list= poBLL.GetItemStock(itemNo);

            return list;
        }
    }
}
