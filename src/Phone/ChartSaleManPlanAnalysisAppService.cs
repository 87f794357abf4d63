/*
 * Builds a one-row chart that compares the target amount with the achieved amount for plan_type
 * '4' targets kept per operator, over either a year or a month. GetSqlString picks one of four
 * summary queries by target_type (yearly or monthly) and target_category ("2" for profit, any
 * other value for sales). It then fills the query's {0} slot with a WHERE tail. GetParams supplies
 * the @year_month and optional @oper_id values that the tail references. Both methods test the
 * same condition keys, so a clause switched on in one must have its parameter switched on in the
 * other.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class ChartSaleManPlanAnalysisAppService : BasePhoneReportAppService<ChartSaleManPlanAnalysisDTO>
    {
        /// <summary>
        /// The inner query gives one row per target record with its operator name, target and
        /// finished amount, and the outer SELECT sums those rows into the single result row.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder whereSql = new StringBuilder();
            sql = @"";
            // When target_type is absent or blank, sql stays empty and the method returns an empty
            // string. GetParams throws for that same case.
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                // target_category is indexed directly, so it must be present whenever target_type
                // is set.
                string category = conditions["target_category"].ToObject<string>().Trim();
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    // Yearly sales query. Finished amount sums SO and RI flow rows whose
                    // oper_date, formatted with style 120 and cut to four characters (yyyy),
                    // equals the target's year_month. Example: a '+' row of 100 and a '-' row of
                    // 30 give -100 + 30 = -70. Other db_no values give NULL, which SUM ignores,
                    // and ISNULL turns an empty match into 0.
                    sql = @"select sum(target_amt) as target_amt,sum(finish_amt) as sale_amt
from (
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
 where 1=1  And a.time_type='1'  AND b.oper_id=a.code_id AND a.plan_type='4' {0}) s";
                    // Category "2" uses profit_amt instead of sale_amt and sheet_amt, for both the
                    // target and the finished sum. The rest of the query is unchanged.
                    if (category == "2")
                    {
                        sql = @"select sum(target_amt) as target_amt,sum(finish_amt) as sale_amt
from (SELECT a.code_id ,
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
 where 1=1  And a.time_type='1'  AND b.oper_id=a.code_id AND a.plan_type='4' {0}) s";
                    }
                }
                else
                {
                    // Monthly variant: it uses time_type '0' and VARCHAR(7), so oper_date is
                    // compared as yyyy-mm. Monthly year_month values must therefore be in that
                    // form.
                    sql = @" select sum(target_amt) as target_amt,sum(finish_amt) as sale_amt
from (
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
where 1=1  And a.time_type='0'  AND b.oper_id=a.code_id AND a.plan_type='4' {0}) s   
 ";
                    if (category == "2")
                    {
                        sql = @"
select sum(target_amt) as target_amt,sum(finish_amt) as sale_amt
from (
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
where 1=1  And a.time_type='0'  AND b.oper_id=a.code_id AND a.plan_type='4' {0}  ) s 
 ";
                    }
                }
            }
            // The oper_id clause is added under the same non-blank test that GetParams uses to add
            // @oper_id, so the clause and its parameter always appear together.
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND b.oper_id LIKE @oper_id ");
            }
            // Always added, because GetParams always supplies @year_month once target_type passes
            // its check.
            whereSql.Append(" AND a.year_month= @year_month ");

            // The tail lands inside the derived table, before ") s", so it filters individual
            // target rows before they are summed.
            string sqlString = string.Format(sql, whereSql);

            return sqlString;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // @year_month comes from the year key for yearly targets and from the month key
            // otherwise. Neither key is checked for presence first.
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    parameters.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
                else
                {
                    parameters.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
            }
            else
            {
                // A missing or blank target_type stops the request here.
                throw new Exception("请选择要查询的目标类型！");
            }


            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE a prefix match on oper_id.
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }

            return parameters;

        }

        /// <summary>
        /// The result is a single aggregate row, so no sort column is given.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Receives the summary row; target_amt and sale_amt match the outer SELECT's aliases. Both are
    /// nullable because SUM over no rows yields NULL.
    /// </summary>
    public class ChartSaleManPlanAnalysisDTO : BasePhoneReportDTO
    {
        private decimal? _saleAmt;
        private decimal? _targetAmt;

        public decimal? sale_amt
        {
            get { return _saleAmt; }
            set { _saleAmt = value; }
        }

        public decimal? target_amt
        {
            get { return _targetAmt; }
            set { _targetAmt = value; }
        }
    }
}
