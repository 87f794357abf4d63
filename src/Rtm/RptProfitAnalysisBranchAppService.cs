/*
 * Builds a per-branch gross-profit report from the daily sales summary table `t_da_jxc_daysum`.
 * GetSqlString chooses one of two SQL templates according to the `gross_profit_sale` setting. It
 * fills the template's `{0}` placeholder with a WHERE clause built from the filter conditions and
 * the branch, class and brand access fragments. GetParams supplies the values for the `@` names,
 * so the two methods must test every condition the same way. GetSumSqlString and GetSumDictionary
 * give totals over the result columns, and they add the tax columns only under the same setting
 * that put them in the SQL.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    using Domain.Admin.Contract;
    using Domain.Admin.Implement;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// 门店盈利定义分析
    /// </summary>
    public class RptProfitAnalysisBranchAppService : BaseGroupReportAppService<RptProfitAnalysisBranchDTO>
    {
        /// <summary>
        /// Static, so it is created once for the type and shared by every instance; the instance
        /// fields below read from it as each instance is constructed.
        /// </summary>
        private static ISysSettingService _sysSettingService = new SysSettingService();

        /// <summary>
        /// Read once per instance. It selects the SQL template and decides whether the tax columns
        /// appear in both total definitions, so these three always agree within one instance.
        /// </summary>
        private bool _isShow = _sysSettingService.ShowSysVarId("gross_profit_sale");

        /// <summary>
        /// True only when the setting value equals "1"; any other value leaves it false.
        /// </summary>
        private bool _isShowStockamt = _sysSettingService.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1";

        /// <summary>
        /// 使用历史库
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin = false, string currentAreaNo = "")
        {
            // Filled by one of the two branches below; both templates contain a single `{0}` that
            // receives the WHERE clause.
            string original = "";
            if (this._isShow)
            {
                // Rows with zero sale, return and send quantities are dropped in the join.
                // `not_tax_amt` divides net sales by 1 plus the row's purchase tax, or the item's
                // if the row's is null or ≤0. For example, 113 at 0.13 gives 100; if both rates
                // are ≤0 it halves, so 113 gives 56.5. `b.sale_tax` is grouped, so a branch and
                // sale way split by rate. Net sales of 200 at 0.13 give `not_tax_inPrice` 174 and
                // `sale_tax_amt` 26. Profit counts 0 for 'C' rows with a null or zero
                // `sup_ly_rate`.
                original = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,not_tax_inPrice,sale_tax,sale_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),not_tax_amt
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,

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
                    (SUM(a.pos_amt - a.pos_ret_amt)*(1-isnull(b.sale_tax,0))) AS not_tax_inPrice,
                    isnull(b.sale_tax,0) as sale_tax,
                    (SUM(a.pos_amt - a.pos_ret_amt)*isnull(b.sale_tax,0)) as sale_tax_amt,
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
                    a.item_sup_flag,  
                    b.sale_tax                  
        ) t   ";
            }
            else
            {
                // Same shape without the sale-tax columns, and it does not group by `sale_tax`, so
                // there is one row per branch and sale way. Profit here includes 'C' rows whatever
                // their `sup_ly_rate`. The outer `profit_rate` returns 0 when sales are 0; for
                // example, profit 30 on sales 200 gives 0.15.
                original = @"
SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END),not_tax_amt
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,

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
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                   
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
                    a.item_sup_flag                  
        ) t   ";
            }


            // Each fragment starts with " AND" so that it can follow "WHERE 1=1" in any
            // combination.
            StringBuilder sb = new StringBuilder();

            // A condition applies only when its key exists and its trimmed text is non-empty;
            // GetParams repeats this exact test, so a `@` name is declared exactly when the SQL
            // uses it.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                //上面创建的表是使用的是a表，沿用这样的查询时间
                sb.Append(" AND a.oper_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%", so this is a prefix match: "01" matches "01" and "0105".
                sb.Append(" AND e.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a null area class into an empty string before the prefix match.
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
                // The same setting is read in GetParams. With "1" the brand must match exactly and
                // no "%" is added; otherwise it is a prefix match.
                string value = base._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (value == "1")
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
                // LIKE serves both forms from GetParams: a bracketed code arrives without "%" and
                // so matches exactly, while plain text gets "%" for a prefix match.
                sb.Append(" AND b.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // A null flag is treated as 'A', matching the template's
                // ISNULL(`item_sup_flag`,'A') label. The value "ALL" skips this filter.
                sb.Append(" AND ((a.item_sup_flag IS NULL AND 'A'=@sale_way) OR a.item_sup_flag = @sale_way)");
            }

            //从可访问门店中查询数据
            string grantByBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The access fragments are appended whatever the conditions are. The aliases "a" and
            // "b" must name the daysum and item tables in both templates.
            sb.Append(grantByBranch);
            string grantByClass = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantByClass);
            string grantByBrand = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantByBrand);

            // With no fragments at all, the placeholder becomes empty and the query has no WHERE
            // clause.
            string sqlCondition = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            // string.Format treats braces as format items, so any literal brace added to either
            // template must be written doubled.
            string sqlString = string.Format(original, sqlCondition);

            return sqlString;
        }

        /// <summary>
        /// 获取汇总列sql字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals are taken over the report's result columns. `profit_rate` is recomputed from
            // summed profit and sales rather than added up: rows of 10/100 and 30/100 give 40/200
            // = 0.2, not 0.4. `sale_tax` is a rate and is not totalled.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(not_tax_amt) AS not_tax_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate" + (this._isShow ? ",SUM(not_tax_inPrice) AS not_tax_inPrice,SUM(sale_tax_amt) AS sale_tax_amt" : "");

        }

        /// <summary>
        /// 获取汇总列表达式
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys are the result column names; each value gives the total expression for that
            // column.
            Dictionary<string, SumExpression> dic = new Dictionary<string, SumExpression>();
            dic.Add("so_qty", new SumExpression("SUM(so_qty)"));
            dic.Add("so_amt", new SumExpression("SUM(so_amt)"));
            dic.Add("avg_cost_amt", new SumExpression("SUM(avg_cost_amt)"));
            dic.Add("avg_profit_amt", new SumExpression("SUM(avg_profit_amt)"));
            // The same guarded ratio as in GetSumSqlString, with iif in place of CASE, marked with
            // SumType.DividedSub rather than a plain sum.
            dic.Add("profit_rate", new SumExpression(SumType.DividedSub, "iif(SUM(so_amt)=0,0,SUM(avg_profit_amt)/SUM(so_amt))"));
            dic.Add("not_tax_amt", new SumExpression("SUM(not_tax_amt)"));
            // These two keys are added only when the tax template, which produces those columns,
            // is in use.
            if (_isShow)
            {
                dic.Add("not_tax_inPrice", new SumExpression("SUM(not_tax_inPrice)"));
                dic.Add("sale_tax_amt", new SumExpression("SUM(sale_tax_amt)"));
            }

            return dic;
        }

        /// <summary>
        /// 获取sql参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each block mirrors a test in GetSqlString. A `@` name used in the SQL without a
            // matching parameter here makes the query fail.
            List<SqlParameter> sps = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates are passed as trimmed strings and compared against `a.oper_date` in SQL;
                // the end date is inclusive through <=.
                sps.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the LIKE in GetSqlString into a prefix match.
                sps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string value = base._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (value == "1")
                {
                    sps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' is cut to the text before the first ']', with no
                // "%" added. For example, "[S001]Shop" becomes "S001" and matches only that code;
                // other text gets "%" for a prefix match.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    sps.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    sps.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }

            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // Passed without "%" because the SQL compares it with =; "ALL" never reaches here.
                sps.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }

            return sps;
        }

        protected override string GetDefaultSort()
        {
            // `branch_no` is a column of the outer SELECT in both templates.
            return "branch_no";
        }

        /// <summary>
        /// 获取组合状态时分组字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // In grouped mode, rows are grouped by branch only, so sale-way rows of one branch
            // fall together.
            return new List<string>() 
			{
				"branch_no"
			};
        }

        /// <summary>
        /// 获取组合状态时排序字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            // No extra order fields are supplied; the list is returned empty.
            List<string> orderFields = new List<string>();

            return orderFields;
        }
    }

    /// <summary>
    /// One row of the report; property names match the outer SELECT's column aliases.
    /// </summary>
    public class RptProfitAnalysisBranchDTO : BaseReportDTO
    {
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        /// <summary>
        /// Holds the label text produced by the CASE on `item_sup_flag`, not the code letter.
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? so_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 平均成本金额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }

        /// <summary>
        /// Net sales times (1 − `sale_tax`); only the tax template selects this column, as it does
        /// `sale_tax` and `sale_tax_amt`.
        /// </summary>
        public decimal? not_tax_inPrice { get; set; }

        /// <summary>
        /// 销项税率
        /// </summary>
        public decimal? sale_tax { get; set; }

        /// <summary>
        /// 销项税额
        /// </summary>
        public decimal? sale_tax_amt { get; set; }
        
        /// <summary>
        /// 不含税额
        /// </summary>
        public decimal? not_tax_amt { get; set; }
    }
}
