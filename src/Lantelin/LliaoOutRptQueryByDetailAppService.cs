/*
 * Builds the detail report of stock sheet lines whose master record has trans_no 'ME', limited to
 * an oper_date range and up to four optional prefix filters. It matches
 * LliaoBackRptQueryByDetailAppService except for that trans_no value. GetSqlString returns the
 * select text with an AND clause for each given filter, and GetParams returns the SqlParameter
 * list those clauses name. GetSumSqlString supplies the totals list and GetDefaultSort the
 * ordering column, all as overrides of the base report service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoOutRptQueryByDetailAppService : BaseReportAppService<LliaoOutRptQueryByDetailDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();

        private IOperGrantService operGntSrv = new OperGrantService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string where = "";
            StringBuilder sbSql = new StringBuilder();
            // The comma joins make a detail line appear only when its item has a branch stock row
            // for the sheet's own branch. valid_price is sub_amt divided by real_qty, and NULLIF
            // turns a zero quantity into NULL instead of a divide-by-zero error; for sub_amt 30
            // and real_qty 4 it is 7.5. sale_money is real_qty times sale_price, for example 4 ×
            // 2.5 = 10. valid_money is sub_amt unchanged, and TOP 1 keeps item_clsname to a single
            // value.
            sbSql.Append(@"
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
                    AND ( ( t_ms_sheet_master.trans_no = 'ME' ) )
                    AND ( t_bd_item_info.item_no = t_im_branch_stock.item_no )
                    AND ( t_ms_sheet_master.branch_no = t_im_branch_stock.branch_no )
                    AND t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                    AND     @endDate
                   {0}
                    {1}
                    {2}
                    {3}
                    ");


            // string.Format later fills {0} to {3}, so any literal brace added to this SQL must be
            // doubled or Format will throw.
            string sql = sbSql.ToString();

            string strBranch = "";
            string strItemclsno = "";
            string stritem_no = "";
            string strbillstatus = "";


            // A filter counts only when its key is present and non-blank after Trim, and a present
            // value must not be JSON null, since Trim is called on it. GetParams repeats this
            // test, and the two must stay identical: a clause naming a parameter that was never
            // added makes SQL Server reject the query as using an undeclared variable.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strBranch = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strItemclsno = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                stritem_no = "  AND t_bd_item_info.item_no LIKE  @item_no";
            }

            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                strbillstatus = "  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";
            }


            where = string.Format(sql, strBranch, strItemclsno, stritem_no, strbillstatus);
            return where;
        }

        /// <summary>
        /// valid_money and sale_money exist only as aliases in GetSqlString's select list, so a
        /// rename there must be matched here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(valid_money) AS valid_money,
                     SUM(sale_money) AS sale_money ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParam = new List<SqlParameter>();

            #region

            // When a bound is not given, these far-apart dates leave that side of the inclusive
            // BETWEEN open in practice.
            DateTime beginDate = new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var dtBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (dtBeginDate.HasValue) beginDate = dtBeginDate.Value;

            }
            lstParam.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dtEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (dtEndDate.HasValue)
                {
                    var dtTempEndTime = dtEndDate.Value;
                    var today = DateTime.Now;
                    // An end date of today or later, with time supplied, is replaced by time, so
                    // the range stops at that moment. Other end dates are pushed to 23:59:59 of
                    // their day. For example, yesterday becomes yesterday 23:59:59, and today with
                    // time at 09:15 gives 09:15. Today with time null gives today 23:59:59.
                    if (System.DateTime.Compare(dtTempEndTime, today.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dtEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            lstParam.Add(new SqlParameter("@endDate", endDate));

            #endregion

            #region
            // Each value is trimmed and given a trailing %, making LIKE a prefix match: an item_no
            // of "12 " becomes "12%" and matches 12, 120 or 1234. The same applies to branch,
            // class and approve_flag.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            return lstParam;
        }
        /// <summary>
        /// The sort key must be a column the select list returns. oper_date is the master date the
        /// range filters on.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }
    }
}
