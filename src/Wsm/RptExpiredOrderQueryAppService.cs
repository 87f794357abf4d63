/*
 * Builds the SQL text, parameters, totals expression and default sort for a report of approved
 * sheet-master orders with TRANS_NO 'SS' whose ORDER_STATUS is neither 2 nor 3, and also serves a
 * paged sheet-number lookup. GetSqlString and GetParams check the same condition keys with the
 * same blank test, so each @name placeholder written into the WHERE text has a matching
 * SqlParameter; changing one method means changing the other. Branch access clauses are appended
 * from the operator's granted branches. QuerySheetNoList filters sheet entities through Repository
 * expressions and passes them to Convert2SheetNoDTO, which left-joins customer names.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptExpiredOrderQueryAppService : BaseReportAppService<RptExpiredOrderQueryDTO>
    {
        /// <summary>
        /// Returns the complete SELECT with the generated WHERE text put in place of {0}; the
        /// condition values themselves are supplied separately by GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // DATE_NUM counts the days from VALID_DATE to today, with both cut to the date through
            // style 111 and back, so times are ignored. A valid date three days ago gives 3, and a
            // future valid date gives a negative number. The two tables are listed with a comma,
            // so their join is written in the WHERE text.
            string sql = @" 
              SELECT T_WM_SHEET_MASTER.TRANS_NO,
                     T_WM_SHEET_MASTER.SHEET_NO AS SHEET_NO, 
                     T_WM_SHEET_MASTER.ORDER_MAN AS ORDER_MAN, 
                     T_WM_SHEET_MASTER.OPER_ID AS OPER_ID, 
                     CONVERT(DATETIME, CONVERT(CHAR(10),T_WM_SHEET_MASTER.VALID_DATE, 111)) AS VALID_DATE,   
                     T_WM_SHEET_MASTER.OPER_DATE AS OPER_DATE, 
                     (CASE T_WM_SHEET_MASTER.ORDER_STATUS WHEN 0 THEN '未销售' WHEN 1 THEN '部分销售' WHEN 2 THEN '销售完成' ELSE '订单终止' END ) AS ORDER_STATUS, 
                     T_WM_SHEET_MASTER.BRANCH_NO AS BRANCH_NO,
                     BRANCH_NAME = (SELECT BRANCH_NAME FROM T_BD_BRANCH_INFO WHERE T_BD_BRANCH_INFO.BRANCH_NO = T_WM_SHEET_MASTER.BRANCH_NO),
                     T_BD_SUPCUST_INFO.SUP_NAME AS SUP_NAME ,
                     T_WM_SHEET_MASTER.APPROVE_FLAG AS APPROVE_FLAG,  
                     T_WM_SHEET_MASTER.SHEET_AMT AS SHEET_AMT,  
                     DATEDIFF(DD,CONVERT(DATETIME, CONVERT(CHAR(10),T_WM_SHEET_MASTER.VALID_DATE, 111)),
                     CONVERT(DATETIME, CONVERT(CHAR(10),GETDATE(), 111))) AS DATE_NUM, 
                     T_WM_SHEET_MASTER.SUPCUST_NO AS SUPCUST_NO  
                 FROM T_WM_SHEET_MASTER, 
                     T_BD_SUPCUST_INFO
            {0}";
            StringBuilder strWhere = new StringBuilder();
            // Every clause starts with " AND" because the text is later placed after "WHERE 1=1".
            strWhere.Append(" AND T_WM_SHEET_MASTER.TRANS_NO='SS'");
            // This is the join condition for the comma-listed tables; without it each sheet would
            // be paired with every customer row.
            strWhere.Append(" AND T_WM_SHEET_MASTER.SUPCUST_NO = T_BD_SUPCUST_INFO.SUPCUST_NO");
            strWhere.Append(" AND T_WM_SHEET_MASTER.APPROVE_FLAG = '1'");
            strWhere.Append(" AND NOT (T_WM_SHEET_MASTER.ORDER_STATUS='2')");
            strWhere.Append(" AND not (t_wm_sheet_master.order_status = '3')");

            // A filter is added only when the key exists and its value is not blank after
            // trimming, which is the same test GetParams uses.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range is compared against the raw VALID_DATE, time included; GetParams
                // moves the end date to the last second of its day for this reason.
                strWhere.Append(" AND T_WM_SHEET_MASTER.VALID_DATE >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND T_WM_SHEET_MASTER.VALID_DATE <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to the value, so this LIKE is a prefix match.
                strWhere.Append(" AND T_WM_SHEET_MASTER.BRANCH_NO LIKE @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND T_WM_SHEET_MASTER.SUPCUST_NO LIKE @supcust_no");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND T_WM_SHEET_MASTER.SHEET_NO LIKE @sheet_no");
            }
            //权限控制
            string branchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips all branch restrictions below and sees every row that passes the
            // other filters.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    //登录门店人员
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        if (IsBranchHeader(currentBranchNo))  //如果登录人的门店是总部门店则显示该门店和全部直属门店
                        {
                            // Only the first four characters of the sheet's branch number are
                            // compared. branchList is placed directly into the SQL text as a
                            // single value, matching branches whose branch_header equals it, or a
                            // trade_type '1' branch with that number.
                            strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchList + " or (trade_type = '1' and branch_no =" + branchList + ") )");
                        }
                        else //如果登录门店，则只显示该门店
                        {
                            strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + branchList);
                        }
                    }
                    else
                    {
                        // With no granted branches, 1=2 forces an empty result instead of dropping
                        // the restriction.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    //区域总部操，用配置的授权门店
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        // branchList is used here as a list inside IN(...), and the next clause
                        // then removes trade_type '1' branches from it.
                        strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + branchList + ")");
                        //剔除直属门店
                        strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //总部，查询全部经销门店的数据
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        // At headquarters without area login, this removes branches whose header
                        // is not '0000' and any trade_type '1' branch. branchList is only tested
                        // for being non-empty.
                        strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }
            //解析sql

            string strWheres = strWhere.Length > 0 ? $" WHERE 1=1 {strWhere.ToString()}" : "";
            // string.Format fills {0}; the SQL template has no other braces that Format would
            // treat as placeholders.
            string querysql = string.Format(sql, strWheres);
            return querysql;
        }

        protected override string GetSumSqlString()
        {
            // Totals expression for the amount column, returned under the alias sheet_amt.
            return $"SUM(sheet_amt) AS sheet_amt";
        }

        protected override string GetDefaultSort()
        {
            return "sheet_no asc";
        }

        /// <summary>
        /// time, when given, is the upper bound used for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value is present but does not convert to a date, the lower bound falls
                // back to 1900-01-01.
                var temp = conditions["beginDate"].ToObject<DateTime?>();
                var begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                    begin = temp.Value;
                parameters.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["endDate"].ToObject<DateTime?>();
                // If the end value is present but does not convert to a date, the upper bound
                // falls back to 9999-01-01.
                var end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                {
                    // For a past end date, for example a day at 00:00, the bound becomes 23:59:59
                    // on that day, so orders valid at any time that day are included. For today or
                    // a later date, time replaces the end of day when it is supplied.
                    if (temp.Value.CompareTo(DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = temp.Value.AddHours(23.00).AddMinutes(59.00).AddSeconds(59.00);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing wildcard, so "0012" becomes "0012%" and
                // matches every branch number that starts with it.
                parameters.Add(new SqlParameter("@branch_no", string.Format("{0}{1}", conditions["branch_no"].ToObject<string>().Trim(), "%")));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", string.Format("{0}{1}", conditions["supcust_no"].ToObject<string>().Trim(), "%")));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", string.Format("{0}{1}", conditions["sheet_no"].ToObject<string>().Trim(), "%")));
            }
            return parameters;
        }

        #region 查询单号列表

        /// <summary>
        /// 查询单号列表
        /// </summary>
        /// <param name="sheetType">单据类型</param>
        /// <param name="loginBranchNo">门店编码</param>
        /// <param name="tradeType">门店类别</param>
        /// <param name="query">模糊查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="total">总记录数</param>
        /// <param name="isArea">是否为区域部门登录</param>
        /// <param name="areaNo">区域部门编码</param>
        public List<object> QuerySheetNoList(string sheetType, string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            var filters = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            // The sheet type must match exactly. Each later filter adds a further condition.
            filters.Add(m => m.trans_no == sheetType);
            // A null or blank query adds no sheet-number filter.
            if (!string.IsNullOrWhiteSpace(query))
            {
                // Contains gives a substring match anywhere in the sheet number, unlike the prefix
                // LIKE used by the report.
                filters.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            // Login branch "0000" without isArea adds no branch filter. Any other login branch is
            // limited to sheets whose branch_flag equals it.
            if (loginBranchNo == "0000")
            {
                if (isArea)  //如果登录部门是区域部门
                {
                    // 得到区域下所有开通门店（含销）
                    var _OperGrantService = new OperGrantService();
                    // The granted branch numbers are fetched once before the query, and the
                    // Contains test inside the expression checks branch_flag against that list.
                    var branchNoList = _OperGrantService.GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();
                    filters.Add(m => branchNoList.Contains(m.branch_flag));
                }
            }
            else
            {
                filters.Add(m => m.branch_flag == loginBranchNo);
            }
            // Only approved sheets are listed.
            filters.Add(m => m.approve_flag == "1");
            var query1 = Repository.Query<t_wm_sheet_master, string>(filters, m => m.sheet_no, false, pageIndex, pageSize, out total);
            // The result is ordered by operation date, newest first, after the repository query
            // has returned it.
            var sheetList = query1.OrderByDescending(t => t.oper_date);
            var result = Convert2SheetNoDTO(sheetList);
            return result;
        }
        #endregion


        #region 将内容转化为Object
        /// <summary>
        /// 将内容转化为Object
        /// </summary>
        public List<object> Convert2SheetNoDTO(IQueryable<t_wm_sheet_master> masters)
        {
            // Only customers with supcust_flag "C" are joined. A sheet with no matching customer
            // still appears, with a null name.
            var result = from m in masters
                         join left1 in Repository.t_bd_supcust_info.Where(e => e.supcust_flag == "C") on m.supcust_no equals left1.supcust_no into h
                         from l in h.DefaultIfEmpty()
                         select new
                         {
                             sheet_no = m.sheet_no,
                             supcust_no = l.sup_name
                         };
            // ToList runs the query and returns the rows as plain objects.
            return result.ToList<object>();
        }
        #endregion
    }
}
