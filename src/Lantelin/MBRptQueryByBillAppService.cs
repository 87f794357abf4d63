/*
 * Builds the query text, SQL parameters, sum columns and default sort for a report that lists one
 * row per sheet with trans_no 'MB'. Each row has names looked up by correlated subqueries and
 * quantity and sale amount totalled from the sheet's detail lines. GetSqlString fills placeholders
 * in a text template with optional filter fragments and the caller's branch prefix. GetParams
 * builds the SqlParameter list those fragments refer to, using the same key tests, so each @name
 * in the text gets its parameter. GetSumSqlString and GetDefaultSort refer to columns by the
 * aliases this query produces.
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
    ///<summary>门店销售单---MBRptQueryByBillAppService</summary>
    ///<date>2018-04-22 14:40:14</date>
    //***********************************************************
    public class MBRptQueryByBillAppService :
        BaseReportAppService<MBRptQueryByBillDTO>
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
            // Three format slots: {1} takes the branch prefix inside a quoted LIKE literal, {0} an
            // optional second branch test in the same parentheses, and {2} an optional approval
            // filter. Because the text passes through string.Format, any literal brace added to
            // this SQL must be written doubled or Format throws. sheet_qty and sheet_saleamt are
            // NULL for a sheet with no detail rows, since SUM over no rows gives NULL. BETWEEN
            // includes both ends of the date range.
            sb.Append(@"                                      
                        SELECT  RTRIM(t_ms_sheet_master.sheet_no) AS sheet_no ,
                     dept_name=(select code_name from t_bd_base_code where type_no='DP'
                                          and code_id=t_ms_sheet_master.deptno),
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
                    sheet_saleamt = ( SELECT    SUM(real_qty * sale_price)
                                      FROM      t_ms_sheet_detail
                                      WHERE     sheet_no = t_ms_sheet_master.sheet_no
                                    ) ,
                    t_ms_sheet_master.memo
            FROM    t_ms_sheet_master
            WHERE   t_ms_sheet_master.trans_no = 'MB'
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                    AND ( t_ms_sheet_master.branch_no LIKE '{1}'  {0} )
                    {2}   ");
            sql = sb.ToString();

            //*****限制查询条件            
            string branch_noCondition = "";
            // Each fragment stays empty when its input is missing or blank, so its slot collapses
            // to whitespace and adds no test.
            string billstatusCondition = "";
            
            // A key counts only when present and non-blank after trimming. GetParams repeats
            // exactly this test before adding @branch_no, and the two tests must stay identical,
            // because a fragment with no matching parameter makes SQL Server reject the undeclared
            // variable.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This narrows within the operator's own branch prefix rather than replacing it.
                // Both LIKE tests must hold, so an operator restricted to prefix 01 who asks for
                // 02 gets no rows.
                branch_noCondition = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                billstatusCondition = "  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";
            }
           
            //******最后非参数查询部分

            if (currentOperId == "1001") {
                // Operator id 1001 loses the branch restriction: with an empty prefix, slot {1}
                // becomes '%', which matches every non-null branch_no.
                currentBranchNo = "";
            }

            #region 防止仓库查询总部数据
            // A branch number beginning with 0000 is opened up the same way. This runs after the
            // 1001 test, and currentBranchNo must be non-null here or StartsWith throws.
            if (currentBranchNo.StartsWith("0000")) {
                currentBranchNo = "";
            }
            #endregion

            // The prefix is spliced into the text rather than passed as a parameter, so single
            // quotes are doubled to keep it inside its literal. The trailing % makes it a prefix
            // match, e.g. branch 0102 gives LIKE '0102%'. Arguments must follow the slot numbers
            // {0}, {1}, {2} in order.
            sql = string.Format(sql, branch_noCondition, currentBranchNo.Replace("'", "''")+"%",billstatusCondition);

            return sql;
        }

        /// <summary>获取示SUM的SQL字符串</summary>
        /// <returns>示SUM的SQL字符串</returns>
        /// <date>2018/4/22</date>
        protected override string GetSumSqlString()
        {
            // Aggregates over the aliased result columns sheet_qty, sheet_saleamt and sheet_amt,
            // so these names must stay in step with the aliases in GetSqlString.
            return "SUM(sheet_qty) AS sheet_qty,SUM(sheet_saleamt) AS sheet_saleamt,SUM(sheet_amt) AS sheet_amt   ";
        }
        /// <summary>获取查询参数</summary>
        /// <param name="conditions">查询条件，Key:条件名，Value:条件值</param>
        /// <returns>查询参数</returns>                
        /// <date>2018/4/22</date>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Wide defaults leave a side of the BETWEEN range effectively open when its date is
            // missing, blank or converts to null.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    beginDate = dt.Value;
            }
            // The begin date is used as given, including any time of day it carries, since BETWEEN
            // compares full datetimes.
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    DateTime endDay = dt.Value;
                    // When the end day is today or later and the caller passes a time, the range
                    // stops at that moment. Rows stamped after it are left out even if the chosen
                    // day lies in the future.
                    if (DateTime.Compare(endDay, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // An earlier end day is stretched to its last whole second, e.g. a
                        // midnight value becomes 23:59:59 of the same day.
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // Both date parameters are added in every case, because the template refers to
            // @beginDate and @endDate unconditionally.
            parameters.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the user's branch into a prefix match, so 01 matches 01,
                // 0101 and 0199. A % or _ typed by the user keeps its LIKE meaning.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                // Approval status is also matched by prefix against approve_flag, so an input of 1
                // matches any flag that begins with 1. Without this key, sheets in every approval
                // state are listed.
                parameters.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim()+"%"));
            }
            return parameters;
        }

        /// <summary>获取默认排序字段</summary>
        /// <returns>排序字段</returns>
        /// <date>2015/1/12</date>
        protected override string GetDefaultSort()
        {
            // The default sort must name a column of the query result; oper_date is selected
            // directly from the master table.
            return "oper_date";
        }
        #endregion

       
    }
}
