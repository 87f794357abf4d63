/*
 * Builds the SQL, default sort, totals expression and parameter list for a batch-level receipt,
 * sale and stock report on consignment goods, and the BaseReportAppService base class uses them to
 * run the report. GetSqlString reads each row of t_im_batch joined to branch, supplier, item,
 * category and sale-way lookups, and derives settlement, receipt, cost and margin figures from the
 * batch's in_price. Its filters and the parameters from GetParams share condition names, so a
 * filter clause is written only when its parameter is also produced. The two date parameters are
 * produced on every call. GetSumSqlString refers to the query's column aliases, so the two must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 联营商品批次进销存查询
    /// </summary>
    public class RptConsignmentQueryBatchInvoicingAppService : BaseReportAppService<RptConsignmentQueryBatchInvoicingDTO>
    {
        /// <summary>
        /// 组装查询语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(
            Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //返回SQL语句
            string str_return_sql = string.Empty;
            //查询sql
            StringBuilder sql = new StringBuilder();
            #region 基本SQL
            // Every amount built on in_price uses the batch's own purchase price. For out_amt 100,
            // out_qty 8 and in_price 10, cost_amt is 80, avg_profit_amt is 20 and avg_rate is
            // 20/100 = 0.2. The CASE returns 0 when out_amt is 0 instead of dividing by zero.
            // mo_qty and mo_amt are constant zeros, and dx_unsettle_qty is dx_qty minus al_qty.
            // The {0} after WHERE 1=1 receives the AND clauses built below, so an empty filter
            // list still forms valid SQL.
            sql.Append(
                    @"SELECT
                             a.flow_id
                            ,b.branch_no AS branch_no
                            ,b.branch_name AS branch_name
                            ,c.supcust_no AS supcust_no
                            ,c.sup_name AS supcust_name
                            ,e.item_clsno AS item_clsno
                            ,e.item_clsname AS item_clsname
                            ,a.item_no AS item_no
                            ,d.item_name AS item_name
							,a.batch_no AS batch_no
							,a.oper_date AS oper_date
							,a.settle_qty AS settle_qty
							,a.in_price AS settle_price
							,settle_amt=a.settle_qty * a.in_price
							,a.in_qty AS in_qty
							,in_amt=a.in_qty * a.in_price
							,a.out_qty AS out_qty
							,a.out_amt AS out_amt
							,a.sale_qty AS sale_qty
							,a.sale_amt AS sale_amt
					        ,cost_amt= a.out_qty * a.in_price
							,avg_profit_amt=a.out_amt - (a.out_qty * a.in_price)
							,avg_rate=CASE a.out_amt WHEN 0 THEN 0 ELSE (a.out_amt - (a.out_qty * a.in_price)) / a.out_amt END
							,0.00 AS mo_qty
							,0.00 AS mo_amt
							,a.oo_qty AS oo_qty
							,a.oo_amt AS oo_amt
							,a.ro_qty AS ro_qty
							,a.ro_amt AS ro_amt
							,a.trans_no AS trans_no
							,f.code_name AS supcust_sale_way
							,d.purchase_spec AS purchase_spec
							,d.unit_no AS unit_no
                            ,d.item_size AS item_size
                            ,d.product_area AS product_area
							--,d.purchase_tax AS purchase_tax
                            ,dbo.fn_get_item_tax(d.item_no,b.branch_no,'','1',d.purchase_tax,d.sale_tax) as purchase_tax
							,dx_settle_qty=a.dx_qty
							,dx_unsettle_qty =a.dx_qty-a.al_qty
							,a.paid_flag AS paid_flag
                            FROM t_im_batch AS a
                            LEFT JOIN t_bd_branch_info AS b ON a.branch_no=b.branch_no
                            LEFT JOIN t_bd_supcust_info AS c ON a.supcust_no=c.supcust_no
                            LEFT JOIN t_bd_item_info AS d ON a.item_no=d.item_no
                            LEFT JOIN t_bd_item_cls AS e ON d.item_clsno=e.item_clsno
                            LEFT JOIN t_bd_base_code AS f ON (f.type_no='SW' AND a.sale_way=f.code_id)
                            WHERE 1=1 {0}");
            #endregion

            #region 查询条件
            //查询条件
            StringBuilder condition = new StringBuilder();

            // A condition counts only when its key exists and its trimmed text is non-empty, so a
            // blank or whitespace value adds no clause. Each clause here needs the parameter of
            // the same name, which GetParams creates under the same test.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.oper_date <= @endDate");
            }

            // Code filters use LIKE because GetParams appends % to the value, which gives prefix
            // matching: a branch_no of 01 matches 01, 0101 and 01A.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condition.Append(" AND e.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.item_no LIKE @item_no");
            }
            #endregion

            //转化SQL
            str_return_sql = string.Format(sql.ToString(), condition);
            return str_return_sql;
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by flow_id, a column of the SELECT in GetSqlString; the sort key must stay
            // among the query's output columns.
            return "flow_id";
        }

        /// <summary>
        /// 封装sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Aggregates the report's output columns by alias, so every name here must exist in
            // the GetSqlString SELECT. Per-row ratios and prices such as avg_rate and settle_price
            // are left out, and only additive quantities and amounts are totalled. mo_qty and
            // mo_amt always sum to zero.
            string strTotalSql = @"SUM(settle_qty) AS settle_qty
,SUM(settle_amt) AS settle_amt
,SUM(in_qty) AS in_qty
,SUM(in_amt) AS in_amt
,SUM(out_qty) AS out_qty
,SUM(out_amt) AS out_amt
,SUM(sale_qty) AS sale_qty
,SUM(sale_amt) AS sale_amt
,SUM(cost_amt) AS cost_amt
,SUM(avg_profit_amt) AS avg_profit_amt
,SUM(mo_qty) AS mo_qty
,SUM(mo_amt) AS mo_amt
,SUM(ro_qty) AS ro_qty
,SUM(ro_amt) AS ro_amt
,SUM(dx_settle_qty) AS dx_settle_qty
,SUM(dx_unsettle_qty) AS dx_unsettle_qty";
            return strTotalSql;
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // These are the fallbacks when a date condition is missing, blank or not readable as a
            // date: a far-past begin and a far-future end keep the range open on that side.
            DateTime bTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime eTime = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var choose_sendDateBegin = conditions["beginDate"].ToObject<DateTime?>();
                if (choose_sendDateBegin.HasValue)
                    bTime = choose_sendDateBegin.Value;
            }
            // @beginDate is added on every call, as a yyyy-MM-dd string with no time part, even
            // when GetSqlString wrote no begin-date clause.
            paramList.Add(new SqlParameter("@beginDate", bTime.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var choose_sendDateBegin = conditions["endDate"].ToObject<DateTime?>();
                // When the chosen end date is today or later and a time was supplied, that time
                // becomes the upper bound. Otherwise the end date is moved to 23:59:59 of the same
                // day, so a date-only value covers the whole day. If the end date cannot be read,
                // the far-future default remains.
                if (choose_sendDateBegin.HasValue)
                    if (choose_sendDateBegin.Value >= DateTime.Now.Date && time != null)
                    {
                        eTime = time.Value;
                    }
                    else
                    {
                        eTime = choose_sendDateBegin.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
            }
            paramList.Add(new SqlParameter("@endDate", eTime));
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Builds a prefix pattern for LIKE from the trimmed value plus %, so 12 becomes
                // 12%.
                paramList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return paramList;
        }
    }
}
