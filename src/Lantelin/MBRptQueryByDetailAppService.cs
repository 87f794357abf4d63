/*
 * Lists one row per detail line of 'MB' sheets in a date range, joining each line to its item
 * record, its item class name and the item's stock row at the sheet's branch. GetSqlString fills
 * five placeholders with the caller's branch prefix and optional branch, item class, item and
 * approval filters. GetParams supplies the date range and one prefix-pattern parameter for each
 * filter that GetSqlString switched on, using the same key tests. Totals are taken over quantity
 * and the two money columns, and rows sort by oper_date by default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core; 
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Lantelin
{
    //***********************************************************
    ///<summary>MBRptQueryByDetailAppService</summary>
    ///<date>2018-04-22 14:44:24</date>
    //***********************************************************
    public class MBRptQueryByDetailAppService :
        BaseReportAppService<MBRptQueryByDetailDTO>
    {
        #region 成员变量
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();
        #endregion

        #region 方法
        /// <summary>获取sql</summary>
        /// <param name="conditions">查询条件，Key:条件名，Value:条件值</param>
        /// <returns>sql</returns>                
        /// <date>2018/4/22</date>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            string sql = "";
            // In the query below, valid_price is sub_amt divided by real_qty, e.g. 30 over 4 gives
            // 7.5. NULLIF turns a zero quantity into NULL, so that row gets a NULL price instead
            // of a divide-by-zero error. valid_money is sub_amt itself, and sale_money is quantity
            // times sale_price.
            StringBuilder sb = new StringBuilder();
            // The comma-separated FROM acts as an inner join of four tables. A line appears only
            // when its item exists in t_bd_item_info and has a t_im_branch_stock row for the
            // sheet's branch, which also supplies avg_cost. The item_name and branch_name
            // subqueries have no TOP 1 and rely on one row per key; a second row raises a subquery
            // error. Slots: {1} branch prefix literal, {0} branch filter, {2} item class, {3}
            // item, {4} approval status.
            sb.Append(@"                                      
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
                    AND ( ( t_ms_sheet_master.trans_no = 'MB' ) )
                    AND ( t_bd_item_info.item_no = t_im_branch_stock.item_no )
                    AND ( t_ms_sheet_master.branch_no = t_im_branch_stock.branch_no )
                    AND t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                    AND     @endDate
                  AND ( t_ms_sheet_master.branch_no LIKE '{1}'  {0} )
                    {2}
                    {3}
                    {4}
                    ");
            sql = sb.ToString();

            //*****限制查询条件            
            string branch_noCondition = "";
            // Every optional fragment defaults to empty, leaving its slot as whitespace when the
            // input is absent or blank.
            string item_clsnoCondition = "";
            string item_noCondition = "";
            string billstatusCondition = "";
            
            
                        
            // The test here must match the one in GetParams, or the fragment would name @branch_no
            // without a parameter being sent.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Combined with the prefix literal inside the same parentheses, so a requested
                // branch outside the operator's prefix yields no rows.
                branch_noCondition = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Item class is matched on the joined t_bd_item_info row, so it filters by the
                // item's class rather than anything on the sheet. A class code such as 01 also
                // takes in subclasses such as 0101.
                item_clsnoCondition = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item numbers are matched by prefix, so a short input can return lines for many
                // items.
                item_noCondition = "  AND t_bd_item_info.item_no LIKE  @item_no";
            }

            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                // Without this fragment, lines from sheets in every approval state are listed.
                billstatusCondition = "  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";
            }
            //******最后非参数查询部分

            if (currentOperId == "1001") {
                // Operator id 1001 gets an empty prefix, which turns slot {1} into '%' and lifts
                // the branch restriction.
                currentBranchNo = "";
            }
         

            #region 防止仓库查询总部数据
            // A branch number beginning with 0000 also gets an empty prefix; this check needs a
            // non-null currentBranchNo.
            if (currentBranchNo.StartsWith("0000")) {
                currentBranchNo = "";
            }
            #endregion

            // The five arguments fill {0} to {4} in order. Adding a filter takes a new slot in the
            // template, an argument here, and the parameter with the same key test in GetParams.
            // Quotes in the branch prefix are doubled because it lands inside a quoted literal.
            sql = string.Format(sql,  branch_noCondition,  currentBranchNo.Replace("'", "''") + "%", item_clsnoCondition, item_noCondition,billstatusCondition);

            return sql;
        }

        /// <summary>获取示SUM的SQL字符串</summary>
        /// <returns>示SUM的SQL字符串</returns>
        /// <date>2018/4/22</date>
        protected override string GetSumSqlString()
        {
            // Totals quantity and the two money columns by their result aliases. valid_price is
            // left out because a sum of unit prices has no meaning.
            return "SUM(real_qty) AS real_qty,SUM(valid_money) AS valid_money,\r\n                     SUM(sale_money) AS sale_money ";
        }
        /// <summary>获取查询参数</summary>
        /// <param name="conditions">查询条件，Key:条件名，Value:条件值</param>
        /// <returns>查询参数</returns>                
        /// <date>2018/4/22</date>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Missing dates leave the range open on that side through these wide defaults.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A blank value is skipped before conversion; a null conversion result keeps the
            // default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    beginDate = dt.Value;
            }
            // The begin date is sent with whatever time of day it holds.
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    DateTime endDay = dt.Value;
                    // An end day of today or later, with a caller-supplied time, cuts the range at
                    // that moment instead of at the end of the day.
                    if (DateTime.Compare(endDay, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the range runs to 23:59:59 of the chosen day, e.g. a midnight
                        // value gains 23 hours, 59 minutes and 59 seconds.
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // Both date parameters are needed on every call because the template always uses them.
            parameters.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each filter value is trimmed and given a trailing %, so it works as a prefix
                // pattern.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Same key test as the item class fragment in GetSqlString, which keeps
                // @item_clsno present exactly when the text refers to it.
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Same key test as the item fragment, so @item_no is sent only when the text uses
                // it.
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                // Approval status is matched by prefix against approve_flag.
                parameters.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        /// <summary>获取默认排序字段</summary>
        /// <returns>排序字段</returns>
        /// <date>2015/1/12</date>
        protected override string GetDefaultSort()
        {
            // oper_date comes straight from the master table and is present in every row.
            return "oper_date";
        }
        #endregion


    }
}
