/*
 * Builds a sales report that totals retail sale-flow lines per top-level item class, with sale,
 * return and gift quantities and amounts, pre-tax and tax splits, and each class's share of all
 * sales. RptClassSaleAnalysisColumnCtrl adjusts the grid's column list for an operator, adding the
 * money columns only when that operator has price rights. RptClassSaleAnalysisAppService supplies
 * a base report service with the SQL text, its matching parameters, the columns to sum and the
 * default sort. RptClassSaleAnalysisDTO is the row shape for the report. The SQL and the parameter
 * list are built from the same condition keys, so a placeholder appears only when its parameter is
 * also added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Decides which report columns an operator may see, editing the caller's list in place rather
    /// than returning a new one.
    /// </summary>
    public class RptClassSaleAnalysisColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Hides the supplier column when supplier rights are missing, then appends seven money
        /// columns for operators holding either of two price rights; with neither right, no money
        /// column is added.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The orderIndex values 7, 9, 11 and 15 to 18 leave gaps, so these columns interleave
            // with the quantity columns already in the list.
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting { flag = "RptClassSaleAnalysis", field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting ret_amt = new t_sys_grid_column_setting { flag = "RptClassSaleAnalysis", field = "ret_amt", title = "退货金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting giv_amt = new t_sys_grid_column_setting { flag = "RptClassSaleAnalysis", field = "giv_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting sum_amt= new t_sys_grid_column_setting { flag = "RptClassSaleAnalysis", field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            // The variable named tax_amt builds the not_tax_amt column, and the one named
            // profit_rate builds the tax_amt column; the field values, not the variable names,
            // decide what the grid shows.
            t_sys_grid_column_setting tax_amt = new t_sys_grid_column_setting { flag = "RptClassSaleAnalysis", field = "not_tax_amt", title = "不含税金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            t_sys_grid_column_setting profit_rate = new t_sys_grid_column_setting { flag = "RptClassSaleAnalysis", field = "tax_amt", title = "税额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            // Sorting is turned off for the share column and it is formatted as a percent, because
            // the query returns it as a fraction, for example 0.25.
            t_sys_grid_column_setting amt_rate = new t_sys_grid_column_setting { flag = "RptClassSaleAnalysis", field = "amt_rate", title = "占总金额比例", width = 80, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            OperGrantService og = new OperGrantService();

            if (!og.SupGrantFlag(operId))
            {
                // Starts as a fresh object, so if no column has field sup_name, the Remove below
                // finds nothing and the list stays unchanged.
                t_sys_grid_column_setting to_remove = new t_sys_grid_column_setting();
                foreach (var item in cols)
                {
                    // The loop keeps the last match, so only one sup_name column is removed even
                    // if several exist.
                    if (item.field == "sup_name")
                    {
                        to_remove = item;
                    }
                }
                cols.Remove(to_remove);
            }
            // Both price-right branches add the same seven columns, so an operator with either
            // right sees all money columns.
            List<PriceGrantType> pRights = og.GetPriceRights(operId);
            if (pRights.Contains(PriceGrantType.AllRight))
            {
                cols.Add(sale_amt);
                cols.Add(ret_amt);
                cols.Add(giv_amt);
                cols.Add(sum_amt);
                cols.Add(tax_amt);
                cols.Add(profit_rate);
                cols.Add(amt_rate);
            }
            else if (pRights.Contains(PriceGrantType.RetailGrant))
            {
                cols.Add(sale_amt);
                cols.Add(ret_amt);
                cols.Add(giv_amt);
                cols.Add(sum_amt);
                cols.Add(tax_amt);
                cols.Add(profit_rate);
                cols.Add(amt_rate);
            }

        }
    }

    /// <summary>
    /// Report service for the class sales analysis; the base class runs the SQL from GetSqlString
    /// with the parameters from GetParams and sorts by GetDefaultSort.
    /// </summary>
    public class RptClassSaleAnalysisAppService : BaseReportAppService<RptClassSaleAnalysisDTO>
    {
        /// <summary>
        /// Returns one SQL statement. Subquery cls groups sale lines by top-level class and tax
        /// rate. Subquery total sums all 'A' sale money under the same filters. The outer query
        /// cross-joins them to compute each class's share.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder baseSqlBuilder = new StringBuilder();
            // sell_way 'A' rows feed sale_*, 'B' rows ret_* and 'C' rows giv_*. sum_amt excludes
            // gift money, while sum_qty adds gift quantity. not_tax_amt divides net money by 1
            // plus the day's rate: net 113 at rate 0.13 gives 100, so tax_amt is 13. amt_rate is
            // class sales over the total, for example 300 / 1200 = 0.25, or 0 when the total is 0.
            baseSqlBuilder.Append(@"
                select         cls.item_clsno,
                               cls.item_clsname,
	                           sum(cls.sale_qty) as sale_qty,
	                           sum(cls.sale_amt) as sale_amt,
	                           sum(cls.ret_qty) as ret_qty,
	                           sum(cls.ret_amt) as ret_amt,
                               sum(cls.giv_qty) as giv_qty,
	                           sum(cls.giv_amt) as giv_amt,             
                               sum(cls.pre_amt) as pre_amt,                  
                               sum(cls.sale_qty - cls.ret_qty + cls.giv_qty) as sum_qty,                               
	                           sum(cls.sale_amt - cls.ret_amt ) as sum_amt,
                               isnull(sum((isnull(cls.sale_amt,0) - isnull(cls.ret_amt,0))/(1 + isnull(cls.sale_tax,0))),0) as not_tax_amt,
                               isnull(sum((ISNULL(cls.sale_amt,0) - ISNULL(cls.ret_amt,0)) - ((isnull(cls.sale_amt,0) - isnull(cls.ret_amt,0))/(1 + isnull(cls.sale_tax,0)))),0) as tax_amt,                                                                                      
                               (case isnull(sum(total.sale_amt),0) when 0 then 0 else isnull(sum(cls.sale_amt),0)/total.sale_amt end) as amt_rate --占总金额比例                                                                                                                  
                        FROM
                        ( SELECT
                               t_bd_item_cls.item_clsno,
	                           t_bd_item_cls.item_clsname,                              
	                           isnull(sum(case t_rm_saleflow.sell_way when 'A' then t_rm_saleflow.sale_qnty else 0 end),0) as sale_qty,
	                           isnull(sum(case t_rm_saleflow.sell_way when 'A' then t_rm_saleflow.sale_money else 0 end),0) as sale_amt,                            
	                           isnull(sum(case t_rm_saleflow.sell_way when 'B' then t_rm_saleflow.sale_qnty else 0 end),0) as ret_qty,   
	                           isnull(sum(case t_rm_saleflow.sell_way when 'B' then t_rm_saleflow.sale_money else 0 end),0) as ret_amt,                           
	                           isnull(sum(case t_rm_saleflow.sell_way when 'C' then t_rm_saleflow.sale_qnty else 0 end),0) as giv_qty,
                               isnull(sum(case t_rm_saleflow.sell_way when 'C' then t_rm_saleflow.sale_money else 0 end),0) as giv_amt,
                               isnull(sum((t_rm_saleflow.source_price-t_rm_saleflow.sale_price)*t_rm_saleflow.sale_qnty),0) as pre_amt,
                               day.sale_tax as sale_tax
                          FROM t_rm_saleflow 
                          left join t_da_jxc_daysum day on t_rm_saleflow.item_no=day.item_no and convert(varchar(10),t_rm_saleflow.oper_date,121)=convert(varchar(10),day.oper_date,121) and left(t_rm_saleflow.branch_no,4)=day.branch_no");

            // The item-class, grant and brand conditions are appended directly after this join, so
            // they become extra ON terms of the inner join and drop non-matching sale lines.
            baseSqlBuilder.Append(" inner join t_bd_item_info on t_rm_saleflow.item_no = t_bd_item_info.item_no ");
            // The class value is matched as a prefix, because GetParams appends % to @item_clsno.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                baseSqlBuilder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            // Class and brand access restrictions from the base class are applied to the item
            // table inside the join.
            string itemClsFilterSql = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            baseSqlBuilder.Append(itemClsFilterSql);

            string brandFilter = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            baseSqlBuilder.Append(brandFilter);

            //增加门店类型过滤子商品资料
            baseSqlBuilder.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_saleflow.branch_no ");
            // Branch class and trade-type filters are added to the branch join's ON clause. Their
            // parameters come from GetParams under the same key checks.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                baseSqlBuilder.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps sale lines whose branch number starts with the 4-character number of a
                // branch of the chosen trade type.
                baseSqlBuilder.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            // Classes are joined on the first two characters of the item's class code, so every
            // sub-class rolls up into its top-level class row. The {0} marker receives the WHERE
            // clause built below.
            baseSqlBuilder.Append(@" left join t_bd_item_cls on t_bd_item_cls.item_clsno = LEFT(t_bd_item_info.item_clsno,2)                         
                            left join t_bd_branch_area on t_bd_branch_area.branch_clsno = t_bd_branch_info.branch_clsno
                            {0}
                               GROUP BY 
                                t_bd_item_cls.item_clsno,
                                t_bd_item_cls.item_clsname,
                                day.sale_tax
                        ) cls
                        left join (SELECT
	                           isnull(sum(case t_rm_saleflow.sell_way when 'A' then t_rm_saleflow.sale_money else 0 end),0) as sale_amt                            
                          FROM t_rm_saleflow ");

            // The total subquery repeats the same joins and filters as cls, so the share
            // denominator covers exactly the same sale lines as the numerators.
            baseSqlBuilder.Append(" inner join t_bd_item_info on t_rm_saleflow.item_no = t_bd_item_info.item_no ");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                baseSqlBuilder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            itemClsFilterSql = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            baseSqlBuilder.Append(itemClsFilterSql);

            brandFilter = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            baseSqlBuilder.Append(brandFilter);

            //增加门店类型过滤子商品资料
            baseSqlBuilder.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_saleflow.branch_no ");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                baseSqlBuilder.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                baseSqlBuilder.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            baseSqlBuilder.Append(@" left join t_bd_item_cls on t_bd_item_cls.item_clsno = LEFT(t_bd_item_info.item_clsno,2)                  
                            left join t_bd_branch_area on t_bd_branch_area.branch_clsno = t_bd_branch_info.branch_clsno
                            {0} ) total on 1=1 group by cls.item_clsno,cls.item_clsname,total.sale_amt");

            // Date, branch and branch-grant conditions gather here and are placed as WHERE text
            // into both subqueries.
            StringBuilder filterSql = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
            }
            string filter = string.Empty;
            // Rewrites a percent value given for amt_rate into a fraction, so the filter can
            // compare against the fractional column. For example, "amt_rate > '12.5%'" takes the
            // text between the first quote and %, "12.5", and replaces "12.5%" with "0.125".
            if (conditions.ContainsKey("filter") && !string.IsNullOrEmpty(conditions["filter"].ToObject<string>().Trim()))
            {
                filter = conditions["filter"].ToObject<string>();
                if (filter.Contains("amt_rate") && filter.Substring(filter.IndexOf("amt_rate")).Contains("%"))
                {
                    string temp = filter.Substring(filter.IndexOf("amt_rate"));
                    int st = temp.IndexOf("'") + 1;
                    int end = temp.IndexOf("%");
                    int len = end - st;
                    string p = temp.Substring(st, len);
                    double a = Convert.ToDouble(p) / 100;
                    // The rewritten filter is stored back into the shared conditions dictionary,
                    // so any later reader of conditions sees the fractional form.
                    conditions["filter"] = filter.Replace(p + "%", a.ToString());
                }
            }
            //增加门店类型过滤
            string brcNoFlt = GrantByBranch("t_rm_saleflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            filterSql.Append(brcNoFlt);

            // When no filter text was collected, the placeholders are replaced with an empty
            // string instead of a bare WHERE.
            string filterStr = filterSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", filterSql.ToString()) : "";

            // string.Format fills both {0} markers with the same text. Any literal brace added to
            // the SQL above would make this call throw.
            string sqlStr = string.Format(baseSqlBuilder.ToString(), filterStr);
            return sqlStr;
        }

        /// <summary>
        /// Columns summed across all rows. The share and the pre-tax and tax columns are not in
        /// this list.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// Builds a parameter for each placeholder that GetSqlString emits, using the same key
        /// checks, so no placeholder is left without a value.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            //判断是否有效时间
            var paras = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var searchTimeParam = conditions["beginDate"].ToObject<DateTime?>();
                // If a begin date is present but does not parse to a value, 1900-01-01 is used,
                // which leaves the lower bound open.
                var searchTime = new DateTime(1900, 1, 1);
                if (searchTimeParam.HasValue)
                    searchTime = searchTimeParam.Value;
                paras.Add(new SqlParameter("@beginDate", searchTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var searchTimeParam = conditions["endDate"].ToObject<DateTime?>();
                // An end date that does not parse to a value falls back to 9999-01-01, which
                // leaves the upper bound open.
                var searchTime = new DateTime(9999, 1, 1);
                if (searchTimeParam.HasValue)
                {
                    searchTime = searchTimeParam.Value;
                    // A date-only end value is moved to 3 ms before the next midnight, so the
                    // whole day is included. SQL Server datetime is stored in steps of about 3 ms,
                    // so 23:59:59.999 would round up to the next day.
                    if (searchTime.TimeOfDay == TimeSpan.Zero)
                        searchTime = searchTime.AddDays(1).AddMilliseconds(-3);
                }
                paras.Add(new SqlParameter("@endDate", searchTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch number, item class and branch class get a trailing % to match the LIKE
                // placeholders as prefix searches; for example, "01" matches "0101".
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Trade type is compared with = rather than LIKE, so no % is appended.
                paras.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return paras;
        }

        /// <summary>
        /// Rows are ordered by class code, then class name.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno,item_clsname";
        }
    }

    /// <summary>
    /// Row type for the report. The SQL above selects no branch_*, source_amt, profit_rate or
    /// avg_profit_amt column, so those properties have no value from it.
    /// </summary>
    public class RptClassSaleAnalysisDTO : BaseReportDTO
    {
        private string _branch_no;
        private string _branch_name;
        private string _branch_clsno;
        private string _branch_clsname;
        private string _item_clsno;
        private string _item_clsname;
        private decimal? _sale_qty;
        private decimal? _sale_amt;
        private decimal? _ret_qty;
        private decimal? _ret_amt;
        private decimal? _giv_qty;
        private decimal? _giv_amt;
        private decimal? _source_amt;
        private decimal? _pre_amt;
        private decimal? _sum_qty;
        private decimal? _sum_amt;
        private decimal? _not_tax_amt;
        private decimal? _tax_amt;
        /// <summary>
        /// Holds a fraction of total sales, not a percentage: 0.25 means a quarter.
        /// </summary>
        private decimal? _amt_rate;
        private decimal? _profit_rate;
        private decimal? _avg_profit_amt;

        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        public string branch_clsno
        {
            get { return _branch_clsno; }
            set { _branch_clsno = value; }
        }

        public string branch_clsname
        {
            get { return _branch_clsname; }
            set { _branch_clsname = value; }
        }

        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }

        public decimal? sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }

        public decimal? ret_qty
        {
            get { return _ret_qty; }
            set { _ret_qty = value; }
        }

        public decimal? ret_amt
        {
            get { return _ret_amt; }
            set { _ret_amt = value; }
        }

        public decimal? giv_qty
        {
            get { return _giv_qty; }
            set { _giv_qty = value; }
        }

        public decimal? giv_amt
        {
            get { return _giv_amt; }
            set { _giv_amt = value; }
        }

        /// <summary>
        /// The query selects no source_amt column, so this property gets no value from it.
        /// </summary>
        public decimal? source_amt
        {
            get { return _source_amt; }
            set { _source_amt = value; }
        }

        /// <summary>
        /// Sum of (source price minus sale price) times quantity over the class's sale lines.
        /// </summary>
        public decimal? pre_amt
        {
            get { return _pre_amt; }
            set { _pre_amt = value; }
        }

        /// <summary>
        /// Sale quantity minus return quantity plus gift quantity.
        /// </summary>
        public decimal? sum_qty
        {
            get { return _sum_qty; }
            set { _sum_qty = value; }
        }

        /// <summary>
        /// Sale money minus return money; gift money is not included.
        /// </summary>
        public decimal? sum_amt
        {
            get { return _sum_amt; }
            set { _sum_amt = value; }
        }

        /// <summary>
        /// Net money divided by 1 plus the daily tax rate, with a missing rate treated as 0.
        /// </summary>
        public decimal? not_tax_amt
        {
            get { return _not_tax_amt; }
            set { _not_tax_amt = value; }
        }
        /// <summary>
        /// Net money minus its pre-tax part.
        /// </summary>
        public decimal? tax_amt
        {
            get { return _tax_amt; }
            set { _tax_amt = value; }
        }

        public decimal? amt_rate
        {
            get { return _amt_rate; }
            set { _amt_rate = value; }
        }

        /// <summary>
        /// The query selects no profit_rate column, so this property gets no value from it.
        /// </summary>
        public decimal? profit_rate
        {
            get { return _profit_rate; }
            set { _profit_rate = value; }
        }

        /// <summary>
        /// The query selects no avg_profit_amt column, so this property gets no value from it.
        /// </summary>
        public decimal? avg_profit_amt
        {
            get { return _avg_profit_amt; }
            set { _avg_profit_amt = value; }
        }
    }
}
