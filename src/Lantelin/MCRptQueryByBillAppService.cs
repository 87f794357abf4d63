/*
 * Builds the per-sheet report of combined-item sheets (MC or MS) for the reporting base class.
 * GetSqlString supplies fixed SQL text, and GetParams turns the request's condition values into
 * the named parameters that text references. GetSumSqlString lists the totals taken over the
 * result columns, and GetDefaultSort names the column to order by. No request value is
 * concatenated into the SQL: each filter reaches it only through @beginDate, @endDate, @branch_no,
 * @item_clsno, @billstatus and @item_no. GetParams must therefore add every one of those names, or
 * the query fails for lack of a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCRptQueryByBillAppService : BaseReportAppService<MCRptQueryByBillDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();

        private IOperGrantService operGntSrv = new OperGrantService();
       
        /// <summary>
        /// Returns the same text whatever the arguments. The conditions and the operator, branch
        /// and area values do not change it; all filtering is left to the parameters from
        /// GetParams. Each result row is one master sheet.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo = null, string currentBranchTradeType = null, bool isAreaLogin = false, string currentAreaNo = null)
        {
            string tmpSql = "";
            StringBuilder sqlBld = new StringBuilder();
            // sheet_qty sums real_qty over the sheet's detail lines and is NULL for a sheet with
            // no lines. t_bd_item_info is joined on comb_item_no, so @item_clsno filters by the
            // combined item's class. Names fetched with TOP 1 take one row when several match.
            // BETWEEN includes both ends, which is why GetParams stretches a past end date to
            // 23:59:59.
            sqlBld.Append(@"                                      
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
                sheet_qty = ( SELECT    SUM(real_qty)
                              FROM      t_ms_sheet_detail
                              WHERE     sheet_no = t_ms_sheet_master.sheet_no
                            ) ,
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
                t_ms_sheet_master.sheet_amt ,
                RTRIM(t_ms_sheet_master.comb_item_no) AS comb_item_no ,
                comb_item_name = ( SELECT   item_name
                                   FROM     t_bd_item_info
                                   WHERE    item_no = t_ms_sheet_master.comb_item_no
                                 ) ,
                t_ms_sheet_master.com_item_qty ,
                t_ms_sheet_master.memo
        FROM    t_bd_item_info ,
                t_ms_sheet_master
        WHERE   t_bd_item_info.item_no = t_ms_sheet_master.comb_item_no
                AND t_ms_sheet_master.trans_no IN ( 'MC', 'MS' )
                AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                  AND     @endDate )
                AND (t_ms_sheet_master.branch_no LIKE @branch_no 
                AND t_ms_sheet_master.branch_no LIKE @branch_no)
                AND t_bd_item_info.item_clsno LIKE @item_clsno
                --AND t_bd_item_info.item_no LIKE @item_no
                AND t_ms_sheet_master.approve_flag LIKE @billstatus
                AND t_ms_sheet_master.comb_item_no LIKE @item_no  ");

            tmpSql = sqlBld.ToString();
            return tmpSql;

        }

        /// <summary>
        /// Lists totals over the report rows. com_item_qty, sheet_qty and sheet_amt are column
        /// names from GetSqlString's select list, so renaming a column there means renaming it here
        /// too.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(com_item_qty) AS com_item_qty,SUM(sheet_qty) AS sheet_qty,SUM(sheet_amt) AS sheet_amt   ";
        }

        /// <summary>
        /// Always returns the same six parameters. A missing or blank condition falls back to an
        /// open date bound or a match-all pattern.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            //chkDate
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A key that is present but blank after trimming is treated as absent, so the default
            // is kept.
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
                    // When the end date is today or later and the caller passes time, that moment
                    // becomes the end, capping the range at time. Otherwise the end is pushed to
                    // 23:59:59 of the chosen day so BETWEEN keeps the whole day. Example: a past
                    // day D arrives as D 00:00 and is sent as D 23:59:59. The same stretching
                    // happens for today when time is null.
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
            // Text filters are trimmed and given a trailing %, which makes them prefix matches.
            // For example, ' 01 ' becomes '01%' and matches 01, 010 and 0123. A missing or blank
            // value becomes '%', which matches any non-null value but not NULL.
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
            // billstatus is matched against approve_flag in the same prefix way, so '1' keeps only
            // flags that start with 1.
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@billstatus", "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_no", "%"));
            }

            return parameters;
        }



        /// <summary>
        /// Returns oper_date, a column of the query's result, as the sort key this report supplies.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }
    }
}
