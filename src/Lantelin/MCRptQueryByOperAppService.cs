/*
 * Builds a report of approved combined-item sheets with one row per sheet, which can be filtered
 * by the operator who made the sheet. GetSqlString returns fixed T-SQL with placeholders for the
 * date range, branch, operator, item class and item. GetParams supplies a value for every one of
 * them, matched by name, so a placeholder added or removed on one side needs the same change on
 * the other. GetSumSqlString gives totals over the query's aliases. Blank conditions become "%",
 * which matches any non-null value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCRptQueryByOperAppService : BaseReportAppService<MCRptQueryByOperDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// Each approved MC or MS master, joined to its combined item's info, gives one row. Detail
        /// lines are not joined, so sheet_qty comes from a correlated SUM over that sheet's detail
        /// rows. Branch and operator names come from TOP 1 lookups and stay NULL when nothing
        /// matches. ISNULL turns a missing order_man into '', so such sheets still match the
        /// default "%" but drop out once an operator prefix is given. sale_price is the combined
        /// item's price from the item table, not an amount from the sheet.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append(@"                                      
                       SELECT  RTRIM(t_ms_sheet_master.sheet_no) AS sheet_no ,
                    t_ms_sheet_master.branch_no ,
                    branch_name = ( SELECT TOP 1
                                            branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   branch_no = t_ms_sheet_master.branch_no
                                  ) ,
                    t_ms_sheet_master.voucher_no ,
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
                    t_ms_sheet_master.memo ,
                    t_bd_item_info.sale_price
            FROM    t_bd_item_info ,
                    t_ms_sheet_master
            WHERE   t_bd_item_info.item_no = t_ms_sheet_master.comb_item_no
                    AND t_ms_sheet_master.trans_no IN ( 'MC', 'MS' )
                    AND approve_flag = '1'
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                    AND (t_ms_sheet_master.branch_no LIKE @branch_no 
                    AND t_ms_sheet_master.branch_no LIKE @branch_no)
                    AND t_bd_item_info.item_clsno LIKE @item_clsno
                    AND t_ms_sheet_master.comb_item_no LIKE @item_no 
                    AND ISNULL(t_ms_sheet_master.order_man,'') LIKE @operid ");
            sql = sqlBuilder.ToString();
            return sql;
        }

        /// <summary>
        /// Totals reuse the select-list aliases; sale_price is added up across rows, one item price
        /// per sheet.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sheet_amt) AS sheet_amt,SUM(sale_price) AS sale_price";
        }

        /// <summary>
        /// Same date and prefix rules as the by-item report, plus an operator prefix taken from the
        /// "operid" condition.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var d = conditions["beginDate"].ToObject<DateTime?>();
                if (d.HasValue)
                    beginDate = d.Value;
            }
            parms.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var d = conditions["endDate"].ToObject<DateTime?>();
                if (d.HasValue)
                {
                    // A day of today or later, with time given, ends at that moment; otherwise the
                    // range runs to 23:59:59 of the day, because BETWEEN includes both ends.
                    if (DateTime.Compare(d.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = d.Value;
                        endDate = endDate.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", endDate));
            // Bound once but used twice in the query's branch condition; both uses get this one
            // value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {

                parms.Add(new SqlParameter("@branch_no", "%"));
            }
            // Compared with order_man, the maker of the sheet; e.g. operid "10" becomes "10%" and
            // keeps makers whose code starts with 10.
            if (conditions.ContainsKey("operid") && !string.IsNullOrEmpty(conditions["operid"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@operid", conditions["operid"].ToObject<string>().Trim() + "%"));
            }
            else
            {

                parms.Add(new SqlParameter("@operid", "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {

                parms.Add(new SqlParameter("@item_clsno", "%"));
            }
            // Filters comb_item_no, the combined item each sheet produces.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {

                parms.Add(new SqlParameter("@item_no", "%"));
            }
            return parms;
        }

        /// <summary>
        /// Puts each maker's sheets together in the default order; the value must remain a column
        /// alias of the query.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "order_man";
        }
    }
}
