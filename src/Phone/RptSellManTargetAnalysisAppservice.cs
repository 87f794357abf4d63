/*
 * Builds a report that compares each salesperson's target for a year or month with what was
 * achieved, both as an amount and as a ratio. GetSqlString chooses one of four query texts from
 * target_type and target_category, then fills their single {0} slot with salesperson and
 * branch-permission filters. Without a target_type it returns an empty string, and GetParams
 * throws for that same input. GetParams binds @year_month from the year or month condition, and
 * binds @sale_man and @sale_id when sale_man or sale_flag are set.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    //销售目标统计 接口实现类
    public class RptSellManTargetAnalysisAppservice : BasePhoneReportAppService<RptSellManTargetAnalysisDTO>
    {
        /// <summary>
        /// 获取要查询的sql语句
        /// </summary>
        /// <param name="conditions">前端传递过来的过滤条件</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId
            , string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = "";
            var sqlBuild = new StringBuilder();
            OperGrantService operSrv = new OperGrantService();
            //报表统一用t_bd_branch_info，为了提高查询效率，所以这里用较为复杂的sql查询语句
            sql = "";
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                // target_category is read without a key check, so it must be present whenever
                // target_type is; the dictionary indexer throws otherwise.
                string target_category = conditions["target_category"].ToObject<string>().Trim();
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    // Yearly sales target: targets with time_type '1' for @year_month, against the
                    // sum of monthly sales whose first four characters equal the year. target_per
                    // divides actual by target, and NULLIF turns a zero target into a divisor of
                    // 1. So 8000 against 10000 gives 0.8, while a zero target returns the actual
                    // amount itself. The UNION adds an 'ALL' branch row so that salespeople
                    // assigned to ALL still get a branch name.
                    sql = @"
SELECT  
a.year_month ,
a.code_id ,
b.sale_name AS sale_man ,
a.sale_amt AS target_amt ,
a.time_type as target_type,
a.year_month,
ISNULL(( SELECT    SUM(sale_amt)
    FROM      dbo.t_rm_month_sale with(nolock)
    where 1=1  AND a.code_id = code AND code_type = '3' AND a.year_month = left(oper_date,4) AND left(oper_date,4)=@year_month
),0) AS sale_amt,
ISNULL(( SELECT    SUM(sale_amt)
    FROM      dbo.t_rm_month_sale with(nolock)
    where 1=1  AND a.code_id = code AND code_type = '3' AND a.year_month = left(oper_date,4) AND left(oper_date,4)=@year_month
    ),0)/ISNULL(NULLIF(sale_amt,0),1) AS target_per,
    c.branch_no,c.branch_name
FROM    t_da_sale_target as a with(nolock),
        t_rm_saleman as b with(nolock)
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info with(nolock) UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1  AND b.sale_id=a.code_id AND a.plan_type='3'And (a.time_type='1' AND a.year_month=@year_month) {0}  
 ";
                    if (target_category == "2")
                    {
                        // target_category "2" switches to profit. The achieved value sums
                        // profit_amt from 'PT' flow rows of this order_man, with sale_way A and C
                        // counted positive, B negative, and anything else as 0. The year is the
                        // first four characters of style 120.
                        sql = @"
SELECT  
a.year_month ,
a.code_id ,
b.sale_name AS sale_man ,
a.profit_amt AS target_amt ,
a.time_type as target_type,
a.year_month,
ISNULL(( SELECT    SUM(CASE sale_way
                WHEN 'A' THEN profit_amt
                WHEN 'B' THEN -profit_amt
                WHEN 'C' THEN profit_amt
                ELSE '0'
                END)
    FROM      dbo.t_im_flow with(nolock)
    where 1=1  AND a.code_id = order_man AND trans_no='PT' AND a.year_month = CONVERT(VARCHAR(4),oper_date,120) AND  CONVERT(VARCHAR(4),oper_date,120)=@year_month
),0) AS sale_amt,
ISNULL(( SELECT    SUM(CASE sale_way
                WHEN 'A' THEN profit_amt
                WHEN 'B' THEN -profit_amt
                WHEN 'C' THEN profit_amt
                ELSE '0'
                END)
    FROM      dbo.t_im_flow with(nolock)
    where 1=1  AND a.code_id = order_man AND trans_no='PT' AND a.year_month = CONVERT(VARCHAR(4),oper_date,120) AND  CONVERT(VARCHAR(4),oper_date,120)=@year_month
    ),0)/ISNULL(NULLIF(profit_amt,0),1) AS target_per,
    c.branch_no,c.branch_name
FROM    t_da_sale_target as a with(nolock),
        t_rm_saleman as b with(nolock)
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info with(nolock) UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1  AND b.sale_id=a.code_id AND a.plan_type='3'And (a.time_type='1' AND a.year_month=@year_month) {0}  
 ";
                    }
                }
                else
                {
                    // Any target_type other than target_year is treated as monthly. It uses
                    // time_type '0' and compares the monthly sales oper_date directly with
                    // @year_month.
                    sql = @"
SELECT  
a.year_month ,
a.code_id ,
b.sale_name AS sale_man ,
a.time_type as target_type,
a.year_month,
a.sale_amt AS target_amt ,c.branch_no,c.branch_name,
ISNULL(( SELECT    SUM(sale_amt)
    FROM      dbo.t_rm_month_sale with(nolock)
    where 1=1  AND a.code_id = code AND code_type = '3' AND a.year_month = oper_date AND  oper_date=@year_month
),0) AS sale_amt,
ISNULL(( SELECT    SUM(sale_amt)
    FROM      dbo.t_rm_month_sale with(nolock)
    where 1=1  AND a.code_id = code AND code_type = '3' AND a.year_month = oper_date AND  oper_date=@year_month
    ),0)/ISNULL(NULLIF(sale_amt,0),1) AS target_per
FROM    t_da_sale_target as a with(nolock),
        t_rm_saleman as b  with(nolock)
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info with(nolock) UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1   AND b.sale_id=a.code_id AND a.plan_type='3' And (a.time_type='0' AND a.year_month=@year_month) {0}   
 ";
                    if (target_category == "2")
                    {
                        // For monthly profit, style 120 cut to seven characters gives 'yyyy-mm',
                        // so @year_month must use that form to match any flow rows.
                        sql = @"
SELECT  
a.year_month ,
a.code_id ,
b.sale_name AS sale_man ,
a.time_type as target_type,
a.year_month,
a.profit_amt AS target_amt ,c.branch_no,c.branch_name,
ISNULL(( SELECT    SUM(CASE sale_way
                WHEN 'A' THEN profit_amt
                WHEN 'B' THEN -profit_amt
                WHEN 'C' THEN profit_amt
                ELSE '0'
                END)
    FROM      dbo.t_im_flow with(nolock)
    where 1=1  AND a.code_id = order_man AND trans_no='PT' AND a.year_month = CONVERT(VARCHAR(7),oper_date,120) AND  CONVERT(VARCHAR(7),oper_date,120)=@year_month
),0) AS sale_amt,
ISNULL(( SELECT    SUM(CASE sale_way
                WHEN 'A' THEN profit_amt
                WHEN 'B' THEN -profit_amt
                WHEN 'C' THEN profit_amt
                ELSE '0'
                END)
    FROM      dbo.t_im_flow with(nolock)
    where 1=1  AND a.code_id = order_man AND trans_no='PT' AND a.year_month = CONVERT(VARCHAR(7),oper_date,120) AND  CONVERT(VARCHAR(7),oper_date,120)=@year_month
    ),0)/ISNULL(NULLIF(profit_amt,0),1) AS target_per
FROM    t_da_sale_target as a with(nolock),
        t_rm_saleman as b with(nolock)
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info with(nolock) UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1   AND b.sale_id=a.code_id AND a.plan_type='3' And (a.time_type='0' AND a.year_month=@year_month) {0}   
 ";
                    }
                }
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Prefix match on sale_id. The parameter's Size covers the whole input
                // plus "%".
                sqlBuild.Append(" AND b.sale_id LIKE @sale_man ");
            }
            // Operator 1001 gets neither the salesperson restriction nor the branch grant.
            if (currentOperId != "1001")
            {
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag true, the rows are limited to exactly the salesperson whose
                    // id GetParams binds as @sale_id.
                    sqlBuild.Append(" and( b.sale_id = @sale_id ) ");
                }
                // The base helper returns a ready SQL fragment on column b.branch_no, which is
                // appended as it is to slot {0}.
                string branch_grant = GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo
                    , currentBranchTradeType, isAreaLogin, currentAreaNo);
                sqlBuild.Append(branch_grant);
            }
            // sqlBuild fills {0}; when no target_type was given, sql is still empty and an empty
            // string is returned.
            sql = string.Format(sql, sqlBuild);
            return sql;
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? curTime = DateTime.Now;
            var param = new List<SqlParameter>();
            //目标年月
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    // For yearly targets the value comes from the "year" condition, and for
                    // monthly targets from "month"; either key is read without a check and must be
                    // present.
                    param.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
                else
                {
                    param.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
            }
            else
            {
                // A missing or blank target_type stops the request here, before any query runs.
                throw new Exception("请选择要查询的目标类型！");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                string saleMan = conditions["sale_man"].ToObject<string>().Trim() + "%";
                param.Add(new SqlParameter("@sale_man", saleMan) { SqlDbType = SqlDbType.VarChar, Size = saleMan.Length });
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key binds an empty string, which matches no salesperson, so
                // the report comes back empty.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                param.Add(new SqlParameter("@sale_id", saleId ?? "") { SqlDbType = SqlDbType.VarChar });
            }
            return param;
        }

        /// <summary>
        /// 特殊的排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // No default sort expression is supplied, and none of the four query texts contains an
            // ORDER BY.
            return string.Empty;
        }
    }

}
