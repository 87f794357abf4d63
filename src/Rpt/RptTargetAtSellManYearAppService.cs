/*
 * Builds the SQL for a yearly report of salesman targets in t_da_sale_target against yearly totals
 * of t_rm_month_sale, with each salesman's branch. Monthly rows are summed per code and year in a
 * derived table, which is left-joined to the targets by code and year. Filters come from
 * oper_date, oper_id and branch_no, and GetParams adds parameters under the same key tests. Rows
 * whose salesman branch is 'ALL' pass both the branch_no filter and the permission filter.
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
    /// 营销员年度目标达成情况 应用层服务接口 - 实现
    /// [说明：CRUD基本操作无需实现，已在基类实现]
    /// </summary>
    public class RptTargetAtSellManYearAppService : BaseReportAppService<RptTargetAtSellManYearDTO>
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


            // im_flow sums t_rm_month_sale per code and per first four characters of oper_date. It
            // is matched on a.year_month, so targets need a 4-character year to find a total. The
            // left join leaves im_amt NULL when there are no sales, and ISNULL makes that 0.
            // Example: target 10000 and im_amt 2500 give yearper 0.25; a null or zero target gives
            // 1. The UNION adds an 'ALL' row so salesmen with branch_no 'ALL' still get a
            // branch_name.
            rSqlTemplate.Append(@"SELECT  a.year_month ,
                                a.code_id ,
                                b.sale_name AS codeName ,
                                a.sale_amt AS targetamt ,
                                ISNULL(im_flow.im_amt,0) AS yearamt,
                                case when ISNULL(sale_amt,0)=0 then 1 else ISNULL(im_flow.im_amt,0)/ISNULL(sale_amt,1) end AS yearper,
                                  c.branch_no,c.branch_name
                                FROM    t_da_sale_target as a
                                        join t_rm_saleman as b on b.sale_id=a.code_id
                                    LEFT JOIN (
                                    select code,left(oper_date,4) oper_date,sum(sale_amt) im_amt
                                    from t_rm_month_sale
                                    {0}    
                                    group by code,left(oper_date,4)
                                        ) im_flow ON im_flow.code= a.code_id and im_flow.oper_date = a.year_month
                                        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
                                {1} 
                         ");

            // 【3.0】查询条件模板
            StringBuilder rSqlWhereTemplateType = new StringBuilder();
            // Outer filter; the salesman join sits in the FROM clause here, unlike the operator
            // reports.
            StringBuilder rSqlWhere = new StringBuilder();

            // time_type '1' and plan_type '3' select which target rows appear.
            rSqlWhere.Append(" And a.time_type='1' ");
            rSqlWhere.Append(" AND a.plan_type='3'");
            // The only condition on t_rm_month_sale. Year and salesman are not filtered inside the
            // derived table; they are narrowed later through the join on code and year.
            rSqlWhereTemplateType.Append(" AND  code_type ='3' ");
            // 单据日期
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                // Applied to the targets only; the matching year total then comes through the
                // join. The value should be 'yyyy'.
                rSqlWhere.Append(" AND a.year_month=@oper_date");
            }
            // 登录操作员
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // Restricts to one salesman by target code_id.
                rSqlWhere.Append(" AND a.code_id=@oper_id");
            }
            // 分店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Keeps rows for the chosen branch plus salesmen whose branch_no is 'ALL'.
                rSqlWhere.Append(" AND (b.branch_no=@branch_no OR b.branch_no='ALL' )");
            }


            // Same gating as the operator reports: skipped for currentOperId "1001" and for
            // currentBranchNo "0000" with isAreaLogin false. Otherwise, 'ALL' salesmen stay
            // visible beside the granted branches. An empty grant list adds 1=2, returning no
            // rows.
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
                        rSqlWhere.Append(" AND (left(b.branch_no,4) IN(" + grantBranch + ") or b.branch_no='ALL')");
                    else
                        rSqlWhere.Append(" AND 1=2");
                }
            }

            // 组装
            string whereTemplateType = string.IsNullOrEmpty(rSqlWhereTemplateType.ToString()) ? "" : string.Format(" where 1=1 {0}", rSqlWhereTemplateType.ToString());
            // 1=1 lets every collected condition start with AND.
            string whereParam = string.IsNullOrEmpty(rSqlWhere.ToString()) ? "" : string.Format(" where 1=1 {0}", rSqlWhere.ToString());

            // The template has only {0} and {1}, so two arguments are passed, unlike the operator
            // reports.
            string rSqlSelect = string.Format(rSqlTemplate.ToString(), whereTemplateType, whereParam);
            #endregion

            return rSqlSelect;
        }
        /// <summary>
        /// 指定SQL汇总列
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
           // Totals target and achieved amounts by alias; yearper is not summed.
           return @"sum(targetamt) as targetamt,sum(yearamt) as yearamt";
        }
        /// <summary>
        /// 指定默认排序字段及排序方式
        /// 注：如果查询模型未提供排序，则启用该默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Salesman id descending when no sort is supplied.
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
            // Mirrors the three key tests in GetSqlString, so each parameter is paired with a
            // placeholder.
            List<SqlParameter> rParams = new List<SqlParameter>();
            // 单据日期
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                rParams.Add(new SqlParameter("@oper_date", conditions["oper_date"].ToObject<string>().Trim()));
            }
            // 登录操作员
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                rParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));
            }
            // 分店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Compared with b.branch_no as the trimmed string.
                rParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }


            // Empty when no condition key has a value; the SQL then has no @ placeholders.
            return rParams;
            #endregion
        }
        #endregion
    }
}
