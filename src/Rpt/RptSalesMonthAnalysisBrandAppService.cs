/*
 * Builds the SQL for a per-brand version of the monthly report. Rows of RptSalesMonthAnalysis are
 * joined to branches, items and brands, filtered by year, branch and branch area, then summed into
 * twelve amt and twelve prof columns per brand. GetSqlString and GetParams apply identical
 * trim-and-non-empty tests to the same condition keys, so placeholders and SqlParameters stay in
 * step. The aliases used by the query, GetSumSqlString and GetDefaultSort match the properties of
 * RptSalesMonthAnalysisBrandDTO.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Attributes;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSalesMonthAnalysisBrandAppService : BaseReportAppService<RptSalesMonthAnalysisBrandDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            // group_no and group_name hold the brand number from the item table and the brand name
            // from the brand table.
            sql.Append(@"SELECT group_no=b.item_brand, group_name=c.item_brandname, sum(amt_1)  as amt_1, sum(amt_2)  as amt_2, sum(amt_3)  as amt_3, sum(amt_4)  as amt_4, sum(amt_5)  as amt_5, sum(amt_6)  as amt_6, sum(amt_7)  as amt_7, sum(amt_8)  as amt_8,");
            sql.Append(" sum(amt_9)  as amt_9, sum(amt_10) as amt_10,sum(amt_11) as amt_11,sum(amt_12) as amt_12,");
            sql.Append(" sum(prof_1)  as prof_1, sum(prof_2)  as prof_2,  sum(prof_3)  as prof_3,  sum(prof_4)  as prof_4,");
            sql.Append(" sum(prof_5)  as prof_5,  sum(prof_6)  as prof_6,  sum(prof_7)  as prof_7,  sum(prof_8)  as prof_8,  sum(prof_9)  as prof_9,  sum(prof_10) as prof_10, ");
            sql.Append(" sum(prof_11) as prof_11, sum(prof_12) as prof_12 ");
            // Every join here is a left join, so a sales row whose item or brand is missing is
            // kept. All such rows share a null b.item_brand and are summed into one group with
            // null group_no. {0} receives the where clause built below.
            sql.Append(@"  FROM RptSalesMonthAnalysis a left join t_bd_branch_info d on a.branch_no=d.branch_no left join t_bd_item_info b on a.item_no = b.item_no  left join t_bd_item_brand c on b.item_brand = c.item_brand    {0}");
            StringBuilder sb_conditions = new StringBuilder();
            // The filters still act on branch columns, a.branch_no and d.branch_clsno, although
            // rows are grouped by brand, so the branch and area choices narrow which sales feed
            // each brand total.
            if (conditions.ContainsKey("create_year") && !string.IsNullOrEmpty(conditions["create_year"].ToObject<string>().Trim()))
            {
                sb_conditions.Append(" AND a.oper_year=@create_year");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb_conditions.Append(" AND a.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sb_conditions.Append(" AND d.branch_clsno like @branch_area ");
            }
            // The text returned by GrantByBranch for alias a and column branch_no goes after the
            // user filters, inside the where clause and before GROUP BY.
            string grantSql = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb_conditions.Append(grantSql);

            // Grouping on brand number and name gives one output row per brand.
            sb_conditions.Append(" GROUP BY b.item_brand,c.item_brandname  ");

            // 1=1 lets each appended filter begin with AND, whichever filters were added.
            string sbFilter = sb_conditions.Length > 0 ? string.Format("where 1=1 {0}", sb_conditions) : "";
            string fullSql = string.Format(sql.ToString(), sbFilter);
            return fullSql;
        }

        protected override string GetSumSqlString()
        {
            // The aliases must stay identical to the columns of GetSqlString and the DTO
            // properties.
            return @"  SUM(amt_1) AS amt_1,
                     SUM(amt_2) AS amt_2,
                     SUM(amt_3) AS amt_3,
                     SUM(amt_4) AS amt_4,
                     SUM(amt_5) AS amt_5,
                     SUM(amt_6) AS amt_6,
                     SUM(amt_7) AS amt_7,
                     SUM(amt_8) AS amt_8,
                     SUM(amt_9) AS amt_9,
                     SUM(amt_10) AS amt_10,
                     SUM(amt_11) AS amt_11,
                     SUM(amt_12) AS amt_12,

                     SUM(prof_1) AS prof_1,
                     SUM(prof_2) AS prof_2,
                     SUM(prof_3) AS prof_3,
                     SUM(prof_4) AS prof_4,
                     SUM(prof_5) AS prof_5,
                     SUM(prof_6) AS prof_6,
                     SUM(prof_7) AS prof_7,
                     SUM(prof_8) AS prof_8,
                     SUM(prof_9) AS prof_9,
                     SUM(prof_10) AS prof_10,
                     SUM(prof_11) AS prof_11,
                     SUM(prof_12) AS prof_12
                     ";
        }

        protected override string GetDefaultSort()
        {
            // Here group_no is the brand number, so rows sort by brand as ascending text.
            return "group_no asc ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // These tests must mirror GetSqlString exactly, or a placeholder is left without a
            // value.
            if (conditions.ContainsKey("create_year") && !string.IsNullOrEmpty(conditions["create_year"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@create_year", conditions["create_year"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed input gets a trailing %, so an input of A1 becomes A1% and matches every
                // branch number that starts with A1.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }
    }
}
