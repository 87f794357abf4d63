/*
 * Builds the line-level report of combined-item sheets: one row per detail line of each MC or MS
 * sheet. Each row carries the line's item, quantity, price and amount alongside its sheet's master
 * fields. GetSqlString gives fixed SQL whose filters come only from the named parameters that
 * GetParams adds. GetSumSqlString totals the rows while counting each sheet's combined quantity
 * once, and GetDefaultSort orders by oper_date. Unlike the class report, sheets of any approval
 * state are included unless billstatus narrows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCRptQueryByDetailAppService : BaseReportAppService<MCRptQueryByDetailDTO>
    {
    
        private ISysSettingService sysSetSrv = new SysSettingService();

        private IOperGrantService operGntSrv = new OperGrantService();
       
        /// <summary>
        /// Because of the detail join, the master values are repeated on every line of a sheet,
        /// including com_item_qty; sheet_line numbers the lines of each sheet.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo = null, string currentBranchTradeType = null, bool isAreaLogin = false, string currentAreaNo = null)
        {
            string tmpSql = "";
            StringBuilder sqlBld = new StringBuilder();
            // sub_amt falls back to quantity times price when the stored amount is 0, so 3 × 4
            // gives 12 instead of 0; a non-zero stored amount is used as is. item_clsno and
            // item_clsname belong to the combined item, since t_bd_item_info is joined on
            // comb_item_no. item_name, by contrast, is looked up for the line's own item_no. So
            // @item_clsno and @item_no filter by the combined item, not by the line.
            sqlBld.Append(@"                                      
                       SELECT RTRIM(t_bd_item_info.item_clsno) AS item_clsno ,
                    RTRIM(t_ms_sheet_master.sheet_no) AS sheet_no ,
                    t_ms_sheet_master.branch_no ,
                    branch_name = ( SELECT  branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   branch_no = t_ms_sheet_master.branch_no
                                  ) ,
                    t_ms_sheet_master.approve_flag ,
                    t_ms_sheet_master.oper_date ,
                    t_ms_sheet_master.confirm_man ,
                    RTRIM(t_ms_sheet_detail.item_no) AS item_no ,
                    t_ms_sheet_detail.real_qty ,
                    t_ms_sheet_detail.valid_price ,
                    (CASE WHEN t_ms_sheet_detail.sub_amt = 0 THEN t_ms_sheet_detail.real_qty * t_ms_sheet_detail.valid_price ELSE t_ms_sheet_detail.sub_amt END) AS sub_amt,
                    t_ms_sheet_detail.tax ,
                    t_ms_sheet_detail.memo ,
                    t_ms_sheet_master.work_date ,
                    t_ms_sheet_master.com_item_qty ,
                    ROW_NUMBER() OVER (PARTITION BY t_ms_sheet_master.sheet_no ORDER BY t_ms_sheet_detail.flow_id) AS sheet_line ,
                    RTRIM(t_ms_sheet_master.comb_item_no) AS comb_item_no ,
                    comb_item_name = ( SELECT   item_name
                                       FROM     t_bd_item_info
                                       WHERE    item_no = t_ms_sheet_master.comb_item_no
                                     ) ,
                    item_name = ( SELECT    item_name
                                  FROM      t_bd_item_info 
                                  WHERE     item_no = t_ms_sheet_detail.item_no
                                ) ,
                    item_clsname = ( SELECT TOP 1
                                            item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  item_clsno = t_bd_item_info.item_clsno
                                   )
            FROM    t_bd_item_info ,
                    t_ms_sheet_detail ,
                    t_ms_sheet_master
            WHERE   ( t_bd_item_info.item_no = t_ms_sheet_master.comb_item_no )
                    AND ( t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no )
                    AND ( ( t_ms_sheet_master.trans_no IN ( 'MC', 'MS' ) ) )
                    AND t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                    AND     @endDate
                    AND (t_ms_sheet_master.branch_no LIKE @branch_no 
                    AND t_ms_sheet_master.branch_no LIKE @branch_no)
                    AND t_bd_item_info.item_clsno LIKE @item_clsno
                    --AND t_bd_item_info.item_no LIKE @item_no
                    AND t_ms_sheet_master.approve_flag LIKE @billstatus
                    AND t_ms_sheet_master.comb_item_no LIKE @item_no
                    ");

            tmpSql = sqlBld.ToString();
            return tmpSql;

        }

        /// <summary>
        /// Example: a sheet of three lines with com_item_qty 5 adds 5, not 15. This relies on
        /// sheet_line from GetSqlString. ROW_NUMBER is evaluated after WHERE, so every sheet left
        /// in the result keeps exactly one line numbered 1: the line with its lowest flow_id.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The com_item_qty total counts the master quantity once per sheet, on its first line.
            // valid_price is summed as given, across all lines.
            return "SUM(CASE WHEN sheet_line = 1 THEN com_item_qty ELSE 0 END) AS com_item_qty,SUM(real_qty) AS real_qty,SUM(valid_price) AS valid_price,SUM(sub_amt) AS sub_amt ";
        }

        /// <summary>
        /// Adds the same six parameters as the per-sheet report, in a different order. The order
        /// has no effect, because SqlClient binds parameters by name.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            //chkDate
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpVar = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpVar != null)
                    beginDate = (DateTime)tmpVar;
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpVar = conditions["endDate"].ToObject<DateTime?>();
                if (tmpVar != null)
                {
                    DateTime endDateTmp = (DateTime)tmpVar;
                    DateTime now = DateTime.Now;
                    // A current or future end date becomes time when one is passed. Otherwise the
                    // end is pushed to 23:59:59 of the chosen day, so BETWEEN keeps that whole
                    // day.
                    if (System.DateTime.Compare(endDateTmp, now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = tmpVar.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@endDate", endDate));
            // A blank or missing text filter becomes '%'; a given one becomes a prefix pattern
            // with a trailing %.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_no", "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_clsno", "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_no", "%"));
            }
            // billstatus is a prefix pattern on approve_flag. The '%' default leaves every
            // non-null approval state in.
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@billstatus", "%"));
            }

            return parameters;
        }



        /// <summary>
        /// Sorts by the sheet's oper_date, a master column repeated on each of its lines.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }
    }
}
