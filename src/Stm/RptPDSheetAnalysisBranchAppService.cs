/*
 * Builds a per-branch-prefix stocktake analysis report and decides which of its money columns a
 * given operator sees. RptPDSheetAnalysisBranchAppService supplies the base report with SQL text,
 * matching parameters, a totals expression and a default sort. The SQL joins stocktake sheets,
 * their summary lines and item records, then groups by the first four characters of the branch
 * number and by purchase tax rate. The criteria string and the parameter list are built by
 * separate methods and must stay in step, since every @name used in the text needs a parameter.
 * RptPDSheetAnalysisBranchDTO holds one result row, and RptPDSheetAnalysisBranchGridColumnCtrl
 * appends cost or retail amount columns according to the operator's price rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Report service whose result rows are RptPDSheetAnalysisBranchDTO; the base class calls the
    /// overrides below to get SQL, parameters, totals and sort order.
    /// </summary>
    public class RptPDSheetAnalysisBranchAppService : BaseReportAppService<RptPDSheetAnalysisBranchDTO>
    {
        /// <summary>
        /// Returns the finished SELECT: the fixed query with every optional filter spliced into its
        /// {0} slot. Filters come from the user's conditions, then the operator's branch scope,
        /// then brand or category data rights. A branch with no rights ends up with " AND 1=2",
        /// which empties the result instead of widening it.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            #region 构造sql语句

            StringBuilder sbSqlQuery = new StringBuilder();

            // Rows are keyed by the four-character branch prefix, so branches sharing a prefix
            // fold into one row, and the name is looked up for that prefix.
            sbSqlQuery.Append("SELECT left(b.branch_no,4) as branch_no,dbo.fn_get_branch_name(left(b.branch_no,4)) as branch_name,"); 
            sbSqlQuery.Append("sum(b.stock_qty) as stock_qty,sum(b.check_qty) as check_qty,sum(b.balance_qty) as balance_qty,"); 
            // isnull(b.in_price, c.price) falls back to the item's price when the line has no
            // purchase price, so those lines still add to in_amt and inPrice.
            sbSqlQuery.Append("sum(isnull(b.in_price,c.price)  *  b.balance_qty) as in_amt,sum(isnull(b.in_price,c.price)  *  b.check_qty) AS  inPrice,"); 
            // Splits the counted cost by the item's tax rate, with a null rate read as 0. For a
            // counted cost of 1000 and a rate of 0.13, not_tax_inPrice is 1000 × 0.87 = 870 and
            // purchase_tax_amt is 1000 × 0.13 = 130.
            sbSqlQuery.Append("(sum(isnull(b.in_price,c.price)*b.check_qty)*(1-isnull(c.purchase_tax,0))) AS not_tax_inPrice,isnull(c.purchase_tax,0) as purchase_tax,(sum(isnull(b.in_price,c.price)*b.check_qty)*isnull(c.purchase_tax,0)) as purchase_tax_amt,"); 
            sbSqlQuery.Append("sum(b.sale_price  *  b.check_qty) AS salePrice,sum(b.sale_price  *  b.balance_qty) as sale_amt ");
            // Comma joins act as inner joins through the WHERE clause, so only summary lines with
            // both a sheet header and an item record count; items whose combine_sta is '1' are
            // left out.
            sbSqlQuery.Append("  FROM t_im_check_init a,t_im_check_sum b,t_bd_item_info c  ");
            sbSqlQuery.Append("  WHERE ( a.sheet_no = b.sheet_no ) and (b.item_no = c.item_no) and c.combine_sta<>'1' ");
            // Both date parameters are always added by GetParams. {0} is the placeholder for
            // sbCriteria, so the SQL text must hold no other braces or string.Format will fail.
            sbSqlQuery.Append("  and ( a.oper_date between @begindate and @enddate ) {0}");
            // Grouping also by c.purchase_tax gives a prefix one row per distinct tax rate; a
            // prefix with items at 0.09 and 0.13 yields two rows.
            sbSqlQuery.Append(" group by left(b.branch_no,4),c.purchase_tax");

            // Collects the optional AND clauses. A balance_qty condition adds balance_qty>0 for a
            // positive value or balance_qty<0 for a negative one, and 0 adds nothing.
            StringBuilder sbCriteria = new StringBuilder();

            //查询条件
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Appended only when GetParams also adds @sheet_no, under the same non-blank test;
                // the parameter carries a trailing %, so this is a prefix match.
                sbCriteria.Append(" AND a.sheet_no like @sheet_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Like @sheet_no, @branch_no is a prefix pattern built by GetParams under the
                // identical test.
                sbCriteria.Append(" AND b.branch_no like @branch_no");
            }

            //默认选中时进行过滤
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                // Added only when the flag is present and true. False or absent keeps rows whose
                // difference is zero.
                sbCriteria.Append("  and b.balance_qty<>0  ");

            }

            //是否是有效库存
            if (conditions.ContainsKey("balance_qty"))
            {
                //正值 负值
                if(conditions["balance_qty"].ToObject<int>()>0)
                sbCriteria.Append(" AND b.balance_qty>0 ");
                else if(conditions["balance_qty"].ToObject<int>()<0)
                sbCriteria.Append(" AND b.balance_qty<0 ");
            }

            //品牌库存 --不能查别的连锁的数据
            string grantCond = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips the branch scope entirely and sees every branch.
            if (currentOperId != "1001")
            {
                // For any branch other than "0000", rows must equal grantCond on the
                // four-character prefix; an empty grantCond gives no rows.
                if (currentBranchNo != "0000") //连锁登录
                {
                    if (!string.IsNullOrEmpty(grantCond))
                    {
                        // grantCond is pasted into the SQL text as is, so it must already be a
                        // valid SQL literal for the comparison.
                        sbCriteria.AppendFormat(" AND left(b.branch_no,4)={0}", grantCond);
                    }
                    else
                        sbCriteria.Append(" AND 1=2");
                }
                else if (isAreaLogin && currentBranchNo == "0000")//--工作站登录  
                {
                    // Branch "0000" with an area login may see a list of prefixes, so grantCond is
                    // used as an IN list; "0000" without an area login gets no branch restriction.
                    if (!string.IsNullOrEmpty(grantCond))
                    {
                        sbCriteria.AppendFormat(" AND left(b.branch_no,4) IN({0})", grantCond);
                    }
                    else
                        sbCriteria.Append(" AND 1=2");
                }
            }

            // Initial values, overwritten by the out parameters of CheckDataGrant.
            DataRightType dataRightType = default(DataRightType);
            string approvalValueNos = null;

            // The data-rights filter below is applied only when this setting is on, even though
            // the grant is always looked up.
            bool useDataAuth = UsePriceDataAuthorization();
            bool hasGrant = CheckDataGrant(currentOperId, out dataRightType, out approvalValueNos);

            // With data rights on, an operator without a grant gets " AND 1=2"; with a grant, only
            // Brand and Cat right types add a filter, and any other type adds none.
            if (useDataAuth)
            {
                if (hasGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        //根据参数 brand_one_level_6bit 来判断 取 6位 和 2位 （还是 2位和1位）
                        var brandOneLeveSubstring = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                        // The brand_one_level_6bit setting defaults to "0"; only the value "1"
                        // switches to matching whole brand codes.
                        if (brandOneLeveSubstring == "1")//取6位
                        {
                            // approvalValueNos is inserted as an IN list, so it must already be a
                            // comma-separated list of SQL literals.
                            sbCriteria.AppendFormat(" AND (c.item_brand IN({0})) ", approvalValueNos);
                        }
                        else //取1、2位
                        {
                            // Otherwise a brand passes when its first two or its first one
                            // characters are in the approved list, so one approved code can admit
                            // several brands.
                            sbCriteria.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", approvalValueNos);
                        }
                    }
                    else if (dataRightType == DataRightType.Cat)
                    {
                        // Category rights use the same one- or two-character prefix test on the
                        // item class number.
                        sbCriteria.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", approvalValueNos);
                    }

                }
                else
                {
                    // Set only when data rights are on and the operator has no grant.
                    sbCriteria.Append(" AND 1=2");
                }


            }




            // Fills {0} with the joined criteria; with no filters it becomes an empty string and
            // the query keeps only the date range.
            string result = string.Format(sbSqlQuery.ToString(), sbCriteria.ToString());

            #endregion
            return result;
        }


        /// <summary>
        /// Totals expression applied by the base report over the result columns; purchase_tax is a
        /// rate and is left out.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,
                     SUM(balance_qty) AS balance_qty,SUM(in_amt) AS in_amt,SUM(sale_amt) AS sale_amt,SUM(inPrice) AS inPrice,SUM(salePrice) AS salePrice,
                     SUM(not_tax_inPrice) AS not_tax_inPrice,SUM(purchase_tax_amt) AS purchase_tax_amt";
        }


        /// <summary>
        /// Builds the SqlParameter list for the placeholders that GetSqlString may emit; time is an
        /// optional cutoff used for ranges that reach today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> listParam = new List<SqlParameter>();

            //默认时间(也要用日期格式化)
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            // Used when no end date is given, so the default range has no practical upper bound.
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);

            //格式化开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate.HasValue) beginTime = beginDate.Value;
            }
            // Added even without a begin date, because the SQL always refers to @begindate.
            listParam.Add(new SqlParameter("@begindate", beginTime));

            //格式化截至日期，为了保证当天的数据能算进去，需要在查询出来的日期后面添加23小时59分59秒 
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate.HasValue)
                {
                    var enddate = endDate.Value;
                    var now = DateTime.Now;
                    // An end date of today or later is cut off at the supplied time, when there is
                    // one, rather than at the end of that day.
                    if (DateTime.Compare(enddate, now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // Earlier end dates, or any end date when time is null, cover the whole
                        // day: a given day becomes that day at 23:59:59.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // Always added, like @begindate, because the BETWEEN clause needs it.
            listParam.Add(new SqlParameter("@enddate", endTime));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % turns the LIKE into a prefix match; "01" becomes "01%".
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Same prefix pattern for the sheet number, added under the same test that emits
                // the clause.
                listParam.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            


            return listParam;
        }


        /// <summary>
        /// Sorts by the branch_no alias of the result, which holds the four-character prefix.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

    }


    /// <summary>
    /// One result row; every property name matches a column alias in the SELECT, and all numeric
    /// columns are nullable decimals since SUM can return NULL.
    /// </summary>
    public class RptPDSheetAnalysisBranchDTO : BaseReportDTO
    {

        
       
        private string _branch_no;

        public string branch_no { get { return _branch_no; } set { _branch_no = value; } }
     

        private string _branch_name;

        public string branch_name { get { return _branch_name; } set { _branch_name = value; } }

        private decimal? _stock_qty;
        public decimal? stock_qty { get { return _stock_qty; } set { _stock_qty = value; } }

        private decimal? _check_qty;
        public decimal? check_qty { get { return _check_qty; } set { _check_qty = value; } }

        private decimal? _balance_qty;
        public decimal? balance_qty { get { return _balance_qty; } set { _balance_qty = value; } }
        private decimal? _in_amt;
        public decimal? in_amt { get { return _in_amt; } set { _in_amt = value; } }
        private decimal? _sale_amt;
        public decimal? sale_amt { get { return _sale_amt; } set { _sale_amt = value; } }
        private decimal? _salePrice;
        public decimal? salePrice { get { return _salePrice; } set { _salePrice = value; } }
        private decimal? _inPrice;
        public decimal? inPrice { get { return _inPrice; } set { _inPrice = value; } }

        private decimal? _not_tax_inPrice;
        public decimal? not_tax_inPrice { get { return _not_tax_inPrice; } set { _not_tax_inPrice = value; } }

        private decimal? _purchase_tax;
        public decimal? purchase_tax { get { return _purchase_tax; } set { _purchase_tax = value; } }

        private decimal? _purchase_tax_amt;
        public decimal? purchase_tax_amt { get { return _purchase_tax_amt; } set { _purchase_tax_amt = value; } }

        

        
    }

    /// <summary>
    /// Adds the money columns of this report to an operator's grid according to the operator's
    /// price rights.
    /// </summary>
    public class RptPDSheetAnalysisBranchGridColumnCtrl : BaseGridColumnCtrl
    {


        /// <summary>
        /// Lets the base class handle cols first, then appends up to seven column settings; all
        /// share the flag "RptPDSheetAnalysisBranch" and take positions 12 to 18 through
        /// orderIndex.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService _operGrantService = new OperGrantService();
            // Each setting's field names a DTO property, so renaming a property also means
            // changing the matching field here.
            t_sys_grid_column_setting purchaseAmt = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBranch",
                field = "in_amt",
                title = "盈亏金额（进价）",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            t_sys_grid_column_setting saleAmt = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBranch",
                field = "sale_amt",
                title = "盈亏金额（售价）",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            t_sys_grid_column_setting salePrice = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBranch",
                field = "salePrice",
                title = "盘点金额（售价）",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting purchasePrice = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBranch",
                field = "inPrice",
                title = "盘点金额（进价）",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };

            t_sys_grid_column_setting notax_inPrice = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBranch",
                field = "not_tax_inPrice",
                title = "不含税进价盘点金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };

            // The only setting with the "rate" formatter, since purchase_tax is a rate and not an
            // amount.
            t_sys_grid_column_setting purchaseTax = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBranch",
                field = "purchase_tax",
                title = "税率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "rate",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };

            t_sys_grid_column_setting purchaseTaxAmt = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBranch",
                field = "purchase_tax_amt",
                title = "税额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            // Columns are chosen from the operator's price rights; an empty list adds no money
            // columns.
            List<PriceGrantType> priceGrants = _operGrantService.GetPriceRights(operId);
            //成本、零售两个都可见
            if (priceGrants.Contains(PriceGrantType.All))
            {
                cols.Add(purchaseAmt);
                cols.Add(saleAmt);
                cols.Add(salePrice);
                cols.Add(purchasePrice);
                cols.Add(notax_inPrice);
                cols.Add(purchaseTax);
                cols.Add(purchaseTaxAmt);
            }
            else
            {
                //成本可见
                if (priceGrants.Contains(PriceGrantType.Cost))
                {
                    // Cost rights add the five purchase-side columns, including tax rate and tax
                    // amount.
                    cols.Add(purchaseAmt);
                    cols.Add(purchasePrice);
                    cols.Add(notax_inPrice);
                    cols.Add(purchaseTax);
                    cols.Add(purchaseTaxAmt);
                }
                //零售可见
                if (priceGrants.Contains(PriceGrantType.Retail))
                {
                    // Retail rights add the two sale-side columns; an operator with both Cost and
                    // Retail but not All still ends up with all seven.
                    cols.Add(saleAmt);
                    cols.Add(salePrice);
                }
            }

        }
    }
}
