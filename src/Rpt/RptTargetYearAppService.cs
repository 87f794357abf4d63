/*
 * Builds the query for a yearly sales-target report: each row of t_da_sell_aim with flag=1 gets
 * its branch name and a month_sell2 total of so_amt plus pos_amt from t_da_jxc_month for the same
 * branch and year. GetSqlString and GetParams test the year_month condition the same way, so the
 * @year_month placeholder and its parameter are always added together. Branch access rules from
 * GetGrantBranch narrow the rows for every operator except "1001".
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTargetYearAppService : BaseReportAppService<RptTargetMonthDTO> 
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();

            sql.Append("SELECT a.*, branch_name, ");
            // convert style 112 renders oper_date as yyyymmdd, and substring 1,4 keeps only the
            // year, so a target row matches only when its year_month column holds a four-character
            // year. The outer isnull turns "no month rows" into 0.00.
            sql.Append(" isnull((Select sum(isnull(so_amt,0) + isnull(pos_amt,0) ) from t_da_jxc_month where substring(convert(varchar(12),oper_date,112),1,4) = a.year_month  and branch_no = a.branch_no),0.00) as month_sell2 ");
            
            sql.Append(" FROM t_da_sell_aim a LEFT JOIN t_bd_branch_info b ON a.branch_no=b.branch_no  ");
            // The base query already has a WHERE, so every fragment placed into {0} must begin
            // with AND.
            sql.Append(" WHERE flag=1 {0}");

            StringBuilder where = new StringBuilder();

            if (conditions.ContainsKey("year_month") &&
                !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.year_month = @year_month");
            }

            //权限控制
            string branchnostr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // For a store login, branchnostr is written straight into the text and compared with
            // the first four characters of branch_no. For a head-office area login it becomes an
            // IN list. An empty grant adds 1=2, which returns no rows. A head-office login without
            // an area gets no branch filter.
            if (currentOperId != "1001")//===不为超级管理员
            {
                //===如果为门店账号登陆
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchnostr))
                    {
                        where.AppendFormat(" AND left(a.branch_no,4)={0}", branchnostr);
                    }
                    else
                        where.Append(" AND 1=2");
                }//===如果为总部账号登陆，并且只能查看某些地区的数据（机构结点中是地区）
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchnostr))
                        where.AppendFormat(" AND left(a.branch_no,4) IN({0})", branchnostr);
                    else
                        where.Append(" AND 1=2");
                }
            }

            string cond = where.Length > 0 ? where.ToString() : "";
            string sqlstr = string.Format(sql.ToString(), cond);
            return sqlstr;
        }

        protected override string GetSumSqlString()
        {
            // No aggregate column list is supplied for this report.
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlparams = new List<SqlParameter>();

            if (conditions.ContainsKey("year_month") &&
                !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }

            return sqlparams;
        }
    }
}
