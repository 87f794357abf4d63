/*
 * Builds the SQL for a per-branch report that sums twelve amt and twelve prof columns from
 * RptSalesMonthAnalysis. It also builds an exec statement for sp_RptSalesMonthAnalysis that takes
 * one year value. GetSqlString and GetParams read the same condition keys with the same
 * trim-and-non-empty tests, so each placeholder put into the query gets a matching SqlParameter.
 * GetSPSqlString is paired with GetSPParams, which always supplies @create_year. The column
 * aliases in the query, GetSumSqlString and GetDefaultSort match the properties of
 * RptSalesMonthAnalysisBranchDTO.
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
    public class RptSalesMonthAnalysisBranchAppService : BaseReportAppService<RptSalesMonthAnalysisBranchDTO>
    {
        protected override string GetSPSqlString()
        {
            // The single placeholder is filled by GetSPParams, so both methods must keep the same
            // parameter name.
            return "exec sp_RptSalesMonthAnalysis @create_year";
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // Unlike GetParams, this value is neither trimmed nor tested for emptiness, so a
            // present non-null entry is passed as is. Only a missing key or a null entry falls
            // back to the current local time in yyyy-MM form: a four-digit year, a hyphen, then a
            // two-digit month.
            string create_year = conditions.ContainsKey("create_year") && conditions["create_year"] != null ? conditions["create_year"].ToObject<string>() : DateTime.Now.ToString("yyyy-MM");
            paras.Add(new SqlParameter("@create_year", create_year));
            return paras;
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            // group_no and group_name alias the branch number and name so the rows fit the shared
            // group properties. Each amt and prof column is summed over every item row of the
            // branch.
            sql.Append(@"SELECT group_no=a.branch_no, group_name=d.branch_name,b.branch_clsno,b.branch_clsname, sum(amt_1)  as amt_1, sum(amt_2)  as amt_2, sum(amt_3)  as amt_3, sum(amt_4)  as amt_4, sum(amt_5)  as amt_5, sum(amt_6)  as amt_6, sum(amt_7)  as amt_7, sum(amt_8)  as amt_8,");
            sql.Append(" sum(amt_9)  as amt_9, sum(amt_10) as amt_10,sum(amt_11) as amt_11,sum(amt_12) as amt_12,");
            sql.Append(" sum(prof_1)  as prof_1, sum(prof_2)  as prof_2,  sum(prof_3)  as prof_3,  sum(prof_4)  as prof_4,");
            sql.Append(" sum(prof_5)  as prof_5,  sum(prof_6)  as prof_6,  sum(prof_7)  as prof_7,  sum(prof_8)  as prof_8,  sum(prof_9)  as prof_9,  sum(prof_10) as prof_10, ");
            sql.Append(" sum(prof_11) as prof_11, sum(prof_12) as prof_12 ");
            sql.Append(@"  FROM RptSalesMonthAnalysis a left join t_bd_branch_info d on a.branch_no=d.branch_no left join t_bd_item_info c on a.item_no = c.item_no ");
            // The inner join drops rows whose branch has no matching area class, including
            // branches absent from t_bd_branch_info, because d.branch_clsno is then null. {0} is
            // replaced by the where clause built below.
            sql.Append(@"  inner join t_bd_branch_area b on b.branch_clsno=d.branch_clsno {0} ");
            StringBuilder sb_conditions = new StringBuilder();
            // A filter is added only for a key whose trimmed value is non-empty. GetParams repeats
            // these exact tests, and changing one side alone leaves a placeholder without a
            // parameter.
            if (conditions.ContainsKey("create_year") && !string.IsNullOrEmpty(conditions["create_year"].ToObject<string>().Trim()))
            {
                sb_conditions.Append(" AND a.oper_year=@create_year");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to this parameter, so the like is a prefix match: an input
                // of 01 becomes 01% and matches 01, 010 and 0123.
                sb_conditions.Append(" AND a.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sb_conditions.Append(" AND d.branch_clsno like @branch_area ");
            }
            // The text GrantByBranch returns for alias a and column branch_no is appended after
            // the user filters, so it lands inside the where clause ahead of GROUP BY.
            string grantSql = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb_conditions.Append(grantSql);

            // GROUP BY shares the builder with the filters, so it follows them in the {0} slot.
            // Grouping on branch number, name and area class gives one row per branch.
            sb_conditions.Append(" GROUP BY a.branch_no, d.branch_name,b.branch_clsno,b.branch_clsname ");

            // Prefixing 1=1 lets every appended filter begin with AND, whichever ones were added.
            string sbFilter = sb_conditions.Length > 0 ? string.Format("where 1=1 {0}", sb_conditions) : "";
            string fullSql = string.Format(sql.ToString(), sbFilter);
            return fullSql;
        }

        protected override string GetSumSqlString()
        {
            // The 24 sums use the same aliases as the columns GetSqlString returns and as the DTO
            // properties, so a new month column must be added in all three places.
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
            // group_no is the alias of a.branch_no, so rows sort by branch number as ascending
            // text.
            return "group_no asc ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("create_year") && !string.IsNullOrEmpty(conditions["create_year"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@create_year", conditions["create_year"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % is added here rather than in the SQL text, after trimming, so input padded
                // with spaces still prefix-matches.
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
