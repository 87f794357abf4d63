/*
 * Builds the query for a customer report over t_rm_gzcustomer_temp by overriding the hooks of a
 * base report service. GetSqlString turns the request conditions, plus a branch-grant fragment,
 * into a SELECT with an optional WHERE clause. GetParams supplies the values for the same
 * conditions, so the two methods must test each condition identically. Rows sort by cust_no by
 * default, and no summary query is given.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class GZCustomerInfoAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<GZCustomerInfoDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} slot receives either the WHERE clause or an empty string. temp_cust_no is
            // aliased to cust_no so it fills the DTO property of that name.
            string sql = "SELECT temp_cust_no AS cust_no,branch_no,cust_name,cust_man,cust_tel from t_rm_gzcustomer_temp  {0} ";

            StringBuilder whereBuilder = new StringBuilder();
            //查询条件
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                // A value that is only whitespace trims to empty and adds no filter. Each
                // placeholder added here needs a parameter added in GetParams under the same test,
                // or the query names a parameter that is never declared.
                whereBuilder.Append(" AND t_rm_gzcustomer_temp.temp_cust_no LIKE @cust_no");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND t_rm_gzcustomer_temp.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND t_rm_gzcustomer_temp.cust_tel LIKE @cust_tel");
            }

            //授权机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND t_rm_gzcustomer_temp.branch_no = @branch_no");
            }

            // The grant fragment goes after the user filters and counts toward the non-empty check
            // below.
            string branchSql = GrantByBranch("t_rm_gzcustomer_temp", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereBuilder.Append(branchSql);

            // The 1=1 lets every fragment start with AND.
            string whereString = whereBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereBuilder.ToString()) : "";

            sql = string.Format(sql, whereString);

            return sql;
        }

        /// <summary>
        /// 获取预查询完毕后的sql，报表列表需重写此方法
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            //不可能存在union的情况
            return null;
        }

        protected override string GetDefaultSort()
        {
            // This names the alias from the SELECT, not the table column.
            return "cust_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            //查询条件
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes a prefix match, so "A1" becomes "A1%" and matches "A100".
                parameterList.Add(new SqlParameter("@cust_no", conditions["cust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // There is no wildcard here, so the branch must match exactly.
                parameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@cust_tel", conditions["cust_tel"].ToObject<string>().Trim() + "%"));
            }

            return parameterList;
        }
    }
}
