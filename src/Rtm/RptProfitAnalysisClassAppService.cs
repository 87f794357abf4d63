/*
 * Builds the SQL for a profit-analysis report that sums daily sales rows per store class, store,
 * item category and sale way. It then supplies the matching parameters, total expressions and
 * grouping for a generic grouped-report base class. GetSqlString and GetParams test the same
 * condition keys in the same way, so each placeholder in the WHERE clause gets exactly one
 * parameter. A system setting read when the service is created decides whether a stock-value
 * column is joined in. That setting also decides whether the total expressions include that
 * column.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Fills only the report-specific parts of the base class; the base class is expected to call
    /// these overrides, wrap the SQL with paging, sorting and totals, and map the rows onto
    /// RptProfitAnalysisClassDTO.
    /// </summary>
    public class RptProfitAnalysisClassAppService : BaseGroupReportAppService<RptProfitAnalysisClassDTO>
    {
        /// <summary>
        /// Returns true for the base class, which uses this flag to choose the database the report
        /// runs against.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Read once per service instance, when it is constructed; only the setting value "1" turns
        /// stock value on, and a missing setting falls back to "0". GetSqlString, GetSumSqlString
        /// and GetSumDictionary all test this field, so the stock column appears either in all
        /// three or in none.
        /// </summary>
        private bool _isShowStockamt = (_sysSettingService.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1" ? true : false);
        /// <summary>
        /// Static, so it is created before any instance field initializer runs and one instance is
        /// shared by every report service of this type.
        /// </summary>
        private static ISysSettingService _sysSettingService = new SysSettingService();
        /// <summary>
        /// Picks one of two SQL templates, builds the filter text from the conditions and the three
        /// grant fragments, and places that text at the {0} placeholder. Profit is sales minus
        /// quantity times cost price, except that sale-way 'C' rows with a zero or missing
        /// sup_ly_rate add no profit while still adding sales. The net amount divides by 1 plus the
        /// row's purchase tax when it is positive, else by 1 plus the item's. profit_rate is profit
        /// over sales, 0 when sales are 0; for example, 50 on 200 gives 0.25.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";

            // The stock template wraps the same grouped sales query as q and adds x.stock_amt, so
            // every other column matches the plain template. The stock subquery trims branch
            // numbers to four characters, so stock rows for "000101" and "0001" both count toward
            // report branch "0001".
            if (_isShowStockamt)
            {
                // Stock value is joined after grouping and is not limited by the date or other
                // filters in {0}; it is matched on category, sale mode and on the first four
                // characters of the stock branch number, and is NULL when no stock row matches.
                sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,not_tax_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),t.stock_amt
FROM    ( 
				select 
			q.branch_clsno,
			q.branch_clsname,
			q.branch_no,
			q.branch_name,
			q.item_clsno,
			q.item_clsname,
			q.not_tax_amt,
			q.item_sup_flag,
			q.so_qty,
			q.so_amt,
			q.avg_cost_amt,
			q.avg_profit_amt,
			x.stock_amt  
			from(
					SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_clsno AS item_clsno ,
                    c.item_clsname AS item_clsname ,   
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
                    ---SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt  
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
                    a.item_sup_flag   
			) q left join (select s2.item_clsno,left(s.branch_no,4) as branch_no ,( CASE ISNULL(s1.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,SUM(cost_amt) as  stock_amt
			 from t_im_branch_stock as s with(nolock)   
			INNER JOIN t_bd_item_info s1 with(nolock) ON s.item_no = s1.item_no
            INNER JOIN t_bd_item_cls s2 with(nolock) ON s1.item_clsno = s2.item_clsno
            group by s2.item_clsno,left(s.branch_no,4),( CASE ISNULL(s1.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END )
            )  as x on q.item_clsno = x.item_clsno   and q.branch_no = x.branch_no   and q.item_sup_flag = x.item_sup_flag           
        ) t   ";

            }
            else
            {
                // Has the same columns as the stock template without stock_amt; both variants keep
                // the single {0} placeholder inside the grouped query, so filters act before
                // grouping.
                sql = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,not_tax_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_clsno AS item_clsno ,
                    c.item_clsname AS item_clsname ,   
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
                    ---SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt  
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
                    a.item_sup_flag                   
        ) t   ";

            }

            // Each filter fragment starts with " AND" so the fragments can be joined in any order
            // after "WHERE 1=1".
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive and apply to a.oper_date; either bound can be
                // given alone.
                sb.Append(" AND a.oper_date >= @beginDate");
            }

            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate");
            }

            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to this value, so "01" matches every store number
                // beginning with "01".
                sb.Append(" AND e.branch_no LIKE @branch_no");
            }

            //门店分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Matches by prefix as well; the ISNULL lets a NULL class number compare as an
                // empty string rather than as unknown.
                sb.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item number is a prefix match too; its parameter is typed as VarChar of
                // length 40 in GetParams.
                sb.Append(" AND b.item_no LIKE @item_no");
            }

            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The same setting is read again in GetParams; the two reads must agree, or "="
                // would receive a value with a trailing "%", or LIKE would receive one without it.
                string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    sb.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND b.item_brand LIKE @item_brand");
                }
            }

            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Matches the item's main supplier; GetParams decides between exact and prefix
                // matching by the shape of the entered text.
                sb.Append(" AND b.main_supcust LIKE @supcust_no");
            }

            //销售方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // Rows with a NULL item_sup_flag count as sale way 'A', matching the template's
                // ISNULL(..., 'A') labelling; the value "ALL" or an empty value adds no filter.
                sb.Append(" AND ((a.item_sup_flag IS NULL AND 'A'=@sale_way) OR a.item_sup_flag = @sale_way)");
            }

            //门店授权
            string grantByBranchSQL = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The store, item-class and brand grant fragments come from the base class and are
            // appended after the user filters against aliases a and b. They can add WHERE text
            // even when no user filter was given.
            sb.Append(grantByBranchSQL);
            //商品分类授权
            string grantByClassSQL = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantByClassSQL);
            //商品品牌授权
            string grantByBrandSQL = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantByBrandSQL);

            // With no filters and empty grant fragments, no WHERE clause is emitted and {0}
            // becomes empty.
            string strWhere = (sb.Length > 0) ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            //拼接sql
            string s = string.Format(sql, strWhere);
            // string.Format also treats braces as format items, so any literal brace added to
            // either template would need to be doubled.
            return s;
        }

        /// <summary>
        /// Builds the select list for the grand-total row; profit_rate is recomputed from the
        /// summed totals rather than summed. Rows with 10 profit on 100 and 90 on 300 give 100/400
        /// = 0.25, not 0.1 + 0.3.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(not_tax_amt) AS not_tax_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate" + (_isShowStockamt ? ",SUM(stock_amt) AS stock_amt" : "");
        }

        /// <summary>
        /// Gives the base class one total expression per summed column; stock_amt is added only
        /// when the stock column exists in the SQL. The profit_rate entry uses SumType.SumCommon
        /// with an iif expression that again divides total profit by total sales.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> dic = new Dictionary<string, SumExpression>();
            dic.Add("so_qty", new SumExpression("SUM(so_qty)"));
            dic.Add("so_amt", new SumExpression("SUM(so_amt)"));
            if (_isShowStockamt)
            {
                dic.Add("stock_amt", new SumExpression("SUM(stock_amt)"));
            }
            dic.Add("avg_cost_amt", new SumExpression("SUM(avg_cost_amt)"));
            dic.Add("avg_profit_amt", new SumExpression("SUM(avg_profit_amt)"));
            dic.Add("profit_rate", new SumExpression(SumType.SumCommon, "iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))"));
            return dic;
        }

        /// <summary>
        /// Adds a parameter under each condition key that GetSqlString tests with the same checks,
        /// so every placeholder in the WHERE text has a value. Dates are passed as trimmed strings,
        /// and prefix filters get a trailing "%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //门店分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Sized explicitly to VarChar 40; the trailing "%" counts toward that length.
                SqlParameter parameter = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                parameter.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                paramList.Add(parameter);
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Must read the same setting as GetSqlString so that "=" receives the bare brand
                // value and LIKE receives the value with "%".
                string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }

            }

            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var tmpSupcust = conditions["supcust_no"].ToObject<string>().Trim();
                // Text that starts with "[" and contains "]" is treated as a bracketed code
                // followed by other text. For "[S01]Supplier" only "S01" is kept and passed
                // without "%", so LIKE acts as an exact match.
                if (tmpSupcust.IndexOf('[') == 0 && tmpSupcust.Contains('[') && tmpSupcust.Contains(']'))
                {
                    // Takes the characters between the first "[" and the first "]"; for "[S01]x",
                    // IndexOf(']') is 4, so Substring(1, 3) returns "S01".
                    tmpSupcust = tmpSupcust.Substring(1, tmpSupcust.IndexOf(']') - 1);
                    paramList.Add(new SqlParameter("@supcust_no", tmpSupcust));
                }
                else
                    paramList.Add(new SqlParameter("@supcust_no", tmpSupcust + "%"));
            }
            //销售方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // Passed as the raw flag code that a.item_sup_flag is compared with, not as the
                // display label the query outputs.
                paramList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }



            return paramList;
        }

        /// <summary>
        /// Groups by store number only, so the base class forms its groups per store even though
        /// each row is per store, category and sale way.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string> { "branch_no" };
        }

        /// <summary>
        /// Returns an empty list, so this report adds no ordering fields of its own.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> orderByFieldList = new List<string>();

            return orderByFieldList;

        }

        /// <summary>
        /// Rows are sorted by store number unless the request gives another sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }



    }

    /// <summary>
    /// Each property name matches a column alias in the report SQL, with sale_way taking the
    /// labelled item_sup_flag. stock_amt stays null when the stock setting is off, or when no stock
    /// row matches the category, branch prefix and sale way.
    /// </summary>
    public class RptProfitAnalysisClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店分类编码
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 门店分类
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 分类编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品分类
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 销售方式
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 毛利率(%)
        /// </summary>
        public decimal? profit_rate { get; set; }


        /// <summary>
        /// 不含税额
        /// </summary>
        public decimal? not_tax_amt { get; set; }


        /// <summary>
        /// 期末库存
        /// </summary>
        public decimal? stock_amt { get; set; }
    }
}
