/*
 * Lists each salesman's plan_type '3' target for a year or month beside the amount actually
 * achieved. GetSqlString picks one of four per-row queries by target_type (yearly or monthly) and
 * target_category ("2" for profit, any other value for sales). It fills their {0} slot with an
 * optional salesman prefix filter, an optional single-salesman restriction and branch-permission
 * clauses. GetParams supplies @year_month, @sale_man and @sale_id. Each clause and its parameter
 * are switched on by the same condition test in both methods, so the two methods must change
 * together.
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
    public class ChartSellManTargetAnalysisAppService : BasePhoneReportAppService<ChartSellManTargetAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";

            StringBuilder whereSql = new StringBuilder();


            OperGrantService operGrantSrv = new OperGrantService();
            sql = @"";
            // Absent or blank target_type leaves sql empty, so the method returns an empty string;
            // GetParams throws in that case.
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                // target_category is indexed directly, so it must accompany target_type.
                string category = conditions["target_category"].ToObject<string>().Trim();
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    // Yearly sales: the achieved amount sums t_rm_month_sale rows for the salesman
                    // (code_type '3') whose first four characters of oper_date equal both the
                    // target's year and @year_month. ISNULL yields 0 when there are no such rows.
                    sql = @"
SELECT  
a.code_id ,
b.sale_name AS sale_man ,
a.sale_amt AS target_amt ,
ISNULL(( SELECT    SUM(sale_amt)
    FROM      dbo.t_rm_month_sale with(nolock)
    where 1=1  AND a.code_id = code AND code_type = '3' AND a.year_month = left(oper_date,4) AND left(oper_date,4)=@year_month
),0) AS sale_amt
FROM    t_da_sale_target as a with(nolock),
        t_rm_saleman as b with(nolock) 
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info with(nolock) UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1  AND b.sale_id=a.code_id AND a.plan_type='3'And (a.time_type='1' AND a.year_month=@year_month) {0}  ";
                    if (category == "2")
                    {
                        // The profit variant reads t_im_flow instead. It takes only trans_no 'PT'
                        // rows and signs profit by sale_way: 'A' and 'C' add, 'B' subtracts, and
                        // any other way adds 0. For example, 50 and 20 on 'A' with 10 on 'B' give
                        // 60. The year comes from oper_date in style 120, cut to four characters.
                        sql = @"
SELECT  
a.code_id ,
b.sale_name AS sale_man ,
a.profit_amt AS target_amt ,
ISNULL(( SELECT    SUM(CASE sale_way
                    WHEN 'A' THEN profit_amt
                    WHEN 'B' THEN -profit_amt
                    WHEN 'C' THEN profit_amt
                    ELSE '0'
                END)
    FROM      dbo.t_im_flow with(nolock)
    where 1=1  AND a.code_id = order_man AND trans_no='PT' AND a.year_month = CONVERT(VARCHAR(4),oper_date,120) AND  CONVERT(VARCHAR(4),oper_date,120)=@year_month
),0) AS sale_amt
FROM    t_da_sale_target as a with(nolock),
        t_rm_saleman as b  with(nolock)
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info with(nolock) UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1  AND b.sale_id=a.code_id AND a.plan_type='3'And (a.time_type='1' AND a.year_month=@year_month) {0}  ";
                    }
                }
                else
                {
                    // Monthly sales: time_type '0', and oper_date must equal @year_month exactly,
                    // unlike the yearly prefix match.
                    sql = @"
SELECT  
a.code_id ,
b.sale_name AS sale_man ,
a.sale_amt AS target_amt,
ISNULL(( SELECT    SUM(sale_amt)
    FROM      dbo.t_rm_month_sale with(nolock)
    where 1=1  AND a.code_id = code AND code_type = '3' AND a.year_month = oper_date AND  oper_date=@year_month
),0) AS sale_amt
FROM    t_da_sale_target as a with(nolock),
        t_rm_saleman as b with(nolock)
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info with(nolock) UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1   AND b.sale_id=a.code_id AND a.plan_type='3' And (a.time_type='0' AND a.year_month=@year_month) {0}   ";
                    if (category == "2")
                    {
                        // Monthly profit compares the first seven characters of oper_date in style
                        // 120 (yyyy-mm) with @year_month.
                        sql = @"
SELECT  
a.code_id ,
b.sale_name AS sale_man ,
a.profit_amt AS target_amt,
ISNULL(( SELECT    SUM(CASE sale_way
                    WHEN 'A' THEN profit_amt
                    WHEN 'B' THEN -profit_amt
                    WHEN 'C' THEN profit_amt
                    ELSE '0'
                END)
    FROM      dbo.t_im_flow with(nolock)
    where 1=1  AND a.code_id = order_man AND trans_no='PT' AND a.year_month = CONVERT(VARCHAR(7),oper_date,120) AND  CONVERT(VARCHAR(7),oper_date,120)=@year_month
),0) AS sale_amt
FROM    t_da_sale_target as a with(nolock),
        t_rm_saleman as b with(nolock)
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info with(nolock) UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1   AND b.sale_id=a.code_id AND a.plan_type='3' And (a.time_type='0' AND a.year_month=@year_month) {0}   ";
                    }
                }
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // GetParams appends % for a prefix match on sale_id.
                whereSql.Append(" AND b.sale_id LIKE @sale_man ");
            }


            string isHeadOffice;
            // Operator "1001" skips both the sale_flag restriction and every branch clause.
            if (currentOperId != "1001")
            {
                // sale_flag narrows the result to one salesman; GetParams adds @sale_id under the
                // same test.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
                {
                    whereSql.Append(" and( b.sale_id = @sale_id ) ");
                }

                isHeadOffice = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // With an empty grant scope, each branch of the logic appends 1=2 and no rows
                // return. Otherwise the clauses mirror the start-sell report but test b.branch_no.
                // They also keep salesmen whose branch_no is 'ALL'.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(isHeadOffice))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereSql.Append(" AND (b.branch_no='ALL' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + isHeadOffice + " or (trade_type = '1' and branch_no =" + isHeadOffice + ")))");
                        }
                        else
                        {
                            whereSql.Append(" AND (left(b.branch_no,4)=" + isHeadOffice + " or b.branch_no='ALL') ");
                        }
                    }
                    else
                        whereSql.Append(" AND 1=2");
                }
                else
                {
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(isHeadOffice))
                        {
                            whereSql.Append(" AND ( left(b.branch_no,4) IN(" + isHeadOffice + ") or b.branch_no='ALL')");
                            if (!operGrantSrv.SuperGrant_flag(currentOperId))
                            {
                                // This exclusion is a separate AND outside the 'ALL' alternative,
                                // so it applies to every row.
                                whereSql.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                            }
                        }
                        else
                            whereSql.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000")
                    {
                        if (!string.IsNullOrEmpty(isHeadOffice))
                        {
                            if (!operGrantSrv.SuperGrant_flag(currentOperId))
                            {
                                whereSql.Append(" AND (b.branch_no='ALL' or left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' ))");
                            }
                        }
                        else
                            whereSql.Append(" AND 1=2");
                    }
                }

            }

            // The tail goes at the end of the outer WHERE, so each clause starts with AND. With no
            // salesman or permission clause, the slot is empty.
            string sqlString = string.Format(sql, whereSql);

            return sqlString;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    // @year_month takes year for yearly targets and month otherwise. It must be in
                    // the form that the chosen query compares against.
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



            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                string saleMan = conditions["sale_man"].ToObject<string>().Trim() + "%";
                // Size is the full pattern length including %, so the prefix pattern is kept
                // whole.
                parameters.Add(new SqlParameter("@sale_man", saleMan) { SqlDbType = SqlDbType.VarChar, Size = saleMan.Length });
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
            {
                // A missing or null sale_id becomes an empty string, which matches only a salesman
                // whose id is empty.
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                parameters.Add(new SqlParameter("@sale_id", saleId ?? "") { SqlDbType = SqlDbType.VarChar });
            }

            return parameters;

        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Receives target_amt and sale_amt for each row. Both are nullable so that NULL column values
    /// can be held.
    /// </summary>
    public class ChartSellManTargetAnalysisDTO : BasePhoneReportDTO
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
