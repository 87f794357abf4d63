/*
 * Lists approved 'MB' sheets, one row per sheet, with branch and order_man names and quantity and
 * sale amount totalled from detail lines. The caller's branch prefix restricts the rows, and
 * optional branch, order_man and approval prefixes narrow them further. GetSqlString fills four
 * placeholders in the template. GetParams builds the matching parameters under the same key tests.
 * GetSumSqlString totals the per-sheet quantities and amounts, and rows sort by order_man by
 * default.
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
    ///<summary>门店营业员日报表---MBRptQueryByOperAppService</summary>
    ///<date>2018-04-22 14:42:05</date>
    //***********************************************************
    public class MBRptQueryByOperAppService :
        BaseReportAppService<MBRptQueryByOperDTO>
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
            StringBuilder sb = new StringBuilder();
            // The fixed approve_flag = '1' limits the report to approved sheets before any
            // optional filter. sheet_qty and sheet_saleamt come from correlated subqueries and are
            // NULL for a sheet with no detail rows. Slots: {1} branch prefix literal, {0} branch
            // filter, {2} order_man filter, {3} approval status.
            sb.Append(@"                                      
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
                    t_ms_sheet_master.sheet_amt ,
                    sheet_saleamt = ( SELECT    SUM(real_qty * sale_price)
                                      FROM      t_ms_sheet_detail
                                      WHERE     sheet_no = t_ms_sheet_master.sheet_no
                                    ) ,
                    t_ms_sheet_master.memo
            FROM    t_ms_sheet_master
            WHERE   t_ms_sheet_master.trans_no = 'MB'
                    AND approve_flag = '1'
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                    AND ( t_ms_sheet_master.branch_no LIKE '{1}'  {0} )
                   {2}
                    {3} ");
            // Literal braces added to this text would have to be doubled, because string.Format
            // processes it next.
            sql = sb.ToString();

            //*****限制查询条件            
            string branch_noCondition = "";
            // Each fragment stays empty when its input is missing or blank, so its slot adds
            // nothing.
            string operidCondition = "";
            string billstatusCondition = "";
            // The key test must stay the same as in GetParams, so the fragment and @branch_no
            // always appear together.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Both this test and the prefix literal must hold, so the request can only narrow
                // the operator's own branches.
                branch_noCondition = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("operid") && !string.IsNullOrEmpty(conditions["operid"].ToObject<string>().Trim()))
            {
                // ISNULL maps a missing order_man to an empty string. Since the operid pattern is
                // non-blank text followed by %, sheets with no order_man never match this filter.
                operidCondition = "  AND ISNULL(t_ms_sheet_master.order_man,'') LIKE  @operid";
            }

            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                // Combined with the fixed approve_flag = '1', a status such as 0 leaves no rows,
                // while 1 changes nothing.
                billstatusCondition = "  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";
            }
            
            //******最后非参数查询部分

            if (currentOperId == "1001") {
                // Operator id 1001 clears the prefix, so slot {1} becomes '%' and matches every
                // non-null branch.
                currentBranchNo = "";
            }

            #region 防止仓库查询总部数据
            // A branch number beginning with 0000 is cleared the same way; a null currentBranchNo
            // would make StartsWith throw.
            if (currentBranchNo.StartsWith("0000")) {
                currentBranchNo = "";
            }
            #endregion

            // The four arguments fill {0} to {3} in order. The prefix has its quotes doubled
            // because it sits inside a quoted literal, and the % makes it a prefix match.
            sql = string.Format(sql, branch_noCondition,  currentBranchNo.Replace("'", "''") + "%", operidCondition,billstatusCondition);

            return sql;
        }

        /// <summary>获取示SUM的SQL字符串</summary>
        /// <returns>示SUM的SQL字符串</returns>
        /// <date>2018/4/22</date>
        protected override string GetSumSqlString()
        {
            // Totals the per-sheet columns sheet_qty, sheet_amt and sheet_saleamt by the aliases
            // the query defines.
            return "SUM(sheet_qty) AS sheet_qty,SUM(sheet_amt) AS sheet_amt,SUM(sheet_saleamt) AS sheet_saleamt\r\n                    ";
        }
        /// <summary>获取查询参数</summary>
        /// <param name="conditions">查询条件，Key:条件名，Value:条件值</param>
        /// <returns>查询参数</returns>                
        /// <date>2018/4/22</date>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Wide defaults apply when a date is missing, blank or converts to null.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A blank begin date is never converted; a parsed one is used with its time of day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    beginDate = dt.Value;
            }
            // @beginDate is sent on every call because the template always refers to it.
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            // The end date is read only when present and non-blank.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    DateTime endDay = dt.Value;
                    // For today or a later day, when the caller passes a time, that time becomes
                    // the end of the range.
                    if (DateTime.Compare(endDay, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // Sheets stamped after this moment are left out even if the chosen day
                        // lies ahead.
                        endDate = time.Value;
                    }
                    else
                    {
                        // An earlier day is extended to 23:59:59, so every sheet of that day up to
                        // the last whole second is included.
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // @endDate is sent on every call.
            parameters.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed branch gets a trailing % and works as a prefix.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("operid") && !string.IsNullOrEmpty(conditions["operid"].ToObject<string>().Trim()))
            {
                // The operator id is a prefix pattern, so an input of 10 matches order_man values
                // 10, 101 and 1099.
                parameters.Add(new SqlParameter("@operid", conditions["operid"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                // Sent only under the same test that adds the approval fragment to the text.
                parameters.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        /// <summary>获取默认排序字段</summary>
        /// <returns>排序字段</returns>
        /// <date>2015/1/12</date>
        protected override string GetDefaultSort()
        {
            // Sorting by order_man keeps each person's sheets next to each other in the default
            // view.
            return "order_man";
        }
        #endregion


    }
}
