/*
 * Builds the SQL text, parameters and totals expression for a per-item sales summary that merges
 * all selected branches into one row per item. GetBranchSqlString returns a batch that fills a
 * #branch temp table, and GetSqlString inner-joins that table, so the branch batch must run first
 * on the same connection. GetSqlString and GetParams test each condition key the same way, so
 * every @name a condition puts into the SQL gets a matching parameter. The saletotal_col_filter
 * setting is read separately in GetSqlString and GetSumSqlString, and it switches the profit and
 * stock columns and their totals on together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;
using System.Data;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品销售分析表(不分门店)AppService 
    /// </summary>
    public class RptSaleAnalysisItemNoBranchAppService : BaseReportAppService<RptSaleAnalysisItemNoBranchDTO>
    {
        public RptSaleAnalysisItemNoBranchAppService()
            : base()
        { }
        /// <summary>
        /// A repository instance owned by this service and used only for the t_sys_system lookups;
        /// SupGrantFlag uses the inherited Repository instead.
        /// </summary>
        EvmetorRepository rep = new EvmetorRepository();

        #region 抽象方法重写
        /// <summary>
        /// Fixed to true for this report; no condition or setting changes it.
        /// </summary>
        protected override bool ReportUseHisdb { get { return true; } }

        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //1-公斤， 其它参数如10，则按照10为一大单位
            string type = _sysSetSrv.GetSystemValByVarId("TradeVersions", "1", true);
            // The text holds three placeholders that are filled at the end by string.Format: {1}
            // for the optional select columns, {2} for the optional join and {0} for the WHERE
            // clause. Any literal brace added to this text, or returned by the Grant helpers,
            // would make that Format call throw.
            StringBuilder sb = new StringBuilder();
            // Branch is not in the GROUP BY, so each output row sums one item over every branch
            // and day that passes the filters. For example, sale_qty 10, ret_qty 2 and giv_qty 1
            // give sum_qty 9, and with a purchase_spec of 6, large_qty is 1.5. A null sale_tax is
            // taken as 0.17, so a net amount of 117 splits into not_tax_amt 100 and tax_amt 17. A
            // combine_sta code that is not listed yields NULL.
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
                ISNULL(b.sale_tax,0.17) sale_tax,
				g.sale_price as item_sale_price
                {1}              
                FROM t_rm_daysum e with(nolock)
                ");
            // The class and brand grant text and the item filters below are appended straight
            // after this ON condition, so they become part of the inner join and drop non-matching
            // items just as a WHERE clause would.
            sb.Append(" inner join t_bd_item_info b with(nolock) on e.item_no = b.item_no ");

            string limitConClass = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(limitConClass);

            // 品牌权限过滤
            string limitConBrand = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(limitConBrand);

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<String>().Trim()))
            {
                sb.Append(@" AND b.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                // The same setting is read again in GetParams; both reads must agree so that "="
                // is paired with the unpadded value and LIKE is paired with the prefix pattern.
                string r_val = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (r_val == "1")    // 系统参数等于1仅查询1级品牌
                {
                    sb.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND b.item_brand LIKE @item_brand");
                }

            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<String>().Trim()))
            {
                // GetParams adds no wildcard to @combine_sta, so this LIKE behaves as an equality
                // test unless the value itself holds wildcards.
                sb.Append(" AND b.combine_sta LIKE @combine_sta");
            }

            // #branch exists only after GetBranchSqlString's SELECT INTO has run in the same
            // session, and this inner join keeps only the sales of branches that are in it. The
            // branch_clsno test extends this ON clause, repeating the filter already applied when
            // #branch was filled.
            sb.Append(" INNER JOIN #branch h ON h.branch_no = e.branch_no ");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                sb.Append(" AND ISNULL(h.branch_clsno,'') LIKE @branch_clsno");
            }

            // g is a second join to t_bd_item_info on the same item, and it supplies price,
            // sale_price, item_name and main_supcust. The branch price row is matched on the first
            // four characters of the sale's branch_no, and the supplier is joined only when its
            // supcust_flag is 'S'.
            sb.Append(@" left join t_bd_item_cls c on c.item_clsno = b.item_clsno
                left join t_bd_item_brand ib on ib.item_brand = b.item_brand
                left join t_bd_item_info g on g.item_no=e.item_no

                --left join t_bd_branch_mainsup m on m.item_no = g.item_no and m.branch_no = left(e.branch_no,4)
                --left join t_bd_supcust_info sup on sup.supcust_no = isnull(m.supcust_no,g.main_supcust)

				LEFT JOIN t_pc_branch_price pc  with(nolock) ON g.item_no=pc.item_no AND pc.branch_no=LEFT(e.branch_no, 4) 
				LEFT JOIN t_bd_supcust_info sup  with(nolock) ON sup.supcust_no=pc.supcust_no AND sup.supcust_flag='S'

                {2}
                {0}
                GROUP BY b.sale_flag,b.combine_sta,e.item_no, b.item_name,b.item_subno,b.item_subname,b.unit_no,b.item_size,b.item_clsno,c.item_clsname,b.item_brand,ib.item_brandname,ISNULL(b.sale_tax,0.17),g.price,b.purchase_spec,g.sale_price");

            // strWhere collects the conditions that become the WHERE clause. strWhereo collects
            // only the branch test, which is injected into the stock subqueries, where the column
            // names carry no alias.
            StringBuilder strWhere = new StringBuilder();
            StringBuilder strWhereo = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND e.oper_date >= @rpt_begin_date");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND e.oper_date <= @rpt_end_date");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(@" AND e.branch_no LIKE @branch_no");
                strWhereo.Append("  and    left(branch_no,4) =@rpt_branch_no ");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // When no branch price row or flagged supplier matches, the filter falls back to
                // the item's main_supcust.
                strWhere.Append(@" AND isnull(sup.supcust_no,g.main_supcust) LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The same prefix pattern is matched against either the item number or any of the
                // item's barcodes.
                strWhere.Append(@" AND (e.item_no LIKE @item_no OR e.item_no in(select item_no from t_bd_item_barcode where item_barcode like @item_no ))");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                strWhere.Append(@" AND g.item_name LIKE @item_name");
            }

            // This read must give the same result as the one in GetSumSqlString, because the
            // totals there name the avg_profit_amt, stock and stock_amount columns, which exist
            // only when this flag adds them.
            bool colFilter = this.rep.t_sys_system.Any(p => p.sys_var_id == "saletotal_col_filter" && p.sys_var_value == "1");
            string check_column = strWhereo.ToString();
            // avg_rate divides the profit by the net of so_amt plus pos_amt minus pos_ret_amt, and
            // returns 0 when that net is 0; a profit of 30 on a net of 120 gives 0.25. The stock
            // subqueries run per grouped item_no. Without a branch_no condition they sum stock
            // over every branch, and with one they keep rows whose first four characters equal
            // @rpt_branch_no.
            string additional_print_column = colFilter ?
@"
            ,isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
            CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
            isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)), 0)  END AS avg_rate,          
          stock=(SELECT SUM(stock_qty ) FROM t_im_branch_stock with(nolock) WHERE  1=1 and item_no=e.item_no " + check_column + @"),            
             stock_amount=(SELECT SUM(stock_qty*y.price ) FROM t_im_branch_stock x left join t_bd_item_info y on x.item_no=y.item_no
             WHERE  1=1 and x.item_no=e.item_no   " + check_column + ")" : "";
            // Matches the daily summary row for the same item, the same four-character branch
            // prefix and the same day as each sale row.
            string left_join = colFilter ?
@"
            left join t_da_jxc_daysum A with(nolock)    on A.item_no=b.item_no and A.branch_no=left(e.branch_no,4) and e.oper_date=A.oper_date " : "";
            // The WHERE clause is left out entirely when no condition applies, and "1=1" lets
            // every collected clause start with AND.
            string where = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            string sqlString = string.Format(sb.ToString(), where, additional_print_column, left_join);

            return sqlString;
        }

        //获取门店的筛选
        protected override string GetBranchSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlAddon = "";
            // Copies the branches that pass the filters into #branch, along with their area class
            // name; a branch whose branch_clsno has no row in t_bd_branch_area is dropped by the
            // inner join.
            sqlAddon = @"SELECT branch_no, branch_name, a.branch_clsno, b.branch_clsname
                        INTO #branch
                        FROM t_bd_branch_info a 
                        INNER JOIN t_bd_branch_area b ON a.branch_clsno = b.branch_clsno {0};";
            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.branch_clsno LIKE @branch_clsno");
            }

            // 门店权限过滤
            string limitConBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The branch grant text is appended after the optional class filter, and it lands
            // inside the WHERE clause only when sb ends up non-empty.
            sb.Append(limitConBranch);

            string where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            return string.Format(sqlAddon, where);
        }

        /// <summary>
        /// 获取sql统计合计行的字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The first list adds the totals for the profit and stock columns, which GetSqlString
            // selects only under the same setting; avg_rate is left out because a sum of ratios
            // has no meaning.
            if (this.rep.t_sys_system.Any(p => p.sys_var_id == "saletotal_col_filter" && p.sys_var_value == "1"))
            {
                return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                                 SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                                 SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                                 SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,SUM(large_qty) as large_qty
                                ,SUM(avg_profit_amt) AS avg_profit_amt
                                ,SUM(stock) AS stock,SUM(stock_amount) AS stock_amount";
            }
            else
                return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,
                     SUM(sum_amt) AS sum_amt,SUM(large_qty) as large_qty";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same condition check that GetSqlString uses to
            // place its @name in the SQL. Most values get a trailing "%" for prefix matching, so
            // "0101" becomes "0101%", while item_name is wrapped on both sides for a contains
            // match.
            List<SqlParameter> sqlParam = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@rpt_begin_date", conditions["beginDate"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@rpt_end_date", conditions["endDate"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // @branch_no is the prefix pattern for the LIKE on the sale rows, and
                // @rpt_branch_no is the raw value compared with the four-character branch prefix
                // in the stock subqueries.
                sqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
                sqlParam.Add(new SqlParameter("@rpt_branch_no", conditions["branch_no"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                // Sized as VarChar(40), and the same value is also used for the barcode LIKE.
                SqlParameter item_no = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                item_no.Value = conditions["item_no"].ToObject<String>().Trim() + "%";
                sqlParam.Add(item_no);
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                string r_val = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (r_val == "1")     // 如果系统参数设置等于仅查询1级品牌
                {
                    sqlParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim()));
                }
                else
                {
                    sqlParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<String>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<String>().Trim() + "%"));
            }
            //处理精确查询
            FilterExactQueryFields(conditions, sqlParam);
            return sqlParam;
        }

        protected override string GetDefaultSort()
        {
            // item_no is a grouped output column, so it is a valid sort key for every result row.
            return "item_no";
        }

        #endregion

        /// <summary>
        /// 取供应商权限
        /// </summary>
        public string SupGrantFlag(string CurrentOperId)
        {
            // Defaults to "0" when no operator matches CurrentOperId.
            string sup_grantFlag = "0";

            EVMETOR.ESHOP5.Entity.t_sys_operator sys_operator;
            sys_operator = this.Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);

            if (sys_operator != null)
            {
                sup_grantFlag = sys_operator.sup_grant_flag;
            }
            // This check runs after the lookup, so operator id "1001" always yields "0", whatever
            // flag is stored for it.
            if (CurrentOperId == "1001")
            {
                sup_grantFlag = "0";
            }

            return sup_grantFlag;
        }
    }
}
