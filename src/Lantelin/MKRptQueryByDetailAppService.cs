/*
 * Lists individual lines of sheets whose trans_no is 'MK', one row per detail line with no
 * grouping. Each line is joined to item info and to the stock row for the same branch and item, so
 * average cost can be shown. Unlike the class summary, unapproved sheets are kept unless the
 * billstatus condition filters on approve_flag. GetSqlString and GetParams apply the same
 * non-blank test to branch_no, item_clsno, item_no and billstatus, so each clause appears together
 * with its parameter. GetSumSqlString totals quantity, valid_money and sale_money, and rows are
 * ordered by oper_date by default.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MKRptQueryByDetailAppService : BaseReportAppService<MKRptQueryByDetailDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string _select = "";
            StringBuilder sbFormat = new StringBuilder();
            // valid_price is derived from the line amount: sub_amt 50 with real_qty 4 gives 12.5.
            // NULLIF turns a zero quantity into NULL, so the price comes back NULL instead of
            // raising a divide-by-zero error. The inner join on t_im_branch_stock drops any line
            // whose item has no stock row for the sheet's branch. {0} to {4} take the branch
            // filter, the branch prefix literal, and the class, item and status filters.
            sbFormat.Append(@"                                      
                       SELECT  RTRIM(t_ms_sheet_master.sheet_no) AS sheet_no ,
                     dept_name=(select code_name from t_bd_base_code where type_no='DP'
                                          and code_id=t_ms_sheet_master.deptno),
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
                 --   t_ms_sheet_detail.valid_price ,
                    t_ms_sheet_detail.sub_amt/NULLIF(t_ms_sheet_detail.real_qty, 0)  AS valid_price ,
                    t_ms_sheet_detail.tax ,
                    t_ms_sheet_detail.sale_price ,
                    t_ms_sheet_detail.memo ,
                    t_ms_sheet_master.work_date ,
                    item_name = ( SELECT    item_name
                                  FROM      t_bd_item_info
                                  WHERE     item_no = t_ms_sheet_detail.item_no
                                ) ,
                    t_bd_item_info.item_clsno ,
                    item_clsname = ( SELECT TOP 1
                                            item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  item_clsno = t_bd_item_info.item_clsno
                                   ) ,
                    t_im_branch_stock.avg_cost ,
                    t_bd_item_info.scheme_price,
                    t_ms_sheet_detail.sub_amt as valid_money  ,
                    t_ms_sheet_detail.real_qty*t_ms_sheet_detail.sale_price as sale_money 
            FROM    t_bd_item_info ,
                    t_ms_sheet_detail ,
                    t_ms_sheet_master ,
                    t_im_branch_stock
            WHERE   ( t_bd_item_info.item_no = t_ms_sheet_detail.item_no )
                    AND ( t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no )
                    AND ( ( t_ms_sheet_master.trans_no = 'MK' ) )
                    AND ( t_bd_item_info.item_no = t_im_branch_stock.item_no )
                    AND ( t_ms_sheet_master.branch_no = t_im_branch_stock.branch_no )
                    AND t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                    AND     @endDate
                  AND ( t_ms_sheet_master.branch_no LIKE '{1}'  {0} )
                    {2}
                    {3}
                    {4}
                    ");

            _select = sbFormat.ToString();

            string branch = "";
            string item_class = "";
            string item = "";
            string billstatus = "";

            // Each clause below is added only when its key exists and the trimmed value is
            // non-blank, matching the test GetParams uses before adding the parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branch = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                item_class = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                item = "  AND t_bd_item_info.item_no LIKE  @item_no";
            }

            // Status is matched as a prefix: billstatus "1" becomes "1%" and selects sheets whose
            // approve_flag starts with 1. Without this filter, approved and unapproved sheets are
            // both listed.
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                billstatus = "  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";
            }
            // Operator 1001 gets an empty branch, so the prefix becomes '%' and every branch is
            // listed. Other operators see only branches whose number starts with their own.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }
            // The fifth argument fills {4}. The branch prefix is inlined as a literal, so single
            // quotes are doubled and a null branch yields just '%'.
            string sql = string.Format(_select, branch, (currentBranchNo ?? "").Replace("'", "''") + "%", item_class, item,billstatus);

            return sql;
        }

        /// <summary>
        /// Totals use the query's aliases: valid_money sums sub_amt, and sale_money sums quantity
        /// times sale price for each line.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(valid_money) AS valid_money,
                     SUM(sale_money) AS sale_money ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstSqlParam = new List<SqlParameter>();

            // Extreme default bounds leave a missing or blank date open on that side of the
            // BETWEEN.
            DateTime BeginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
            DateTime EndDate = new System.DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                    BeginDate = date.Value;
            }
            lstSqlParam.Add(new SqlParameter("@beginDate", BeginDate));


            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    DateTime end = date.Value;
                    DateTime now = DateTime.Now;
                    // An end date of today or later, with a time supplied, uses that time as the
                    // upper bound. An earlier end date D is extended to D 23:59:59, so the whole
                    // day falls inside the BETWEEN.
                    if (System.DateTime.Compare(end, now.Date) >= 0 && time.HasValue)
                    {
                        EndDate = time.Value;
                    }
                    else
                    {
                        EndDate = (DateTime)date;
                        EndDate = EndDate.AddHours(23.0);
                        EndDate = EndDate.AddMinutes(59.0);
                        EndDate = EndDate.AddSeconds(59.0);
                    }
                }
            }

            lstSqlParam.Add(new SqlParameter("@endDate", EndDate));


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the branch, class, item and status filters prefix matches;
                // for example, item "60" becomes "60%".
                lstSqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstSqlParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstSqlParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                lstSqlParam.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }

            return lstSqlParam;
        }

        /// <summary>
        /// Detail rows are ordered by operation date unless another sort is requested.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }

    }
}
