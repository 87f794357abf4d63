/*
 * Serves the salesperson plan analysis: Query first runs a stored procedure that computes results
 * for the current year and month, then reads rows of t_vip_saleman_deduct_result for that month,
 * with both steps in one read-uncommitted transaction. GetSqlString and GetParams use the same
 * non-blank test on sale_id, so the filter and its @sale_id parameter appear together or not at
 * all. The period comes from the server clock at call time, not from conditions. Query adds
 * oper_id and flag to the caller's conditions dictionary.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 导购员销售分析
    /// </summary>
    public class MRptSaleManPlanAnalysisAppservice : BasePhoneReportAppService<MRptSaleManPlanAnalysissDTO>
    {
        /// <summary>
        /// 非报表页面通用查询
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <param name="currentOperId">当前操作员id</param>
        /// <param name="currentBranchNo">当前操作员门店</param>
        /// <param name="currentBranchTradeType">当前门店trade_type</param>
        /// <param name="isAreaLogin">是否地区登陆</param>
        /// <param name="currentAreaNo">操作员地区编号</param>
        /// <returns>dto</returns>
        public override List<MRptSaleManPlanAnalysissDTO> Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The SQL is built before oper_id and flag are added; GetSqlString only looks at
            // sale_id, so this order does not change the text.
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            //结果计算存储过程
            conditions.Add("oper_id", currentOperId);
            // Dictionary.Add throws if the key already exists, so the incoming conditions must not
            // already hold oper_id or flag.
            conditions.Add("flag", "");
            // Two separate lists are built because a SqlParameter can belong to only one command's
            // parameter collection, and the same objects cannot be passed to both commands.
            List<SqlParameter> paramLst = GetParams(conditions);
            List<SqlParameter> paramLst1 = GetParams(conditions);
            if (!paramLst1.Any(p => p.ParameterName == "@sale_id"))
            {
                paramLst1.Add(new SqlParameter("@sale_id", string.Empty));
            }
            if (!paramLst1.Any(p => p.ParameterName == "@oper_id"))
            {
                paramLst1.Add(new SqlParameter("@oper_id", string.Empty));
            }

            // @sale_id and @oper_id are added by GetParams only when non-blank, so the call's list
            // supplies them empty otherwise.
            string spName = @"exec pr_sale_man_plan_compute_one @sale_id,@year,@month,@flag,@oper_id";

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // The procedure and the select share this transaction, so the select sees the rows the
            // procedure has just written before they are committed.
            using (DbContextTransaction tran = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    //执行计算结果存储过程
                    int cnt1 = this.Repository.Database.ExecuteSqlCommand(spName, paramLst1.ToArray());

                    //由sql生成sqlqueryer                  
                    DbRawSqlQuery<MRptSaleManPlanAnalysissDTO> sqlQueryer = this.Repository.Database.SqlQuery<MRptSaleManPlanAnalysissDTO>(sql, paramLst.ToArray());
                    //生成查出的集合
                    List<MRptSaleManPlanAnalysissDTO> lst = sqlQueryer.ToList();
                    tran.Commit();
                    return lst;
                }
                catch (Exception ex)
                {
                    // Rolling back undoes whatever the procedure wrote, and the exception is then
                    // passed on to the caller.
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        ///  拼接sql
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="currentOperId">当前操作员id</param>
        /// <param name="currentBranchNo">当前操作员门店</param>
        /// <param name="currentBranchTradeType">当前门店trade_type</param>
        /// <param name="isAreaLogin">是否地区登陆</param>
        /// <param name="currentAreaNo">操作员地区编号</param>
        /// <returns>字符串类型的sql</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            DateTime now = System.DateTime.Now;
            //参数化sql
            string sql = @"SELECT deduct_no,end_goal,deduct_num FROM t_vip_saleman_deduct_result
                            WHERE month_date=@month_date {0}";

            StringBuilder condition = new StringBuilder();
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                condition.Append(" AND sale_id=@sale_id ");
            }
            // The placeholder is filled with the optional sale_id filter, or with nothing, which
            // leaves only the month filter.
            string result = string.Format(sql, condition);
            return result;
        }

        /// <summary>
        /// 获取sql的参数集合
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>sqlparamters</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            //参数
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim()));
            }
            // The period is taken from the clock on each call, so every list built here carries
            // its own year and month values.
            DateTime now = DateTime.Now;
            list.Add(new SqlParameter("@year", now.Year));
            // Months are zero-padded to two digits; for example, month 3 becomes "03".
            list.Add(new SqlParameter("@month", now.Month < 10 ? "0" + now.Month.ToString() : now.Month.ToString()));
            // Builds a year-month value such as the year followed by "-03", which is compared with
            // the month_date column.
            list.Add(new SqlParameter("@month_date", now.Year + "-" + (now.Month < 10 ? "0" + now.Month.ToString() : now.Month.ToString())));
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {

                list.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));
            }

            // @flag is added whenever the key exists, even if its value is empty; Query always
            // adds flag as "", so its lists always contain @flag.
            if (conditions.ContainsKey("flag"))
            {
                list.Add(new SqlParameter("@flag", conditions["flag"].ToObject<string>().Trim()));
            }

            return list;
        }

        /// <summary>
        /// 获取分页默认排序
        /// </summary>
        /// <returns>string</returns>
        protected override string GetDefaultSort()
        {
            // Returns an empty string, so no default sort order is supplied.
            return string.Empty;
        }
    }
}
