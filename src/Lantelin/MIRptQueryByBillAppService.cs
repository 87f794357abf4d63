/*
 * Builds the query for a per-bill report of 'MI' sheets: each master and detail line with its
 * item, branch and operator names, the master's combined item, and computed amounts. GetSqlString
 * fills five format slots: the current branch prefix and four optional clauses that appear only
 * when the matching condition is non-blank. GetParams adds the matching @ parameters under the
 * same tests, so the two methods have to change together. The date range is always bound, with
 * wide defaults. The base service also reads the totals clause and the default sort from this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MIRptQueryByBillAppService : BaseReportAppService<MIRptQueryByBillDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Format slots: {0} is the optional branch filter, {1} is the current-branch prefix
            // inside a quoted literal, and {2} to {4} are the optional status, class and item
            // filters. Because the text goes through string.Format, any literal brace in the SQL
            // must be doubled.
            string resultSql = "";
            StringBuilder sql = new StringBuilder();
            // Name lookups are scalar subqueries, so a missing branch or operator gives NULL
            // instead of dropping the row. dc_amt is valid_price times real_qty and sale_amt is
            // sale_price times real_qty; for example, 4 units at 2.5 give 10. com_amt is
            // com_item_qty times the master price. com_sale_amt uses the t_pc_branch_price sale
            // price for the combined item at the first four characters of the sheet's branch_no,
            // and is NULL when no such price row exists. Only items with day_clean '1' or '2' are
            // included.
            sql.Append(@"                                      
                      SELECT  RTRIM(t_ms_sheet_master.sheet_no) AS sheet_no ,
                t_ms_sheet_master.branch_no ,
                branch_name = ( SELECT TOP 1
                                        branch_name
                                FROM    t_bd_branch_info
                                WHERE   branch_no = t_ms_sheet_master.branch_no
                              ) ,
                t_ms_sheet_master.voucher_no ,
                t_ms_sheet_master.approve_flag ,
                t_ms_sheet_master.oper_date ,
                t_ms_sheet_master.work_date ,
                t_ms_sheet_master.order_status ,
                order_name = ( SELECT TOP 1
                                        oper_name
                               FROM     t_sys_operator
                               WHERE    oper_id = t_ms_sheet_master.order_man
                             ) ,
                t_ms_sheet_master.order_man ,
                t_ms_sheet_master.oper_id ,
                oper_name = ( SELECT TOP 1
                                        oper_name
                              FROM      t_sys_operator
                              WHERE     oper_id = t_ms_sheet_master.oper_id
                            ) ,
                t_ms_sheet_master.confirm_man ,
                confirm_name = ( SELECT TOP 1
                                        oper_name
                                 FROM   t_sys_operator
                                 WHERE  oper_id = t_ms_sheet_master.confirm_man
                               ) ,

                t_ms_sheet_detail.item_no AS item_no ,
                t_bd_item_info.item_subno ,
                t_bd_item_info.item_name ,
                t_ms_sheet_detail.real_qty AS real_qty ,
                (t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty) AS dc_amt ,
                (t_ms_sheet_detail.sale_price * t_ms_sheet_detail.real_qty) AS sale_amt ,
                (t_ms_sheet_detail.valid_price) AS price,

                RTRIM(t_ms_sheet_master.comb_item_no) AS comb_item_no,
                comb_item_name = ( SELECT   item_name
                                   FROM     t_bd_item_info
                                   WHERE    item_no = t_ms_sheet_master.comb_item_no
                                 ),
                (t_ms_sheet_master.com_item_qty) AS com_item_qty  ,
                (t_ms_sheet_master.price) AS com_price ,
                (t_ms_sheet_master.com_item_qty * t_ms_sheet_master.price) as com_amt,
                      t_ms_sheet_master.com_item_qty  * (select TOP 1 sale_price from dbo.t_pc_branch_price where item_no= comb_item_no and branch_no=LEFT(t_ms_sheet_master.branch_no,4)) AS com_sale_amt 
        FROM    t_bd_item_info ,
                t_ms_sheet_master , t_ms_sheet_detail
        WHERE   t_bd_item_info.item_no = t_ms_sheet_detail.item_no AND  t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no 
                AND t_ms_sheet_master.trans_no = 'MI'
                AND ( t_bd_item_info.day_clean = '1' OR t_bd_item_info.day_clean = '2')
                AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                  AND     @endDate )
                AND (t_ms_sheet_master.branch_no LIKE '{1}' {0})
                 {2}
                 {3}
                 {4}
                 ");
            resultSql = sql.ToString();
            string branchNoSql = "";
            // Each optional clause is added under the same test GetParams uses to add its
            // parameter. If a clause were emitted without its parameter, the command would fail
            // because it references an undeclared variable.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchNoSql = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }

            string billStatusSql = "";
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                billStatusSql = "  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";
            }

            string itemClsNoSql = "";
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                itemClsNoSql = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }

            string item_noSql = "";
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                item_noSql = "  AND t_ms_sheet_detail.item_no LIKE  @item_no";
            }

            // For operator id "1001" the branch prefix is cleared, so slot {1} becomes just '%'
            // and the built-in branch restriction matches any non-null branch_no.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }

            // currentBranchNo is the only value written into the SQL as text. Null is treated as
            // empty, and each single quote is doubled so the value cannot end the literal early.
            // For example, branch "01" gives LIKE '01%'. When an explicit branch_no filter is also
            // given, it is ANDed with this prefix and narrows within it.
            resultSql = string.Format(resultSql, branchNoSql, (currentBranchNo ?? "").Replace("'", "''") + "%", billStatusSql, itemClsNoSql, item_noSql);
            return resultSql;
        }
        /// <summary>
        /// Totals cover the line quantity and the two line amounts. The combined-item columns are
        /// not summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty,SUM(dc_amt) AS dc_amt,SUM(sale_amt) AS sale_amt ";
        }

        /// <summary>
        /// Only the two dates are always added. The four text parameters are added only when their
        /// condition is non-blank, which mirrors the optional clauses in GetSqlString.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            // These are far-past and far-future defaults, so a missing or blank date leaves that
            // side of the BETWEEN open.
            DateTime minParam = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime maxParam = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (beginTemp != null)
                    minParam = beginTemp.Value;
            }
            result.Add(new SqlParameter("@beginDate", minParam));


            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endTemp = conditions["endDate"].ToObject<DateTime?>();
                if (endTemp != null)
                {
                    var endDate = endTemp.Value;

                    var currentDate = DateTime.Now;

                    // An end date of today or later, together with a given time, ends the range at
                    // that time. Any other end date is stretched to 23:59:59 on its own day, so
                    // the whole day is included.
                    if (DateTime.Compare(endDate, currentDate.Date) >= 0 && time != null)
                    {
                        maxParam = time.Value;
                    }
                    else
                    {
                        currentDate = endTemp.Value;
                        currentDate = currentDate.AddHours(23);
                        currentDate = currentDate.AddMinutes(59);
                        maxParam = currentDate.AddSeconds(59);
                    }
                }
            }
            result.Add(new SqlParameter("@endDate", maxParam));


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                // Like the other text filters, billstatus is trimmed and matched as a prefix, so
                // "1" becomes "1%".
                result.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }
           
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            

            return result;
        }

        ISysSettingService sysSetSrv = new SysSettingService();
        IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// Names the sort column, oper_date, which is one of the columns the query returns.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }

    }

}
