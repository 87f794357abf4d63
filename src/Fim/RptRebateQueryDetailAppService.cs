/*
 * Builds the query, parameters, totals and default sort for a rebate detail report that reads
 * rebate flow rows and joins their branch and area names. GetSqlString adds a filter clause for
 * each non-blank condition, plus a branch-scope clause chosen from the login context. GetParams
 * must supply a matching parameter for each of those conditions, so both methods test each key the
 * same way. GetSumSqlString totals columns by the aliases the base select defines.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class RptRebateQueryDetailAppService : BaseReportAppService<RptRebateQueryDetailDTO>
    {
        

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // all_amt is computed here as the sum of the three rebate columns. {0} receives the
            // WHERE clause, or an empty string when there are no filters.
            string sql = @"select b.branch_no,b.branch_name,a.branch_clsno area_no,a.branch_clsname area_name,flow_no,flowoper_date,sale_amt,bigReg_amt,reg_amt,branch_amt,(bigReg_amt + reg_amt + branch_amt) all_amt
            from t_da_rebate_flow f with(nolock)
            left join t_bd_branch_info b on b.branch_no = f.branch_no
            left join t_bd_branch_area a on a.branch_clsno = b.branch_clsno
             {0} ";

            StringBuilder filterSql = new StringBuilder();
            // A condition counts only when its key exists and its trimmed value is non-blank.
            // GetParams uses the same test, so each @name placed in the SQL gets a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"]?.ToObject<string>()?.Trim()))
            {
                filterSql.Append(" AND f.flowoper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"]?.ToObject<string>()?.Trim()))
            {
                filterSql.Append(" AND f.flowoper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"]?.ToObject<string>()?.Trim()))
            {
                // This is a prefix match, because GetParams appends "%" to branch_no. area_no
                // below gets no wildcard, so it matches only the exact value unless the caller
                // adds one.
                filterSql.Append(" AND f.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("area_no") && !string.IsNullOrEmpty(conditions["area_no"]?.ToObject<string>()?.Trim()))
            {
                filterSql.Append(" AND b.branch_clsno like @area_no");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"]?.ToObject<string>()?.Trim()))
            {
                filterSql.Append(" AND f.flow_no like @sheet_no");
            }

            // The granted-branch text is placed straight into the SQL below through AppendFormat
            // rather than passed as a parameter.
            string grantBranchNos = GetGrantBranch(currentOperId,currentBranchNo,isAreaLogin,currentAreaNo,true);
            // Operator "1001" gets no branch-scope clause and sees every branch the other filters
            // allow.
            if (currentOperId!="1001")
            {
                if (currentBranchNo!="0000")
                {
                    // Whenever no granted branches come back, " AND 1=2" is appended, which makes
                    // the report return no rows.
                    if (!string.IsNullOrEmpty(grantBranchNos))
                    {
                        // left(f.branch_no,4) compares only the first four characters of the
                        // flow's branch number.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            filterSql.AppendFormat(
                             " AND left(f.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", 
                             grantBranchNos);
                        }
                        else
                        {
                            filterSql.AppendFormat(" AND left(f.branch_no,4)={0}", grantBranchNos);
                        }
                    }
                    else filterSql.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)//区级登录
                {
                    if (!string.IsNullOrEmpty(grantBranchNos))
                        filterSql.AppendFormat(" AND left(f.branch_no,4) IN({0})", grantBranchNos);
                    else filterSql.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {  
                    //总部机构登录
                    if (!string.IsNullOrEmpty(grantBranchNos))
                    {
                        // For this headquarters case, grantBranchNos only has to be non-blank and
                        // is not used in the clause. The clause excludes branches whose header is
                        // not "0000", except those with trade_type '5'.
                        filterSql.Append(" AND left(f.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else filterSql.Append(" AND 1=2");
                }
            }

            // "1=1" lets every fragment start with " AND". An empty builder leaves the query with
            // no WHERE at all.
            string filter = filterSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", filterSql.ToString()) : "";
            string returnSql = string.Format(sql, filter);
            return returnSql;
        }

        protected override string GetSumSqlString()
        {
            // Each SUM names a column alias from the base select, so renaming a select column
            // means changing it here too.
            return $"SUM(sale_amt) AS sale_amt,SUM(bigReg_amt) AS bigReg_amt,\r\n                     SUM(reg_amt) AS reg_amt,SUM(branch_amt) AS branch_amt,SUM(all_amt) AS all_amt";
        }


        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<SqlParameter> pars = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"]?.ToObject<string>()?.Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<System.DateTime?>();
                // If the value converts to null, the 1900-01-01 lower bound stands in, and the
                // filter then lets every earlier row through.
                System.DateTime beginDateValue = new System.DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null) beginDateValue = beginDate.Value;
                pars.Add(new SqlParameter("@beginDate", beginDateValue));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"]?.ToObject<string>()?.Trim()))
            {
                var endDate = conditions["endDate"].ToObject<System.DateTime?>();
                System.DateTime endDateValue = new System.DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later is capped at the supplied time when one is
                    // given. Any other end date D becomes D 23:59:59, so that whole day is
                    // included.
                    if (System.DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time!=null)
                    {
                        endDateValue = time.Value;
                    }
                    else
                    {
                        endDateValue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                pars.Add(new SqlParameter("@endDate", endDateValue));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"]?.ToObject<string>()?.Trim()))
            {
               // The trailing "%" turns the LIKE into a prefix match: "01" matches "0123" and
               // "0199".
               pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("area_no") && !string.IsNullOrEmpty(conditions["area_no"]?.ToObject<string>()?.Trim()))
            {
                // Only trimmed, with no wildcard added.
                pars.Add(new SqlParameter("@area_no", conditions["area_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"]?.ToObject<string>()?.Trim()))
            {
                pars.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim()+"%"));
            }
            return pars;
        }
        
    }
}
