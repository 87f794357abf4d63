/*
 * Produces the SQL, parameters, default sort and total columns for a report over suspended batch
 * records in t_im_batch_suspend, with each row enriched with store, item, item class, main
 * supplier and sale-way names. GetSqlString adds one AND clause for each non-blank condition, and
 * GetParams adds the matching parameter under the same key test, so the two must change together
 * or the query refers to an undeclared parameter. GetParams also adds @beginDate and @endDate even
 * when no date clause uses them. GetDefaultSort and GetSumSqlString supply the ordering column and
 * the summed columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 代销商品查询-挂起单
    /// </summary>
    public class RptConsignmentQuerySuspendDataAppService : BaseReportAppService<RptConsignmentQuerySuspendDataDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlString = string.Empty;

            // The LEFT JOINs keep every suspended row even when its store, item, class or supplier
            // is missing, and leave those columns null. out_price divides amount by quantity
            // through NULLIF, so a zero quantity gives null rather than a division error; for
            // example, out_amt 30 and out_qty 4 give 7.5. The base-code join only matches rows of
            // type SW. WHERE 1=1 lets every filter start with AND, and string.Format fills {0}, so
            // the text must contain no other braces.
            var sbSqlString = new StringBuilder(
                    @"SELECT
                             a.flow_id
                            ,b.branch_no AS branch_no
                            ,b.branch_name AS branch_name
                            ,e.item_clsno AS item_clsno
                            ,e.item_clsname AS item_clsname
                            ,a.voucher_no AS voucher_no
                            ,d.item_no AS item_no
                            ,d.item_name AS item_name
                            ,a.out_qty AS out_qty
                            ,out_price=a.out_amt/NULLIF(a.out_qty,0)
			                ,a.out_amt AS out_amt
                            ,a.trans_no AS trans_no
                            ,a.oper_date AS oper_date
                            ,d.item_subno AS item_subno
                            ,d.unit_no AS unit_no
                            ,d.item_size AS item_size
                            ,d.product_area AS product_area
                            ,d.price AS in_price
                            ,c.supcust_no AS main_supcust_no
                            ,c.sup_name AS main_supcust_name
                            ,f.code_name AS supcust_sale_way
                            FROM t_im_batch_suspend AS a
                            LEFT JOIN t_bd_branch_info AS b ON a.branch_no=b.branch_no
                            LEFT JOIN t_bd_item_info AS d ON a.item_no=d.item_no
                            LEFT JOIN t_bd_item_cls AS e ON d.item_clsno=e.item_clsno
                            LEFT JOIN t_bd_supcust_info AS c ON d.main_supcust=c.supcust_no
                            LEFT JOIN t_bd_base_code AS f ON (f.type_no='SW' AND c.sale_way=f.code_id)
                            WHERE 1=1 {0}");

            var sbWhere = new StringBuilder();

            // A condition counts only if its key is present and its trimmed text is non-empty.
            // GetParams repeats this exact test to decide whether to add the parameter.
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams gives the values for the LIKE filters a trailing %, so they match by
                // prefix: a branch_no of 01 matches both 01 and 0105.
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND e.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("supcust_no") &&
                !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // This filters on the item's main supplier taken from t_bd_item_info, not on any
                // supplier column of the suspend table.
                sbWhere.Append(" AND d.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_no") &&
                !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.item_no LIKE @item_no");
            }

            // With no conditions the builder is empty, and the query ends at WHERE 1=1 with no
            // further filter.
            sqlString = string.Format(sbSqlString.ToString(), sbWhere);

            return sqlString;
        }

        protected override string GetDefaultSort()
        {
            // flow_id is the first selected column and is returned as the default ordering column.
            return "flow_id";
        }

        /// <summary>
        /// 合计项目拼写
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Only out_qty and out_amt are summed, using the aliases from the SELECT. out_price is
            // left out because a sum of per-row ratios would not be a price.
            string cols = @"SUM(out_qty) AS out_qty
,SUM(out_amt) AS out_amt";

            return cols;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paraList = new List<SqlParameter>();

            // These bounds apply when a date is absent or blank, so @beginDate and @endDate always
            // exist and a missing side covers the whole range.
            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? startTem = conditions["beginDate"].ToObject<DateTime?>();
                if (startTem.HasValue)
                    beginDate = startTem.Value;
            }
            // The begin date is sent as yyyy-MM-dd text, which drops any time part, so the lower
            // bound is midnight of that day.
            paraList.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {

                DateTime? endTem = conditions["endDate"].ToObject<DateTime?>();
                if (endTem.HasValue)
                {
                    // 如果结束日期不早于今天且有time，则设为time，否则设成当天23:59:59
                    DateTime temEndDate = endTem.Value;
                    DateTime nowStartDate = DateTime.Now;
                    // When the end date is today or later and a time was supplied, that time
                    // becomes the upper bound. Otherwise 23:59:59 is added to the end date, so an
                    // end date at midnight covers its whole day; for example, yesterday becomes
                    // yesterday 23:59:59. The comparison uses the local clock through
                    // DateTime.Now.
                    if (DateTime.Compare(temEndDate, nowStartDate.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        temEndDate = endTem.Value;
                        temEndDate = temEndDate.AddHours(23);
                        temEndDate = temEndDate.AddMinutes(59);
                        endDate = temEndDate.AddSeconds(59);
                    }
                }
            }
            paraList.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("supcust_no") &&
                !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Each filter value is trimmed and given a trailing % to pair with the LIKE
                // clauses built in GetSqlString.
                paraList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") &&
                !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return paraList;
        }
    }
}
