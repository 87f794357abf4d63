/*
 * Builds the SQL and parameters for a report of approved 'MI' sheets, broken down by order
 * operator, branch, dates, status, item and combined item. GetSqlString fills five template slots:
 * the fixed branch prefix and four optional filters. GetParams adds the date range, plus a value
 * for each filter that GetSqlString switched on, using the same key test. GetSumSqlString totals
 * the quantity and amount columns, and GetDefaultSort names order_man.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;


namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MIRptQueryByOperAppService : BaseReportAppService<MIRptQueryByOperDTO>
    {       
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();
        /// <summary>
        /// Returns the report SQL. Branch, operator, class and item filters enter only as @
        /// parameter references, while the caller's branch prefix is inlined as a quoted literal.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string showStock = "";
            // Each result row is one combination of order_man, branch, oper_date, work_date,
            // order_status, item and combined item, so repeated lines of one item on a sheet merge
            // into one row. com_sale_amt reads the price stored under the first four characters of
            // that row's own branch_no.
            StringBuilder builder = new StringBuilder();
            // Here the amounts are the sum of the per-row products of quantity and price. For
            // example, qty 2 and 1 with prices 3 and 6 gives 2 * 3 + 1 * 6 = 12.
            builder.Append(@"                                      
                      SELECT 
                    t_ms_sheet_master.branch_no ,
                    branch_name = ( SELECT TOP 1
                                            branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   branch_no = t_ms_sheet_master.branch_no
                                  ) ,
                    t_ms_sheet_master.oper_date ,
                    t_ms_sheet_master.work_date ,
                    t_ms_sheet_master.order_status ,
                    order_name = ( SELECT TOP 1
                                            oper_name
                                   FROM     t_sys_operator
                                   WHERE    oper_id = t_ms_sheet_master.order_man
                                 ) ,
                    t_ms_sheet_master.order_man ,
                    t_ms_sheet_detail.item_no,
                    t_bd_item_info.item_name,
                    SUM(t_ms_sheet_detail.real_qty) AS real_qty,
                    SUM(t_ms_sheet_detail.real_qty * t_ms_sheet_detail.valid_price) AS dc_amt,
                    SUM(t_ms_sheet_detail.real_qty * t_ms_sheet_detail.sale_price) AS sale_amt,
                    RTRIM(t_ms_sheet_master.comb_item_no) AS comb_item_no ,
                    comb_item_name = ( SELECT   item_name
                                       FROM     t_bd_item_info
                                       WHERE    item_no = t_ms_sheet_master.comb_item_no
                                     ) ,
                    SUM(t_ms_sheet_master.com_item_qty) AS com_item_qty,
                    SUM(t_ms_sheet_master.com_item_qty * t_ms_sheet_master.price) AS com_amt,
                    SUM(t_ms_sheet_master.com_item_qty)  * (select TOP 1 sale_price from dbo.t_pc_branch_price where item_no= comb_item_no and branch_no=LEFT(t_ms_sheet_master.branch_no,4)) AS com_sale_amt 
            FROM    t_bd_item_info ,
                    t_ms_sheet_master , t_ms_sheet_detail
            WHERE   t_bd_item_info.item_no = t_ms_sheet_detail.item_no
                    AND t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no
                    AND t_ms_sheet_master.trans_no = 'MI'
                    AND approve_flag = '1'
                    AND ( t_bd_item_info.day_clean = '1' OR t_bd_item_info.day_clean = '2')
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND    @endDate )
                    AND (t_ms_sheet_master.branch_no LIKE '{1}' {0})
                    {2}
                    {3}
                    {4}
            GROUP BY t_ms_sheet_master.order_man ,
                     t_ms_sheet_master.branch_no ,
                    t_ms_sheet_master.oper_date ,
                    t_ms_sheet_master.work_date ,
                    t_ms_sheet_master.order_status , t_ms_sheet_detail.item_no,
                    t_bd_item_info.item_name , t_ms_sheet_master.comb_item_no  ");
            // The slots are {0} the optional branch clause, {1} the current branch prefix, {2}
            // operator, {3} class and {4} item. Literal braces added to the SQL would have to be
            // doubled for string.Format.
            showStock = builder.ToString();
            string branchCondition = "";
            string operCondition = "";
            string itemClsCondition = "";
            string itemCondition = "";
            // A filter is active only when its key exists and its trimmed value is non-empty,
            // which matches the test GetParams applies before adding the parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchCondition = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("operid") && !string.IsNullOrEmpty(conditions["operid"].ToObject<string>().Trim()))
            {
                // ISNULL turns a missing order_man into an empty string. Because @operid is always
                // a non-empty prefix ending in %, sheets without an operator drop out whenever
                // this filter is on.
                operCondition = "  AND ISNULL(t_ms_sheet_master.order_man,'') LIKE  @operid";
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                itemClsCondition = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item filter tests the detail item number, which the join keeps equal to
                // t_bd_item_info.item_no.
                itemCondition = "  AND t_ms_sheet_detail.item_no LIKE  @item_no";
            }

            // For operator id 1001 the prefix is cleared, so the fixed clause matches every
            // branch.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }


            // Doubling single quotes keeps the inlined prefix inside its literal. With prefix 0102
            // and an operator filter, the WHERE holds branch_no LIKE '0102%' and
            // ISNULL(order_man,'') LIKE @operid.
            string sqlStr = string.Format(showStock, branchCondition, (currentBranchNo ?? "").Replace("'", "''") + "%", operCondition, itemClsCondition, itemCondition);
            return sqlStr;
        }

        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty,SUM(dc_amt) AS dc_amt,SUM(sale_amt) AS sale_amt ";
        }

        /// <summary>
        /// Without dates, the range runs between far-past and far-future defaults, so the date test
        /// excludes nothing.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
            DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                    beginDate = temp.Value;
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {
                    DateTime searchTime = temp.Value;
                    DateTime now = DateTime.Now;
                    // For an end day of today or later, the supplied time, when present, is the
                    // upper bound. Otherwise 23:59:59 is added to the parsed value, so a date-only
                    // value D becomes D 23:59:59.
                    if (DateTime.Compare(searchTime, now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = temp.Value;
                        endDate = endDate.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@endDate", endDate));


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each filter value is trimmed and given a trailing %, so operid 10 matches 10,
                // 101 and 1020.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("operid") && !string.IsNullOrEmpty(conditions["operid"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@operid", conditions["operid"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }

        protected override string GetDefaultSort()
        {
            return "order_man";
        }
    }

}
