/*
 * Builds a stocktake analysis report grouped by branch and item brand for the shared report base.
 * RptPDSheetAnalysisBrandAppService writes the SQL with its optional filters in GetSqlString, and
 * GetParams supplies the values for the placeholders that text uses, so the two must stay in step.
 * The query joins stocktake sheets, summary lines, item records, brand names and branch records,
 * then sums quantities and money per branch and brand. RptPDSheetAnalysisBrandDTO carries one
 * result row under the same names as the column aliases.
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
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Report service whose result rows are RptPDSheetAnalysisBrandDTO; the base class calls these
    /// overrides for SQL, parameters, totals and default sort.
    /// </summary>
    public class RptPDSheetAnalysisBrandAppService : BaseReportAppService<RptPDSheetAnalysisBrandDTO>
    {
        /// <summary>
        /// Returns the full SELECT with user filters, branch scope and brand data rights spliced
        /// into {0}. A branch with no rights gets " AND 1=2", which returns nothing.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            #region 构造sql语句
            // Groups by the full branch number, not a prefix. The LEFT JOIN keeps items with no
            // brand record, showing the brand code in place of a name. check_notax_amt sums
            // in_price × check_qty × tax / (1 + tax); a counted value of 113 at a rate of 0.13
            // gives 13. plus_amt is counted sale value minus counted cost, for example 500 - 300 =
            // 200.
            string sbSqlQuery = @" 
                              SELECT    
			                        t_im_check_sum.branch_no,
                                 t_bd_branch_info.branch_name,
                                 t_bd_item_info.item_brand as item_brand,
                                 ISNULL(t_bd_item_brand.item_brandname,t_bd_item_info.item_brand) as item_brandname, 
                                 sum(t_im_check_sum.stock_qty) as stock_qty,   
                                 sum(t_im_check_sum.check_qty) as check_qty,   
                                 sum(t_im_check_sum.balance_qty) as balance_qty,   
                                 sum(t_im_check_sum.in_price * t_im_check_sum.check_qty) as check_amt,  
                                 sum(t_im_check_sum.sale_price * t_im_check_sum.check_qty) as check_sale_amt,  
                                 sum(t_im_check_sum.in_price * t_im_check_sum.check_qty * t_bd_item_info.purchase_tax/ ( 1 +  t_bd_item_info.purchase_tax)) as check_notax_amt,  
                                 sum(t_im_check_sum.in_price * t_im_check_sum.balance_qty) as balance_amt,
                                 sum(t_im_check_sum.sale_price * t_im_check_sum.balance_qty) as balance_sale_amt,
			                     plus_amt = sum(t_im_check_sum.sale_price * t_im_check_sum.check_qty) - sum(t_im_check_sum.in_price * t_im_check_sum.check_qty)
                            FROM t_im_check_init,   
                                 t_im_check_sum,
                                 t_bd_item_info LEFT JOIN t_bd_item_brand ON (t_bd_item_brand.item_brand= t_bd_item_info.item_brand),
                                 t_bd_branch_info
                           WHERE 
                                 ( t_im_check_init.sheet_no = t_im_check_sum.sheet_no ) and
                                 ( t_im_check_sum.item_no = t_bd_item_info.item_no ) and
                                 ( t_im_check_sum.branch_no = t_bd_branch_info.branch_no ) and  
                                 ( t_im_check_init.oper_date between @beginDate and @endDate )
                                 {0}
                           group by 
                                 t_im_check_sum.branch_no,
                                 t_bd_branch_info.branch_name,   
                                 t_bd_item_info.item_brand,
                                 ISNULL(t_bd_item_brand.item_brandname,t_bd_item_info.item_brand)";

            // Collects the optional AND clauses that replace {0}; with no filters it stays empty.
            StringBuilder sbCriteria = new StringBuilder();

            //查询条件
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Emitted only when GetParams adds @sheet_no under the same test; the value ends
                // in %, so this is a prefix match.
                sbCriteria.Append(" AND t_im_check_init.sheet_no like @sheet_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Paired with @branch_no from GetParams, which is a prefix pattern.
                sbCriteria.Append(" AND t_im_check_sum.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Filters by brand code prefix; @item_brand is added by GetParams under the same
                // non-blank test.
                sbCriteria.Append(" AND t_bd_item_info.item_brand like @item_brand ");
            }

            //默认选中时进行过滤
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                // Added only when the flag is present and true. Rows with a zero difference are
                // then dropped.
                sbCriteria.Append(" and t_im_check_sum.balance_qty<>0  ");

            }


            //品牌库存 --不能查别的连锁的数据
            string grantCond = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" has no branch scope; otherwise branch "0000" is limited only with an
            // area login, and any other branch always is.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000") //连锁登录
                {
                    if (!string.IsNullOrEmpty(grantCond))
                    {
                        // grantCond is written straight into the SQL text, so it must already be a
                        // valid literal for the four-character prefix comparison.
                        sbCriteria.AppendFormat(" AND left(t_im_check_sum.branch_no,4)={0}", grantCond);
                    }
                    else
                        sbCriteria.Append(" AND 1=2");
                }
                else if (isAreaLogin && currentBranchNo == "0000")//--工作站登录  
                {
                    if (!string.IsNullOrEmpty(grantCond))
                    {
                        // For an area login at "0000", grantCond is used as an IN list of allowed
                        // prefixes, and an empty one gives no rows.
                        sbCriteria.AppendFormat(" AND left(t_im_check_sum.branch_no,4) IN({0})", grantCond);
                    }
                    else
                        sbCriteria.Append(" AND 1=2");
                }
            }

            DataRightType dataRightType = default(DataRightType);
            string approvalValueNos = null;

            // The data-rights filter is applied only when this setting is on, although the grant
            // is always looked up.
            bool useDataAuth = UsePriceDataAuthorization();
            bool hasGrant = CheckDataGrant(currentOperId, out dataRightType, out approvalValueNos);

            if (useDataAuth)
            {
                if (hasGrant)
                {
                    // Only Brand rights add a filter here; a granted operator with any other right
                    // type is not narrowed further.
                    if (dataRightType == DataRightType.Brand)
                    {
                        //根据参数 brand_one_level_6bit 来判断 取 6位 和 2位 （还是 2位和1位）
                        var brandOneLeveSubstring = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                        // brand_one_level_6bit defaults to "0"; only "1" compares whole brand
                        // codes against approvalValueNos.
                        if (brandOneLeveSubstring == "1")//取6位
                        {
                            sbCriteria.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", approvalValueNos);
                        }
                        else //取1、2位
                        {
                            // Otherwise a brand passes when its first two or first one characters
                            // are in the approved list.
                            sbCriteria.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", approvalValueNos);
                        }
                    }
                }
                else
                {
                    // Set only when data rights are on and the operator has no grant, so the
                    // report comes back empty.
                    sbCriteria.Append(" AND 1=2");
                }


            }

            // The SQL text holds no braces apart from {0}, which string.Format needs here.
            string result = string.Format(sbSqlQuery, sbCriteria.ToString());

            #endregion
            return result;
        }


        /// <summary>
        /// Totals over the result columns; the check_* and plus_amt columns are left out of the
        /// totals row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,
                     SUM(balance_qty) AS balance_qty,SUM(balance_amt) AS balance_amt,SUM(balance_sale_amt) AS balance_sale_amt";
        }


        /// <summary>
        /// Builds parameters matching GetSqlString: both dates always, and branch, sheet and brand
        /// prefixes only when given.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> listParam = new List<SqlParameter>();

            //默认时间(也要用日期格式化)
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            // Default end when no end date is supplied, so an open range reaches every stocktake
            // sheet.
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);

            //格式化开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate.HasValue) beginTime = beginDate.Value;
            }
            // Added whether or not a begin date was given, because the BETWEEN clause always needs
            // it.
            listParam.Add(new SqlParameter("@begindate", beginTime));

            //格式化截至日期，为了保证当天的数据能算进去，需要在查询出来的日期后面添加23小时59分59秒 
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate.HasValue)
                {
                    var enddate = endDate.Value;
                    var now = DateTime.Now;
                    // An end date of today or later uses the supplied time as the cutoff when
                    // present; otherwise the date is pushed to 23:59:59 of that day.
                    if (DateTime.Compare(enddate, now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // Makes the whole end day count, since oper_date values later that day
                        // would fall outside a plain midnight bound.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            listParam.Add(new SqlParameter("@enddate", endTime));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The trimmed brand code plus % gives a prefix match for the item_brand LIKE
                // clause.
                listParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            


            return listParam;
        }


        protected override string GetDefaultSort()
        {
            // Sorts by branch, then brand, using the column aliases of the result.
            return "branch_no,item_brand";
        }

    }


    /// <summary>
    /// One result row; property names match the SELECT aliases and all numeric values are nullable
    /// decimals.
    /// </summary>
    public class RptPDSheetAnalysisBrandDTO : BaseReportDTO
    {
        private string _branch_no;

        public string branch_no { get { return _branch_no; } set { _branch_no = value; } }

        private string _branch_name;

        public string branch_name { get { return _branch_name; } set { _branch_name = value; } }

        private string _item_brand;

        public string item_brand { get { return _item_brand; } set { _item_brand = value; } }
        private string _item_brandname;

        public string item_brandname { get { return _item_brandname; } set { _item_brandname = value; } }
        private decimal? _check_qty;

        public decimal? check_qty { get { return _check_qty; } set { _check_qty = value; } }
        private decimal? _check_amt;

        public decimal? check_amt { get { return _check_amt; } set { _check_amt = value; } }
        private decimal? _check_notax_amt;

        public decimal? check_notax_amt { get { return _check_notax_amt; } set { _check_notax_amt = value; } }
        private decimal? _check_sale_amt;

        public decimal? check_sale_amt { get { return _check_sale_amt; } set { _check_sale_amt = value; } }
        private decimal? _plus_amt;

        /// <summary>
        /// Holds counted sale value minus counted cost for the branch and brand.
        /// </summary>
        public decimal? plus_amt { get { return _plus_amt; } set { _plus_amt = value; } }

        private decimal? _stock_qty;

        public decimal? stock_qty { get { return _stock_qty; } set { _stock_qty = value; } }

        private decimal? _balance_qty;

        public decimal? balance_qty { get { return _balance_qty; } set { _balance_qty = value; } }

        private decimal? _balance_amt;

        public decimal? balance_amt { get { return _balance_amt; } set { _balance_amt = value; } }
        private decimal? _balance_sale_amt;

        public decimal? balance_sale_amt { get { return _balance_sale_amt; } set { _balance_sale_amt = value; } }




    }
}
