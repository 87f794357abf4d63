/*
 * Builds the SQL text, parameters, default sort and summary columns for a report over batch
 * outbound rows in t_im_batch_out, joined to branch, supplier, item, item class and a sale-way
 * code. GetSqlString and GetParams test the same condition keys with the same non-blank check, so
 * each placeholder placed in the WHERE fragment gets a matching parameter. The two date parameters
 * are added on every call, whether or not a date filter is present. Cost, profit and rate are
 * worked out per row from a database price function, and GetSumSqlString totals several of those
 * columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Fills in the hooks of BaseReportAppService for this report, with
    /// RptConsignmentQueryBatchDeliveryDTO as the row type.
    /// </summary>
    public class RptConsignmentQueryBatchDeliveryAppService:BaseReportAppService<RptConsignmentQueryBatchDeliveryDTO>
    {
        /// <summary>
        /// Returns the full query with optional filter fragments put in place of {0}; a condition
        /// that is absent, empty or only whitespace adds no fragment.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlString = string.Empty;
            StringBuilder sql = new StringBuilder();
            StringBuilder sw = new StringBuilder();

            // NULLIF turns a zero quantity or zero amount into NULL, so out_price and avg_rate
            // come back NULL instead of raising a divide-by-zero error. For example, out_amt 120
            // with a base price of 25 and out_qty 4 gives cost_amt 100, avg_profit_amt 20 and
            // avg_rate 20/120, about 0.167. WHERE 1=1 lets every fragment begin with AND. The text
            // goes through string.Format, so any literal brace added here must be doubled.
            sql.Append(@"SELECT
                             a.flow_id
                            ,b.branch_no AS branch_no
                            ,b.branch_name AS branch_name
                            ,c.supcust_no AS supcust_no
                            ,c.sup_name AS supcust_name
                            ,d.item_no AS item_no
                            ,d.item_name AS item_name
                            ,a.out_qty AS out_qty
                            ,out_price=a.out_amt/NULLIF(a.out_qty,0)
                            ,a.out_amt AS out_amt
                            ,a.voucher_no AS flow_no
							,a.batch_no AS batch_no
                            ,f.code_name AS supcust_sale_way
                            ,a.oper_date AS oper_date
                            ,'' AS oper_type
                            --,'' AS tot_date
							,cost_amt=dbo.fn_get_item_price_base(a.item_no,a.in_branch_no,'3') * a.out_qty
							,avg_profit_amt=a.out_amt - (dbo.fn_get_item_price_base(a.item_no,a.in_branch_no,'3') * a.out_qty)
							,avg_rate= (a.out_amt - (dbo.fn_get_item_price_base(a.item_no,a.in_branch_no,'3') * a.out_qty)) / NULLIF(a.out_amt,0)
                            ,e.item_clsno AS item_clsno
                            ,e.item_clsname AS item_clsname
                            ,a.trans_no AS trans_no
                            ,d.purchase_spec AS purchase_spec
                            ,d.unit_no AS unit_no
                            ,d.item_size AS item_size
                          --,d.purchase_tax AS purchase_tax
                            ,dbo.fn_get_item_tax(d.item_no,b.branch_no,'','1',d.purchase_tax,d.sale_tax) as purchase_tax
                            ,d.product_area AS product_area
                            FROM t_im_batch_out AS a
                            LEFT JOIN t_bd_branch_info AS b ON a.in_branch_no=b.branch_no
                            LEFT JOIN t_bd_supcust_info AS c ON a.supcust_no=c.supcust_no
                            LEFT JOIN t_bd_item_info AS d ON a.item_no=d.item_no
                            LEFT JOIN t_bd_item_cls AS e ON d.item_clsno=e.item_clsno
                            LEFT JOIN t_bd_base_code AS f ON (f.type_no='SW' AND c.sale_way=f.code_id)
                            WHERE 1=1 {0}");

            // The date filters use inclusive bounds; GetParams supplies the matching values.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sw.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sw.Append(" AND a.oper_date <= @endDate");
            }
            // The code filters use LIKE, and GetParams appends "%" to the value, so they match by
            // prefix: a branch_no of "01" also matches "012".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sw.Append(" AND a.in_branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sw.Append(" AND e.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sw.Append(" AND c.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sw.Append(" AND a.item_no LIKE @item_no");
            }
            // With no filters the StringBuilder is empty and the query ends at WHERE 1=1,
            // returning every batch outbound row.
            sqlString = string.Format(sql.ToString(), sw);
            return sqlString;
        }
        protected override string GetDefaultSort()
        {
            // Rows are ordered by flow_id unless another sort is given.
            return "flow_id";
        }
        protected override string GetSumSqlString()
        {
            // Only quantity, amount, cost and profit are totalled; out_price and avg_rate are left
            // out.
            string sql = @"SUM(out_qty) AS out_qty
,SUM(out_amt) AS out_amt
,SUM(cost_amt) AS cost_amt
,SUM(avg_profit_amt) AS avg_profit_amt";
            return sql;
        }

        /// <summary>
        /// Builds the parameters for the placeholders that GetSqlString may emit. Each key is
        /// tested here exactly as it is there, so the two methods must change together.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // These fallbacks are used when a date is missing or its value turns into null.
            DateTime beginDate = new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);
            DateTime? paramDat;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                paramDat = conditions["beginDate"].ToObject<DateTime?>();
                if (paramDat != null)
                    beginDate = paramDat.Value;
            }
            // The begin date is sent as a date-only string, so any time of day in the input is
            // dropped.
            paramList.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                paramDat = conditions["endDate"].ToObject<DateTime?>();
                if (paramDat != null)
                {
                    DateTime lastDate = paramDat.Value;
                    // When the end date is today or later and a time is passed in, that time
                    // becomes the upper bound. Otherwise the end date is pushed to 23:59:59 on the
                    // same day, so rows from that whole day are included.
                    if (DateTime.Compare(lastDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = paramDat.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", endDate));
            // Each code gets a trailing "%" to match the LIKE prefix filter in the SQL.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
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
