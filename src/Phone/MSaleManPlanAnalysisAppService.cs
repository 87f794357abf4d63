/*
 * Produces the salesperson target report: each operator's target from t_da_sale_target next to the
 * amount actually achieved in t_im_flow, by year or by month, in amount or profit mode.
 * GetSqlString picks one of four SQL templates from target_type and target_category and fills its
 * {0} slot with filters. GetParams supplies @year_month and the optional @oper_id from the same
 * conditions. The two must stay in step, since each placeholder written into the SQL needs a
 * parameter of that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 业务员考核统计报表
    /// </summary>
    public class MSaleManPlanAnalysisAppService : BasePhoneReportAppService<MSaleManPlanAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string strSql = "";
            StringBuilder strWhere = new StringBuilder();
            strSql = "";
            string target_category, target_type;
            // target_category is read without a key check, so it must be sent along with
            // target_type. Any target_type other than "target_year" selects the monthly templates.
            // With no target_type, strSql stays empty and an empty string is returned.
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                target_category = conditions["target_category"].ToObject<string>().Trim();
                target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    // finish_amt subtracts sheet_amt on db_no '+' rows and adds it on '-' rows,
                    // for trans_no SO or RI, so a '+' row of 500 and a '-' row of 80 give -420.
                    // Other db_no values yield NULL, which SUM skips, and ISNULL gives 0 when
                    // nothing matches. CONVERT style 120 starts with the year, so VARCHAR(4)
                    // compares the year alone to a.year_month.
                    strSql = @"--业务员考核  年   销量模式
SELECT a.code_id ,
b.oper_name AS codeName ,
a.sale_amt AS target_amt ,
ISNULL(( SELECT SUM(CASE db_no WHEN '+' THEN -sheet_amt   --出库(销售)
                  WHEN '-' THEN sheet_amt    --入库（退货）
                END)
  FROM dbo.t_im_flow with(nolock)
  where 1=1  AND a.code_id = order_man AND trans_no in('SO','RI') 
  AND a.year_month = CONVERT(VARCHAR(4),oper_date,120)
),0) AS finish_amt
FROM t_da_sale_target as a with(nolock), t_sys_operator as b with(nolock) 
 where 1=1  And a.time_type='1'  AND b.oper_id=a.code_id AND a.plan_type='4' {0}";
                    // Category "2" is profit mode: target_amt and finish_amt use profit_amt with
                    // the same sign rule.
                    if (target_category == "2")
                    {
                        strSql = @"SELECT a.code_id ,
b.oper_name AS codeName ,
a.profit_amt AS target_amt ,
ISNULL(( SELECT SUM(CASE db_no WHEN '+' THEN -profit_amt   --出库(销售)
                  WHEN '-' THEN profit_amt    --入库（退货）
                END)
  FROM dbo.t_im_flow with(nolock)
  where 1=1  AND a.code_id = order_man AND trans_no in('SO','RI') 
  AND a.year_month = CONVERT(VARCHAR(4),oper_date,120)
),0) AS finish_amt
FROM t_da_sale_target as a with(nolock), t_sys_operator as b with(nolock)
 where 1=1  And a.time_type='1'  AND b.oper_id=a.code_id AND a.plan_type='4' {0}";
                    }
                }
                else
                {
                    // Monthly rows use time_type '0', and VARCHAR(7) keeps the year and month in
                    // yyyy-MM form, which a.year_month and the month condition must match.
                    strSql = @" --业务员考核  月   销量模式
 SELECT a.code_id ,
b.oper_name AS codeName ,a.sale_amt AS target_amt ,
ISNULL(( SELECT    SUM(CASE db_no
              WHEN '+' THEN -sheet_amt   --出库(销售)
              WHEN '-' THEN sheet_amt    --入库（退货）
            END)

FROM      dbo.t_im_flow with(nolock)
where 1=1  AND a.code_id = order_man AND trans_no in('SO','RI') 
AND a.year_month = CONVERT(VARCHAR(7),oper_date,120)
),0) AS finish_amt
FROM t_da_sale_target as a with(nolock),t_sys_operator as b with(nolock) 
where 1=1  And a.time_type='0'  AND b.oper_id=a.code_id AND a.plan_type='4' {0}   
 ";
                    if (target_category == "2")
                    {
                        strSql = @"
  --业务员考核  月   毛利模式
 SELECT a.code_id ,
b.oper_name AS codeName ,a.profit_amt AS target_amt ,
ISNULL(( SELECT    SUM(CASE db_no
              WHEN '+' THEN -profit_amt   --出库(销售)
              WHEN '-' THEN profit_amt    --入库（退货）
            END)

FROM      dbo.t_im_flow with(nolock)
where 1=1  AND a.code_id = order_man AND trans_no in('SO','RI') 
AND a.year_month = CONVERT(VARCHAR(7),oper_date,120)
),0) AS finish_amt
FROM t_da_sale_target as a with(nolock),t_sys_operator as b with(nolock) 
where 1=1  And a.time_type='0'  AND b.oper_id=a.code_id AND a.plan_type='4' {0}   
 ";
                    }
                }
            }
            // Added under the same test GetParams uses, so @oper_id appears only when the
            // parameter exists; GetParams gives its value a trailing '%' for a prefix match.
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.oper_id LIKE @oper_id ");
            }
            strWhere.Append(" AND a.year_month= @year_month ");
            string strReturn = string.Format(strSql,
                                strWhere);
            return strReturn;

        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? nowDate = DateTime.Now;
            List<SqlParameter> paras = new List<SqlParameter>();
            #region year_month
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim())){
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    paras.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
                else
                {
                    paras.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
            }
            else
            {
                throw new Exception("请选择要查询的目标类型！");
            }
            #endregion
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            return paras;
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

}
