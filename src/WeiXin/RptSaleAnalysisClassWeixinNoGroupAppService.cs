/*
 * Builds the SQL and parameters for a sales report that covers only sale lines paid through bills
 * in t_order_bill_weixin, with totals per branch class, branch and item class. It also builds the
 * grid columns that show the report's money fields. GetSqlString and GetParams read the same
 * conditions dictionary. Each optional filter is added to the SQL and given its parameter under
 * the same key check, so the two methods must change together. Query runs the base query and then
 * removes subtotal rows unless hasSum asks for them. The column class adds five amount columns
 * only for operators who hold one of two price rights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// Report service built on BaseGroupReportAppService. It supplies the query text, parameters,
    /// totals and grouping keys through overrides, and filters the returned rows in Query.
    /// </summary>
    public class RptSaleAnalysisClassWeixinNoGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassWeixinDTO>
    {
        /// <summary>
        /// Returns one SQL string whose derived table cls holds one row per branch class, branch
        /// and item class. Optional filters are added here as text, and their values come from
        /// GetParams under the same condition keys.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // pre_amt is (source_price - sale_price) * sale_qnty on non-return lines, so a source
            // price of 10, a sale price of 8 and a quantity of 3 give 6. In the outer select, 10
            // sold and 2 returned give a sum_qty of 8. The {0} slot is filled later by
            // string.Format, so the SQL text must not hold any other braces.
            StringBuilder sbSql = new StringBuilder();

            // The inner derived table takes sale lines that have a matching payment and bill.
            // DISTINCT stops a line with several payment rows from being counted more than once.
            // Sell way 'A' counts as a sale and 'B' as a return. The net tax-free part is
            // sale_money/(1+sale_tax), so 113 at a tax of 0.13 gives 100 net and 13 tax. When
            // sale_tax is null, 0 is used, so 113 gives 113 net.
            sbSql.Append(@"
                select DISTINCT        cls.branch_clsno,
                               cls.branch_clsname,
                               cls.branch_no,
	                           cls.branch_name,	                          
	                           cls.item_clsno,
                               cls.item_clsname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.pre_amt,                  
                               (cls.sale_qty - cls.ret_qty ) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt,
                               cls.not_tax_amt,            --不含税金额 
	                           cls.tax_amt                 --税额      
                        FROM
                        ( SELECT
                               t_bd_branch_info.branch_clsno,
                               t_bd_branch_area.branch_clsname, 
                               a.branch_no,
	                           t_bd_branch_info.branch_name,	                           
                               t_bd_item_cls.item_clsno,
	                           t_bd_item_cls.item_clsname,                              
                               round(sum(case a.sell_way when 'A' then a.sale_qnty else 0 end),4) as sale_qty,   
                               round(sum(case a.sell_way when 'A' then a.sale_money else 0 end),4) as sale_amt,   
                               round(sum(case a.sell_way when 'B' then a.sale_qnty else 0 end),4) as ret_qty,
                               round(sum(case a.sell_way when 'B' then a.sale_money else 0 end),4) as ret_amt,   
                               round(sum(case a.sell_way when 'B' then 0 else ((a.source_price-a.sale_price)*a.sale_qnty) end),4) as pre_amt,
                               round(sum(case a.sell_way when 'B' then -(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0))) else (a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0))) end ),4) as not_tax_amt,
                               round(sum(case a.sell_way when 'B' then -(a.sale_money-(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0)))) else (a.sale_money-(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0)))) end ),4) as tax_amt
                          FROM (select distinct a.flow_no, a.flow_id, a.item_no,a.branch_no,a.oper_date,a.sell_way,a.sale_money,a.sale_qnty,a.source_price,a.sale_price
FROM t_rm_saleflow a with(nolock)
inner JOIN t_rm_payflow pay with(nolock) ON a.flow_no = pay.flow_no
inner JOIN t_order_bill_weixin wx with(nolock) ON pay.flow_no = wx.source_id or pay.voucher_no=wx.source_id ) a"); //用source_id=t_rm_payflow.flow_no查询
            // Text appended next goes straight after this ON condition. Whatever GrantByClass and
            // GrantByBrand return, and the item_clsno filter, therefore become part of this join's
            // ON clause.
            sbSql.Append(@" inner join t_bd_item_info on a.item_no = t_bd_item_info.item_no ");
            //无小组权限条件判断
            var itemClsCondition = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSql.Append(itemClsCondition);
            var itemBrandCondition = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSql.Append(itemBrandCondition);
            // item_clsno is a prefix match because GetParams adds a trailing %, so 01 becomes 01%
            // and matches 01 and 0102.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbSql.Append(@" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            } 
            // The branch filters below attach to this join's ON clause, so sale lines from
            // branches that fail them drop out of the inner join.
            sbSql.Append(@" inner join t_bd_branch_info on t_bd_branch_info.branch_no = a.branch_no ");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbSql.Append(@" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            // Keeps branches whose first four characters of branch_no appear as a branch_no with
            // trade_type equal to @trade_type. A null branch_no is compared as empty text.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                sbSql.Append(@" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            // The {0} slot puts the WHERE clause inside the derived table before GROUP BY, so the
            // date and branch filters act on single sale lines, not on totals. Item class and
            // branch area are left joins, so lines with no matching row still count, with null
            // names.
            sbSql.Append(@" left join t_bd_item_cls on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno                            
                            left join t_bd_branch_area on t_bd_branch_area.branch_clsno = t_bd_branch_info.branch_clsno
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                t_bd_branch_area.branch_clsname,
                                a.branch_no,
                                t_bd_branch_info.branch_name,                                
                                t_bd_item_cls.item_clsno,
                                t_bd_item_cls.item_clsname
                        ) cls ");
            // sbWhere collects conditions that each begin with AND. It stays empty when no date,
            // branch or branch-right text is added.
            StringBuilder sbWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // @beginDate is passed as given, so a date with no time starts the range at
                // midnight.
                sbWhere.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // GetParams moves @endDate to the last second of the day or to the time argument,
                // so this inclusive bound covers the end day.
                sbWhere.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }

            // The alias a aims the branch-right condition at the sale line's branch_no inside the
            // derived table's WHERE.
            var branchCondition = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(branchCondition);

            // WHERE 1=1 lets every collected condition begin with AND. When nothing was collected,
            // {0} becomes empty and no WHERE is written.
            var whereClause = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            // With only beginDate set, for example, {0} becomes WHERE 1=1 AND a.oper_date >=
            // @beginDate, placed just before GROUP BY.
            var sql = string.Format(sbSql.ToString(), whereClause);

            return sql;
        }

        /// <summary>
        /// Select list for the column totals. It covers seven columns and leaves out not_tax_amt
        /// and tax_amt.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }
        /// <summary>
        /// Maps each summed column name to its SUM expression. The keys are the same seven columns
        /// as in GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            var dict = new Dictionary<string, SumExpression>
            {
                {"sale_qty", new SumExpression("SUM(sale_qty)")},
                {"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"ret_qty", new SumExpression("SUM(ret_qty)")},
                {"ret_amt", new SumExpression("SUM(ret_amt)")},
                {"pre_amt", new SumExpression("SUM(pre_amt)")},
                {"sum_qty", new SumExpression("SUM(sum_qty)")},
                {"sum_amt", new SumExpression("SUM(sum_amt)")}
            };

            return dict;
        }

        /// <summary>
        /// Groups by branch class, then by branch. These names match columns of the cls select and
        /// the default sort.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string> { "branch_clsno", "branch_no" };
        }

        /// <summary>
        /// Returns an empty list, so no extra order-by fields are supplied.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            var fileds = new List<string>();
            return fileds;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // When the value cannot be turned into a date, t is null and the fixed early date
                // below is used instead.
                DateTime? t = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (t.HasValue) beginDate = t.Value;
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? t = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (t.HasValue) {
                    // An end date of today or later, when a time argument is given, uses that time
                    // as the bound. Otherwise the bound is the end date plus 23:59:59, and the
                    // far-future default stays when nothing parses.
                    if (DateTime.Compare(t.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // A value at 00:00:00 becomes 23:59:59 of the same day, so the whole end
                        // day is included.
                        endDate = t.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE into a prefix match, so 01 becomes 01% and matches
                // 01, 0101 and 01A.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // No % is added here because the value is compared with = inside the IN subquery.
                parms.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return parms;
        }



        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }
        /// <summary>
        /// Runs the base query, then removes subtotal rows when the caller turns them off.
        /// </summary>
        public override List<RptSaleAnalysisClassWeixinDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // Subtotals are kept when hasSum is absent. When hasSum holds any value other than 1,
            // they are removed.
            var isHasSubTotal = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;

            if (!isHasSubTotal)
            {
                // Subtotal rows are found by the 小计 text in branch_no or branch_clsno. Both
                // columns are checked, and null values are skipped.
                list.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                list.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }

            return list;
        }
    }

    /// <summary>
    /// Adds this report's money columns to a grid column list, based on the operator's price
    /// rights.
    /// </summary>
    public class RptSaleAnalysisClassWeixinNoGroupGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The five settings share the report flag, use the amount formatter and set their
            // positions by orderIndex 7, 9, 15, 16 and 17.
            var col_sale_amt = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisClassWeixinNoGroup", field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            var col_ret_amt = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisClassWeixinNoGroup", field = "ret_amt", title = "退货金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            var col_sum_amt = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisClassWeixinNoGroup", field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            var col_not_tax_amt = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisClassWeixinNoGroup", field = "not_tax_amt", title = "不含税金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            var col_tax_amt = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisClassWeixinNoGroup", field = "tax_amt", title = "税额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            var rights = new OperGrantService();
            // The price rights for operId are read once per call.
            var priceRights = rights.GetPriceRights(operId);
            // Either price right adds the same five columns. An operator with neither right gets
            // none of these columns.
            if (priceRights.Contains(PriceGrantType.进价权限))
            {
                cols.Add(col_sale_amt);
                cols.Add(col_ret_amt);
                cols.Add(col_sum_amt);
                cols.Add(col_not_tax_amt);
                cols.Add(col_tax_amt);
            }
            else if (priceRights.Contains(PriceGrantType.售价权限))
            {
                cols.Add(col_sale_amt);
                cols.Add(col_ret_amt);
                cols.Add(col_sum_amt);
                cols.Add(col_not_tax_amt);
                cols.Add(col_tax_amt);
            }
        }
    }
}
