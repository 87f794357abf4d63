/*
 * Builds and runs the stock-by-category summary report. GetSqlString picks one of three SELECT
 * templates by category level. It writes the operator's stock-viewing rights and login mode into
 * them as literals. It then fills the template's {0} placeholder with filters from the request
 * conditions, the branch grant and the price-data grant. GetParams tests the same condition keys
 * and supplies a value for each @-placeholder GetSqlString wrote, so the two must change together.
 * Query joins both, appends the default sort and maps the rows to RptStockQueryForClsDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 库存查询分类汇总AppService
    /// </summary>
    public class RptStockQueryForClsAppService : BasePhoneReportAppService<RptStockQueryForClsDTO>
    {
        #region 【根据查询条件获取查询数据，导出excel】
        /// <summary>
        /// The stock_qty expression is chosen in SQL. Operator '1001' always gets the plain sum.
        /// With an area login, quantities count only when the stock-viewing right is '1'.
        /// Otherwise, rows whose first four branch_no characters equal the current branch follow
        /// the stock right, and all other rows follow the other-stock right; a right of '0' adds 0
        /// for that row.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Stays empty when clsno_type matches none of the three levels; Query then throws on
            // the empty string.
            string sql = "";
            // Becomes a quoted literal compared inside the SQL CASE, so it must be exactly "1" or
            // "0".
            string area_login = isAreaLogin ? "1" : "0";
            // These values are pasted into quoted SQL literals, so single quotes are doubled to
            // keep each value inside its literal; null becomes an empty string.
            string safeOperId = (currentOperId ?? "").Replace("'", "''");
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
            // Supplies the two right checks below for the current operator.
            var opergrantSrv = new OperGrantService();
            //查看库存数量权限
            var sRight_12100060_3 = opergrantSrv.HasStockRight(currentOperId);
            //查看其它库存数量
            var sRight_12100070_3 = opergrantSrv.HasOtherStockRight(currentOperId);
            // Each right becomes a '1' or '0' literal for the SQL CASE; the CASE has no other
            // branch, so any other value would yield NULL.
            var sRight_1 = sRight_12100060_3 ? "1" : "0";
            var sRight_2 = sRight_12100070_3 ? "1" : "0";
            // The key must be present, because the dictionary indexer throws when it is missing.
            var clsnoType = conditions["clsno_type"] != null ? conditions["clsno_type"].ToString() : "";
            #region SQL语句
            // Top level: class rows are joined on the first 2 characters of item_clsno and kept
            // only when cls_parent is empty. The template goes through string.Format later, so any
            // literal brace added to it must be doubled.
            if (clsnoType == "Large")
            {
                // bc matches the exact branch among trade types 5 and 6 and supplies branch_clsno
                // for the filter. info is joined by prefix (s.branch_no LIKE branch_no + '%') over
                // branches whose type is not 5.
                sql = @" 
                        SELECT
                        item_clsno = c.item_clsno,                         
                        item_clsname = c.item_clsname,
                        stock_qty = 
                        case when '" + safeOperId + @"' <> '1001' 
                        then
                            case '" + area_login + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then	   --库存数量(1001和操作员)             
		                        sum(
			                        case '" + sRight_1 + @"'  
				                        when '1' 
				                        then s.stock_qty 
				                        when '0' then 0 
			                        end )                         
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then      --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(case 
			                        when left(s.branch_no,4) = '" + safeBranchNo + @"'
			                        then  
				                        case '" + sRight_1 + @"'  
					                        when '1' then s.stock_qty 
					                        when '0' then 0 
				                        end 
			                        else   
				                        case '" + sRight_2 + @"' 
					                        when '1' then s.stock_qty 
					                        when '0' then 0 
				                        end 
			                        end)
                            end
                        else sum(s.stock_qty)
                        end, 
                        stock_amt = SUM(s.stock_qty*s.avg_cost)  
                         FROM t_im_branch_stock s with(nolock) 
                        INNER JOIN t_bd_item_info i with(nolock) ON i.item_no = s.item_no AND i.item_stock = '1'
                        INNER JOIN (select rtrim(ltrim(branch_no)) as branch_no,branch_header,trade_type,branch_clsno,branch_name from t_bd_branch_info with(nolock) where trade_type <> '5' ) info ON  s.branch_no like info.branch_no+'%'  
                        INNER JOIN (select rtrim(ltrim(branch_no)) as branch_no,branch_clsno,branch_name from t_bd_branch_info with(nolock) where (trade_type = '5' OR trade_type = '6') ) bc ON s.branch_no = bc.branch_no   
                        LEFT JOIN ( 
                                        SELECT branch_no,
			                        isnull(tr1.comb_item_no,t_rm_tend_luggage_info.item_no) as item_no,  
			                        SUM((limit_qty-ISNULL(real_qty,0))*isnull(tr1.item_qty,1)) AS jcstock_qty
		                        FROM t_rm_tend_luggage_info with(nolock)
		                        left join 
                                        (select comb_item_no,tc.item_no,tc.item_qty from t_bd_item_info ti with(nolock) join t_bd_item_combsplit tc with(nolock) on ti.item_no=tc.comb_item_no where ti.combine_sta='4') as tr1
                                        on t_rm_tend_luggage_info.item_no=tr1.item_no 
		                        WHERE stock_flag='1' and sell_way='A'
		                        GROUP BY branch_no,t_rm_tend_luggage_info.item_no,tr1.comb_item_no
                                    ) jc ON jc.branch_no = s.branch_no AND jc.item_no = s.item_no                   
                        LEFT JOIN t_bd_item_cls c with(nolock) ON  c.item_clsno =LEFT(i.item_clsno,2)
                        LEFT JOIN t_bd_item_brand b with(nolock) ON b.item_brand = i.item_brand   
                        WHERE 1=1 AND i.sale_flag <> 2 and 	isnull(c.cls_parent,'')='' {0} 
                        GROUP BY c.item_clsno,c.item_clsname  
                ";
            }
            else if (clsnoType == "Middle")
            {
                // Middle level: class is matched on the first 4 characters, with a 2-character
                // parent and a 4-character class number. Otherwise identical to the top-level
                // template.
                sql = @" 
                        SELECT
                        item_clsno = c.item_clsno,                         
                        item_clsname = c.item_clsname,
                        stock_qty = 
                        case when '" + safeOperId + @"' <> '1001' 
                        then
                            case '" + area_login + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then	   --库存数量(1001和操作员)             
		                        sum(
			                        case '" + sRight_1 + @"'  
				                        when '1' 
				                        then s.stock_qty 
				                        when '0' then 0 
			                        end )                         
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then      --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(case 
			                        when left(s.branch_no,4) = '" + safeBranchNo + @"'
			                        then  
				                        case '" + sRight_1 + @"'  
					                        when '1' then s.stock_qty 
					                        when '0' then 0 
				                        end 
			                        else   
				                        case '" + sRight_2 + @"' 
					                        when '1' then s.stock_qty 
					                        when '0' then 0 
				                        end 
			                        end)
                            end
                        else sum(s.stock_qty)
                        end, 
                        stock_amt = SUM(s.stock_qty*s.avg_cost)  
                         FROM t_im_branch_stock s with(nolock) 
                        INNER JOIN t_bd_item_info i with(nolock) ON i.item_no = s.item_no AND i.item_stock = '1'
                        INNER JOIN (select rtrim(ltrim(branch_no)) as branch_no,branch_header,trade_type,branch_clsno,branch_name from t_bd_branch_info with(nolock) where trade_type <> '5' ) info ON  s.branch_no like info.branch_no+'%'  
                        INNER JOIN (select rtrim(ltrim(branch_no)) as branch_no,branch_clsno,branch_name from t_bd_branch_info with(nolock) where (trade_type = '5' OR trade_type = '6') ) bc ON s.branch_no = bc.branch_no   
                        LEFT JOIN ( 
                                        SELECT branch_no,
			                        isnull(tr1.comb_item_no,t_rm_tend_luggage_info.item_no) as item_no,  
			                        SUM((limit_qty-ISNULL(real_qty,0))*isnull(tr1.item_qty,1)) AS jcstock_qty
		                        FROM t_rm_tend_luggage_info with(nolock)
		                        left join 
                                        (select comb_item_no,tc.item_no,tc.item_qty from t_bd_item_info ti with(nolock) join t_bd_item_combsplit tc with(nolock) on ti.item_no=tc.comb_item_no where ti.combine_sta='4') as tr1
                                        on t_rm_tend_luggage_info.item_no=tr1.item_no 
		                        WHERE stock_flag='1' and sell_way='A'
		                        GROUP BY branch_no,t_rm_tend_luggage_info.item_no,tr1.comb_item_no
                                    ) jc ON jc.branch_no = s.branch_no AND jc.item_no = s.item_no                   
                        LEFT JOIN t_bd_item_cls c with(nolock) ON  c.item_clsno =LEFT(i.item_clsno,4)
                        LEFT JOIN t_bd_item_brand b with(nolock) ON b.item_brand = i.item_brand   
                        WHERE 1=1 AND i.sale_flag <> 2 and LEN(c.cls_parent)=2 AND LEN(c.item_clsno)=4 {0} 
                        GROUP BY c.item_clsno,c.item_clsname  
                ";
            }
            else if (clsnoType == "Sub")
            {
                // Sub level: class is matched on the first 6 characters, with a 4-character parent
                // and a 6-character class number.
                sql = @" 
                        SELECT
                        item_clsno = c.item_clsno,                         
                        item_clsname = c.item_clsname,
                        stock_qty = 
                        case when '" + safeOperId + @"' <> '1001' 
                        then
                            case '" + area_login + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then	   --库存数量(1001和操作员)             
		                        sum(
			                        case '" + sRight_1 + @"'  
				                        when '1' 
				                        then s.stock_qty 
				                        when '0' then 0 
			                        end )                         
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then      --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(case 
			                        when left(s.branch_no,4) = '" + safeBranchNo + @"'
			                        then  
				                        case '" + sRight_1 + @"'  
					                        when '1' then s.stock_qty 
					                        when '0' then 0 
				                        end 
			                        else   
				                        case '" + sRight_2 + @"' 
					                        when '1' then s.stock_qty 
					                        when '0' then 0 
				                        end 
			                        end)
                            end
                        else sum(s.stock_qty)
                        end, 
                        stock_amt = SUM(s.stock_qty*s.avg_cost)  
                         FROM t_im_branch_stock s with(nolock) 
                        INNER JOIN t_bd_item_info i with(nolock) ON i.item_no = s.item_no AND i.item_stock = '1'
                        INNER JOIN (select rtrim(ltrim(branch_no)) as branch_no,branch_header,trade_type,branch_clsno,branch_name from t_bd_branch_info with(nolock) where trade_type <> '5' ) info ON  s.branch_no like info.branch_no+'%'  
                        INNER JOIN (select rtrim(ltrim(branch_no)) as branch_no,branch_clsno,branch_name from t_bd_branch_info with(nolock) where (trade_type = '5' OR trade_type = '6') ) bc ON s.branch_no = bc.branch_no   
                        LEFT JOIN ( 
                                        SELECT branch_no,
			                        isnull(tr1.comb_item_no,t_rm_tend_luggage_info.item_no) as item_no,  
			                        SUM((limit_qty-ISNULL(real_qty,0))*isnull(tr1.item_qty,1)) AS jcstock_qty
		                        FROM t_rm_tend_luggage_info with(nolock)
		                        left join 
                                        (select comb_item_no,tc.item_no,tc.item_qty from t_bd_item_info ti with(nolock) join t_bd_item_combsplit tc with(nolock) on ti.item_no=tc.comb_item_no where ti.combine_sta='4') as tr1
                                        on t_rm_tend_luggage_info.item_no=tr1.item_no 
		                        WHERE stock_flag='1' and sell_way='A'
		                        GROUP BY branch_no,t_rm_tend_luggage_info.item_no,tr1.comb_item_no
                                    ) jc ON jc.branch_no = s.branch_no AND jc.item_no = s.item_no                   
                        LEFT JOIN t_bd_item_cls c with(nolock) ON  c.item_clsno =LEFT(i.item_clsno,6)
                        LEFT JOIN t_bd_item_brand b with(nolock) ON b.item_brand = i.item_brand   
                        WHERE 1=1 AND i.sale_flag <> 2 and LEN(c.cls_parent)=4 AND LEN(c.item_clsno)=6 {0} 
                        GROUP BY c.item_clsno,c.item_clsname  
                ";
            }
            #endregion
            // Collects AND clauses that replace {0} in the chosen template.
            StringBuilder sWhere = new StringBuilder();
            //商店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This is a prefix match because GetParams appends '%' to the value.
                sWhere.Append(" AND s.branch_no LIKE @branch_no ");
            }
            //店类类型
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Uses the bc join, so it filters on the category of the exact type 5 or 6 branch
                // holding the stock.
                sWhere.Append(" AND bc.branch_clsno LIKE @branch_clsno ");
            }
            //商品类别编号或品名（模糊查询）
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // One @search value is matched as a prefix against both the class number and the
                // class name.
                sWhere.Append(" AND (c.item_clsno LIKE @search or c.item_clsname LIKE @search )");
            }
            // Adds whatever branch restriction GrantByBranch returns for alias s and column
            // branch_no.
            string sGrantCondition = GrantByBranch("s", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sWhere.Append(sGrantCondition);
            var usePriceGrant = this.UsePriceDataAuthorization();
            DataRightType rightType;
            string oVal;
            // Reports whether the operator has a price-data grant. It returns its kind in
            // rightType and the list of codes in oVal.
            bool hasValue = this.CheckDataGrant(currentOperId, out rightType, out oVal);
            if (usePriceGrant)
            {
                // With price authorization on, an operator without a grant gets an empty result
                // (see the 1=2 clause below).
                if (hasValue)
                {
                    if (rightType == DataRightType.PriceBoand)
                    {
                        //判断品牌是否启用两位编码
                        var brandSettedVal = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // Only the exact setting "1" compares the whole brand code; any other
                        // value compares the first two or the first one characters.
                        if (brandSettedVal == "1")
                        {
                            // oVal is placed verbatim inside IN(...), so it must already be a
                            // comma-separated list of quoted SQL values.
                            sWhere.AppendFormat(" AND (i.item_brand IN({0})) ", oVal);
                        }
                        else
                        {
                            sWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", oVal);
                        }
                    }
                    else if (rightType == DataRightType.PriceItemCls)
                    {
                        // Categories are matched on their first two or first one characters
                        // against the granted list.
                        sWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", oVal);
                    }
                }
                else
                {
                    // A condition that is never true, so no rows are returned.
                    sWhere.Append(" AND 1=2");
                }
            }
            // Replaces {0} with the collected clauses; if no template was chosen, the result is
            // still empty.
            string sSql = string.Format(sql, sWhere);
            return sSql;
        }
        /// <summary>
        /// 小计
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals over the two summed output columns.
            return "SUM(stock_amt) as stock_amt,SUM(stock_qty) AS stock_qty";
        }
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Holds one parameter per @-placeholder that GetSqlString emitted under the same
            // conditions.
            List<SqlParameter> Params = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Size 8 truncates the value. An 8-character branch number plus "%" is 9
                // characters, so the "%" is cut off and the LIKE becomes an exact match; shorter
                // inputs keep the prefix match.
                Params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            //店类类型
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The same 8-character limit applies: values of up to 7 characters keep the
                // trailing "%".
                Params.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            //商品类别编号或品名（模糊查询）
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // The size follows the value, so the whole search text is kept before the "%".
                var searchVal = conditions["search"].ToObject<string>().Trim() + "%";
                // Example: "abc" becomes "abc%" with Size 4.
                Params.Add(new SqlParameter("@search", searchVal) { SqlDbType = SqlDbType.VarChar, Size = searchVal.Length });
            }
            return Params;
        }
        protected override string GetDefaultSort()
        {
            // Sorts by the stock_amt output alias, largest value first.
            return "stock_amt desc";
        }
        /// <summary>
        /// 根据查询条件获取查询数据，导出excel
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public override List<RptStockQueryForClsDTO> Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo
            , string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The SQL is built first, then the parameters; both read the same conditions.
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> ParamList = GetParams(conditions);
            if (string.IsNullOrEmpty(sql))
            {
                // Raised when clsno_type was not one of the three levels, since the SQL is then
                // empty.
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string querySql = sql;
            // ORDER BY is added only when a sort is defined; for example, the SQL ends in "ORDER
            // BY stock_amt desc".
            querySql = string.Format("{0} {1} {2}", querySql, !string.IsNullOrWhiteSpace(GetDefaultSort()) ? "ORDER BY" : "", GetDefaultSort());
            //Sql查询
            var data = this.Repository.Database.SqlQuery<RptStockQueryForClsDTO>(querySql, ParamList.ToArray()).ToList();
            return data;
        }
        #endregion 【根据查询条件获取查询数据，导出excel】
    }
}
