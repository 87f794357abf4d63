/*
 * Builds the SQL for a report of sales shares by branch and item category. Per branch and category
 * it totals retail, wholesale and gross profit from t_da_jxc_daysum, then divides each figure by
 * the grand total over all rows that pass the same filters. GetSqlString fills the three
 * placeholders of one template (joins, WHERE filters and GROUP BY columns) from the conditions,
 * the operator's branch access and the brand or category data rights. GetParams supplies the bound
 * values that those filters reference, testing the same condition keys. GetSumSqlString and
 * GetDefaultSort give the base report service its total row and sort column.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售类别毛利汇总分析服务实现
    /// </summary>
    public class RptSaleMaxClsRateService : BaseReportAppService<RptSaleClsRateDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Subquery a groups the filtered rows per branch and category. Subquery b repeats the
            // same grouped query and sums it into one row of grand totals, which the comma join
            // attaches to every row of a. Each rate divides a row value by its grand total, gives
            // 0 when that total is 0, and is rounded to four decimals, e.g. pos 200 against
            // pos_amt_all 800 gives rate_pos 0.2500. Rows whose five measures are all zero are
            // dropped. Any literal brace added to this text must be doubled, because it passes
            // through string.Format.
            string sqlString = @"
                SELECT a.*,
                    convert(numeric(16,4), (case when b.pos_amt_all = 0 then 0 else pos/b.pos_amt_all end)) as rate_pos,
                    convert(numeric(16,4), (case when b.pos_qty_all = 0 then 0 else pos_qty/b.pos_qty_all end)) as rate_pos_qty,
                    convert(numeric(16,4), (case when b.so_amt_all = 0 then 0 else so/b.so_amt_all end)) as rate_so,
                    convert(numeric(16,4), (case when b.so_qty_all = 0 then 0 else so_qty/b.so_qty_all end)) as rate_so_qty,
                    convert(numeric(16,4), (case when b.amt_all = 0 then 0 else (pos + so)/b.amt_all end)) as rate_all,
                    convert(numeric(16,4), (case when b.qty_all = 0 then 0 else (pos_qty + so_qty)/b.qty_all end)) as rate_all_qty,
                    convert(numeric(16,4), (case when b.profit_all = 0 then 0 else profit/b.profit_all end)) as rate_profit
                FROM 
                (
		                SELECT
			                a.branch_no, d.branch_name,
			                c.item_clsno,
			                c.item_clsname,
			                sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0)) as pos,
			                sum(pos_qty - pos_ret_qty + pos_send_qty)  as pos_qty,
			                sum(so_amt) as so,
			                sum(so_qty) as so_qty,
			                sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0) + isnull(so_amt,0)) as totalall,
			                sum(pos_qty - pos_ret_qty + so_qty ) as total_qty,
			                sum(avg_profit_amt) as profit 
		                FROM t_da_jxc_daysum a INNER JOIN t_bd_item_info b ON b.item_no = a.item_no
                             {0}

		                WHERE 1=1  AND a.oper_date between @beginDate and @endDate    {1} 
		                GROUP BY  {2}
                )a,
                (
	                    SELECT  sum(w.pos_qty) as pos_qty_all, 
			                sum(w.pos) as pos_amt_all,
                                sum(w.so_qty) as so_qty_all,
			                sum(w.so) as so_amt_all, 
	  	 	                    sum(w.profit) AS  profit_all,
			                sum(w.pos_qty)+sum(w.so_qty) as qty_all,
			                sum(w.pos)+sum(w.so) as amt_all 
	                    FROM (
			                SELECT
	   		                a.branch_no, d.branch_name,
	   		                c.item_clsno,
	   		                c.item_clsname,
	   		                sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0)) as pos,
	   		                sum(pos_qty - pos_ret_qty + pos_send_qty)  as pos_qty,
	   		                sum(so_amt) as so,
	   		                sum(so_qty) as so_qty,
	   		                sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0) + isnull(so_amt,0)) as totalall,
	   		                sum(pos_qty - pos_ret_qty + so_qty ) as total_qty,
	   		                sum(avg_profit_amt) as profit 
			                FROM t_da_jxc_daysum a INNER JOIN t_bd_item_info b ON b.item_no = a.item_no
			                 {0}  
			
			                WHERE 1=1  AND  a.oper_date between @beginDate and @endDate    {1}    
	  		                GROUP BY  {2} 
	                    )w

                )b WHERE a.pos_qty <> 0 or a.pos <> 0 or a.so_qty <> 0 or a.so <> 0 or a.profit <> 0";


            #region 查询条件
            // whereBuilder, innerBuilder and groupBuilder fill {1}, {0} and {2}. Each placeholder
            // occurs in both subqueries, so a and b always share the same joins, filters and
            // grouping.
            StringBuilder whereBuilder = new StringBuilder();
            StringBuilder innerBuilder = new StringBuilder();
            StringBuilder groupBuilder = new StringBuilder();
            groupBuilder.Append(" a.branch_no, d.branch_name, c.item_clsno, c.item_clsname ");

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The alias d refers to the branch join that is appended last.
                whereBuilder.Append(" AND d.branch_no like @branch_no ");
            }

            //经营方式
            if (conditions.ContainsKey("business_type") && !string.IsNullOrEmpty(conditions["business_type"].ToObject<string>().Trim()))
            {
                // business_type sets the category level: "0", "1" and "2" roll item categories up
                // to their first 2, 4 or 6 characters. For example, with "1", an item in category
                // "010203" is counted under "0102". The LEN check drops items whose category code
                // is shorter than the chosen level.
                if (conditions["business_type"].ToObject<string>().Trim().Equals("0"))
                {
                    whereBuilder.Append(" AND LEN(LEFT(b.item_clsno,2))>=2  ");
                    innerBuilder.Append(" INNER JOIN t_bd_item_cls c ON c.item_clsno =LEFT(b.item_clsno,2) ");
                    groupBuilder.Append(" ,LEFT(b.item_clsno,2) ");
                }
                if (conditions["business_type"].ToObject<string>().Trim().Equals("1"))
                {
                    whereBuilder.Append(" AND LEN(LEFT(b.item_clsno,4))>=4  ");
                    innerBuilder.Append(" INNER JOIN t_bd_item_cls c ON c.item_clsno =LEFT(b.item_clsno,4) ");
                    groupBuilder.Append(" ,LEFT(b.item_clsno,4) ");
                }
                if (conditions["business_type"].ToObject<string>().Trim().Equals("2"))
                {
                    whereBuilder.Append(" AND LEN(LEFT(b.item_clsno,6))>=6  ");
                    innerBuilder.Append(" INNER JOIN t_bd_item_cls c ON c.item_clsno =LEFT(b.item_clsno,6) ");
                    groupBuilder.Append(" ,LEFT(b.item_clsno,6) ");
                }
            }

            // If business_type is absent or is any other value, items are joined to their own full
            // category code.
            if (innerBuilder.Length == 0)
            {
                innerBuilder.Append(" INNER JOIN t_bd_item_cls c ON c.item_clsno = b.item_clsno ");
            }

            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // This filter tests the item's own category, not the rolled-up one, against the
                // prefix parameter.
                whereBuilder.Append(" AND  b.item_clsno like @item_clsno  ");
            }
            #region 基础数据访问控制

            //基础数据访问控制
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            //如果不是超员登录
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // In every branch of this block, an empty grant appends "1=2", which makes the
                    // report return no rows.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a branch where IsBranchHeader is true, the report covers the
                        // branches listed under it as header, plus the granted branch itself when
                        // its trade_type is '1'. Other branches see only rows whose first four
                        // characters equal the grant.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            whereBuilder.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereBuilder.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                        whereBuilder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // An area login at "0000" is limited to the granted branches and never sees
                    // branches with trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereBuilder.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        whereBuilder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        whereBuilder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000") //总部（非超管）权限 
                {
                    // At "0000" without area login, an operator without the flag from
                    // SuperGrant_flag loses every branch whose header is not '0000' and every
                    // branch with trade_type '1'. The super flag keeps all branches.
                    if (!string.IsNullOrEmpty(grantBranch))//权限分配单位不为空，不能查询配送中心单据
                    {
                        Domain.Admin.Contract.IOperGrantService _operGrantService = new Domain.Admin.Implement.OperGrantService();
                        bool isSuper = _operGrantService.SuperGrant_flag(currentOperId);//是否有超管权限
                        if (!isSuper)
                        {
                            whereBuilder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                        whereBuilder.Append(" AND 1=2");
                }
            }
            #endregion

            #region 商品品牌 访问控制
            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType type = default(EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType);
            string brandOrItemClsGrantData = default(string);
            var usePriceDataAuth = this.UsePriceDataAuthorization();
            // CheckDataGrant is called even when data authorization is off. Its result and the out
            // values are only used inside the block below.
            var checkDataGrantResult = CheckDataGrant(currentOperId, out type, out brandOrItemClsGrantData);
            if (usePriceDataAuth)
            {
                if (checkDataGrantResult)
                {
                    if (type == Domain.Admin.Contract.DataRightType.brand)
                    {
                        // The system setting brand_one_level_6bit, default "0", decides how brands
                        // are compared. "1" requires an exact brand match.
                        var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level == "1")
                        {
                            whereBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", brandOrItemClsGrantData);
                        }
                        else
                        {
                            // Otherwise, a brand matches when its first two or its first one
                            // character is in the granted list, e.g. brand "0312" matches a grant
                            // of "03".
                            whereBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", brandOrItemClsGrantData);
                        }
                    }
                    else if (type == Domain.Admin.Contract.DataRightType.itemCls)
                    {
                        whereBuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", brandOrItemClsGrantData);
                    }
                }
                else
                {
                    // When data authorization is on but no grant is found, the report returns no
                    // rows.
                    whereBuilder.Append(" AND 1=2");
                }
            }
            #endregion
            // The branch join is added after the category join, so it follows it in {0}. It
            // supplies branch_name and the d.branch_no used by the branch filter.
            innerBuilder.Append(" INNER JOIN t_bd_branch_info d on d.branch_no = a.branch_no ");
            #endregion

            string where = whereBuilder.Length > 0 ? whereBuilder.ToString() : "";
            // string.Format calls ToString on each builder and puts the same text into both
            // subqueries.
            var sql = string.Format(sqlString, innerBuilder, where, groupBuilder);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            return @"SUM(pos) AS pos
                    ,SUM(pos_qty) AS pos_qty
                    ,SUM(so) AS so
                    ,SUM(so_qty) AS so_qty
                    ,SUM(totalall) AS totalall
                    ,SUM(total_qty) AS total_qty
                    ,SUM(profit) AS profit";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// The two date parameters are always added because the template always references them.
        /// The branch and category parameters are added only when GetSqlString adds the LIKE
        /// clauses that use them.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime defaultBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime defaultEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? conditionDate;
            // A blank value, or one that does not convert to a date, leaves the default of
            // 1900-01-01 for the start and 9999-01-01 for the end.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conditionDate = conditions["beginDate"].ToObject<DateTime?>();
                if (conditionDate.HasValue)
                    defaultBeginDate = conditionDate.Value;
            }
            parameters.Add(new SqlParameter("@beginDate", defaultBeginDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionDate = conditions["endDate"].ToObject<DateTime?>();
                if (conditionDate.HasValue)
                {
                    defaultEndDate = conditionDate.Value;
                }
            }
            parameters.Add(new SqlParameter("@endDate", defaultEndDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes the LIKE a prefix match, e.g. branch "00" becomes "00%".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
    }
}
