/*
 * Builds the SQL for a monthly report that compares each operator's sales target in
 * t_da_sale_target with the signed sheet_amt total of that operator's SO and RI rows in t_im_flow
 * for the same month, and gives the ratio of the two. GetSqlString and GetParams test the optional
 * oper_date and oper_id keys in the same way. Because of that, every @ placeholder written into
 * the SQL has a matching SqlParameter. GetSumSqlString and GetDefaultSort refer to columns by the
 * aliases of that SELECT.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 营销员月度目标达成情况 应用层服务接口 - 实现
    /// [说明：CRUD基本操作无需实现，已在基类实现]
    /// </summary>
    public class RptTargetAtOperMonthAppService : BaseReportAppService<RptTargetAtOperMonthDTO>
    {
        #region ==重写基类需要重写的方法
        /// <summary>
        /// 返回SQL语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin">是否总部登录</param>
        /// <param name="currentAreaNo">当前营业部</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 组装SQL语句
            // 【1】查询SQL模板
            StringBuilder rSqlTemplate = new StringBuilder();


            // Placeholders {0} and {2} both take the t_im_flow filter, and {1} takes the outer
            // filter. Both subqueries refer to a.code_id and a.year_month, so they are evaluated
            // per target row. Rows with db_no '+' add -sheet_amt and rows with '-' add sheet_amt.
            // Other rows give NULL, which SUM skips, and ISNULL turns a month with no rows into 0.
            // Example: target 2000 and total 500 give monthper 500/2000 = 0.25. A null or zero
            // target gives 1, so the division is never by zero.
            rSqlTemplate.Append(@"SELECT  a.year_month ,
                                a.code_id ,
                                b.oper_name AS codeName ,
                                a.sale_amt AS targetamt ,
                                 ISNULL(( SELECT    SUM(CASE db_no
                                                  WHEN '+' THEN -sheet_amt   --出库(销售)
                                                  WHEN '-' THEN sheet_amt    --入库（退货）
                                                END)

                                  FROM      dbo.t_im_flow
                                 {0}
                                ),0) AS yearamt,
                                  case when ISNULL(sale_amt,0) = 0  then 1 else
                                  ISNULL(( SELECT    SUM(CASE db_no
                                                  WHEN '+' THEN -sheet_amt   --出库(销售)
                                                  WHEN '-' THEN sheet_amt    --入库（退货）
                                                END)

                                    FROM      dbo.t_im_flow
                                   {2}
                                    ),0)/ISNULL(sale_amt,1) end AS monthper
                                FROM    t_da_sale_target as a,
                                        t_sys_operator as b 
                                {1} 
                         ");

            // 【3.0】查询条件模板
            StringBuilder rSqlWhereTemplateType = new StringBuilder();
            // Outer filter over the target and operator tables; the two tables are joined here by
            // b.oper_id=a.code_id, not in the FROM clause.
            StringBuilder rSqlWhere = new StringBuilder();

            // Ties each flow row to the outer target row by operator. CONVERT style 120 cut to 7
            // characters gives 'yyyy-mm', which must equal a.year_month for the row to count.
            rSqlWhereTemplateType.Append(" AND a.code_id = order_man");
            rSqlWhereTemplateType.Append(" AND trans_no in('SO','RI')");
            rSqlWhereTemplateType.Append(" AND a.year_month = CONVERT(VARCHAR(7),oper_date,120)");

            // Fixed target filters time_type '0' and plan_type '4'. The yearly operator service
            // uses time_type '1' with the same plan type.
            rSqlWhere.Append(" And a.time_type='0' ");
            rSqlWhere.Append(" AND b.oper_id=a.code_id");
            rSqlWhere.Append(" AND a.plan_type='4'");

            // 单据日期
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {

                // With oper_date set, both the flow rows and the target rows are limited to that
                // month, so the value must be in 'yyyy-mm' form. A blank or whitespace-only value
                // skips this block.
                rSqlWhereTemplateType.Append(" AND  CONVERT(VARCHAR(7),oper_date,120)=@oper_date");
                rSqlWhere.Append(" AND a.year_month=@oper_date");

            }
            // 登录操作员
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // Limits flow rows by order_man and target rows by code_id to the same operator.
                rSqlWhereTemplateType.Append(" AND order_man =@oper_id");
                rSqlWhere.Append(" AND a.code_id=@oper_id");
                
            }



            // The branch filter below is skipped when currentOperId is "1001". Otherwise its
            // condition is false only when currentBranchNo is "0000" and isAreaLogin is false.
            // Example: "0000" with isAreaLogin true, or any other branch number, adds the filter.
            // An empty grant list adds 1=2, which returns no rows. The grantBranch string goes
            // into the IN list as it is.
            string grantBranch = GetGrantBranch(currentOperId,
                    currentBranchNo, isAreaLogin,
                   currentAreaNo,  //当前营业部
                    true);

            // 操作员权限
            if (currentOperId != "1001")
            {
                // 分店登录
                if (!(currentBranchNo == "0000" &&
                    (currentBranchNo != "0000" || !isAreaLogin)))//分店登录或者总部店登录
                {
                    // 设置了营业部权限
                    if (!string.IsNullOrEmpty(grantBranch))
                        rSqlWhere.Append(@" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                    else
                        rSqlWhere.Append(" AND 1=2");
                }
            }

            // 组装
            string whereTemplateType = string.IsNullOrEmpty(rSqlWhereTemplateType.ToString()) ? "" : string.Format(" where 1=1 {0}", rSqlWhereTemplateType.ToString());
            // The leading 1=1 lets every collected condition begin with AND.
            string whereParam = string.IsNullOrEmpty(rSqlWhere.ToString()) ? "" : string.Format(" where 1=1 {0}", rSqlWhere.ToString());

            // whereTemplateType fills both {0} and {2}, so the achieved amount and the ratio are
            // computed from the same flow rows.
            string rSqlSelect = string.Format(rSqlTemplate.ToString(), whereTemplateType, whereParam, whereTemplateType);
            #endregion

            return rSqlSelect;
        }
        /// <summary>
        /// 指定SQL汇总列
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
           // Totals only the target and achieved amounts, by their SELECT aliases; monthper is not
           // totalled.
           return @"sum(targetamt) as targetamt,sum(yearamt) as yearamt";
        }
        /// <summary>
        /// 指定默认排序字段及排序方式
        /// 注：如果查询模型未提供排序，则启用该默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Operator id descending, used when the query gives no order.
            return @"code_id desc";
        }
        /// <summary>
        /// 返回SQL参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            #region 添加SQL参数值
            // Uses the same key tests as GetSqlString, so a parameter is added exactly when its
            // placeholder was written into the SQL.
            List<SqlParameter> rParams = new List<SqlParameter>();
            // 单据日期
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                // Trimmed as in the test, so surrounding spaces do not stop a match with the
                // 'yyyy-mm' strings in the SQL.
                rParams.Add(new SqlParameter("@oper_date", conditions["oper_date"].ToObject<string>().Trim()));
            }
            // 登录操作员
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                rParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));
            }


            // Empty when neither key has a value, matching SQL that then has no @ placeholders.
            return rParams;
            #endregion
        }
        #endregion
    }
}
