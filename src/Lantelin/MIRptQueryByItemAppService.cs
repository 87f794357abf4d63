/*
 * Builds the SQL and parameters for a per-item report over approved sheets with trans_no 'MI',
 * grouped by item and combined item. GetSqlString fills a query template with the caller's branch
 * prefix and with optional filter clauses. GetParams supplies the date range and the values those
 * clauses reference, using the same test on each condition key, so every @ name placed in the SQL
 * gets a matching parameter. GetSumSqlString totals the quantity and amount columns, and
 * GetDefaultSort names item_no.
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
    /// <summary>
    /// The generic argument ties the report rows to MIRptQueryByItemDTO, whose property names match
    /// the column aliases selected below.
    /// </summary>
    public class MIRptQueryByItemAppService : BaseReportAppService<MIRptQueryByItemDTO>
    {
       
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();
        /// <summary>
        /// Returns the report SQL with its placeholders filled. Filters enter only as @ parameter
        /// references, while the caller's branch prefix is written into the text as a quoted
        /// literal.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string showStock = "";
            StringBuilder builder = new StringBuilder();
            // The template joins item info, sheet detail and sheet master. price is a
            // quantity-weighted average, so rows of qty 2 at 3 and qty 1 at 6 give (6 + 6) / 3 =
            // 4. com_sale_amt multiplies the summed combined quantity by the branch price found
            // under the first four characters of the group's smallest branch_no, so a group whose
            // smallest branch is 01020003 looks up 0102.
            builder.Append(@"                                      
                       SELECT  t_ms_sheet_detail.item_no AS item_no ,
                    t_bd_item_info.item_subno ,
                    t_bd_item_info.item_name ,
                    RTRIM(t_bd_item_info.item_clsno) AS item_clsno ,
                    item_clsname = ( SELECT TOP 1
                                            item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  item_clsno = t_bd_item_info.item_clsno
                                  ) , 
                    SUM(t_ms_sheet_detail.real_qty) AS real_qty ,
                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty) AS dc_amt ,
                    SUM(t_ms_sheet_detail.sale_price * t_ms_sheet_detail.real_qty) AS sale_amt ,
                    (SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty) / SUM(t_ms_sheet_detail.real_qty)) AS price,
                    RTRIM(t_ms_sheet_master.comb_item_no) AS comb_item_no,
                    comb_item_name = ( SELECT   item_name
                                       FROM     t_bd_item_info
                                       WHERE    item_no = t_ms_sheet_master.comb_item_no
                                     ),
                    SUM(t_ms_sheet_master.com_item_qty) AS com_item_qty  ,
                    (SUM(t_ms_sheet_master.com_item_qty * t_ms_sheet_master.price) / SUM(t_ms_sheet_master.com_item_qty)) AS com_price ,
                    SUM(t_ms_sheet_master.com_item_qty * t_ms_sheet_master.price) AS com_amt,
                    SUM(t_ms_sheet_master.com_item_qty) * (select TOP 1 sale_price from dbo.t_pc_branch_price where item_no= comb_item_no and branch_no=LEFT(MIN(t_ms_sheet_master.branch_no),4)) AS com_sale_amt 
            FROM    t_bd_item_info ,
                    t_ms_sheet_detail ,
                    t_ms_sheet_master
            WHERE   t_bd_item_info.item_no = t_ms_sheet_detail.item_no
                    AND  t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no 
                    AND   t_ms_sheet_master.approve_flag = '1'
                    AND  t_ms_sheet_master.trans_no = 'MI'    
                    AND ( t_bd_item_info.day_clean = '1' OR t_bd_item_info.day_clean = '2')                     
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                    AND (t_ms_sheet_master.branch_no LIKE '{1}' {0})
                    {2}
                    {3}
            GROUP BY t_ms_sheet_detail.item_no ,
                    t_bd_item_info.item_subno ,
                    t_bd_item_info.item_name ,
                    t_bd_item_info.item_clsno ,
                    t_ms_sheet_master.comb_item_no ");
            // The template goes through string.Format, so any literal brace added to the SQL must
            // be written doubled.
            showStock = builder.ToString();
            string branchCondition = "";
            string clsCondition = "";
            string itemCondition = "";
            // A condition counts only when its key exists and its value is non-empty after
            // trimming. GetParams uses the same test, and changing one without the other would
            // leave an @ name without a value or add a parameter the SQL never uses.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchCondition = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                clsCondition = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                itemCondition = "  AND t_bd_item_info.item_no LIKE  @item_no";
            }

            // Operator id 1001 has its branch prefix cleared, so the fixed clause becomes LIKE '%'
            // and sheets of every branch pass.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }

            // Single quotes are doubled because the prefix is inlined inside a quoted literal.
            // With branch 0102, the clause reads branch_no LIKE '0102%' followed by the optional
            // AND on @branch_no, and both must hold.
            string sqlStr = string.Format(showStock, branchCondition, (currentBranchNo ?? "").Replace("'", "''") + "%", clsCondition, itemCondition);
            return sqlStr;
        }

        /// <summary>
        /// The aliases summed here must match the ones GetSqlString selects.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty,SUM(dc_amt) AS dc_amt,SUM(sale_amt) AS sale_amt ";
        }

        /// <summary>
        /// Without dates, the range runs between far-past and far-future defaults, so the date test
        /// excludes no sheet.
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
                    // For an end day of today or later, the supplied time becomes the upper bound
                    // when one is given. Any earlier day, or a missing time, moves the bound to
                    // 23:59:59 past the parsed value, so a date-only day D includes sheets up to D
                    // 23:59:59.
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
                // A trailing % makes each filter a prefix match, so branch 01 becomes 01% and
                // matches both 0101 and 0102.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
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
            return "item_no";
        }

    }
}
