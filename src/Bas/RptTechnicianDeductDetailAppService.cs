/*
 * Builds the SQL and parameters for a detail report of technician deduction amounts, one row per
 * flow record joined to its stored-value sheet, branch, technician and server entries.
 * GetSqlString fills the {0} slot of a fixed query with optional filters and a branch-scoping
 * clause chosen from the logged-in operator and branch, and GetParams supplies the values those
 * placeholders reference. The two must stay in step: each optional placeholder and its parameter
 * are added under the same non-blank test. The other two overrides return the total expression and
 * the default sort column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;


namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptTechnicianDeductDetailAppService : BaseReportAppService<RptTechnicianDeductDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The flow date wins, with the sheet date as fallback. CONVERT style 20 gives a
            // yyyy-mm-dd string, which SQL Server turns back into a midnight datetime to compare
            // with the datetime parameters, so time of day is dropped and an end bound of 23:59:59
            // still covers that whole day. A server entry matches when it belongs to the sheet's
            // branch or is marked 'ALL'.
            string sql = @" select s.branch_no,brc.branch_name,f.technician_no,ti.technician_name,s.cust_no,s.cust_name,s.sheet_no,si.server_name,ISNULL(f.oper_date,s.oper_date) AS oper_date,f.deduct_amt,s.memo
                            from t_rm_technician_flow f
                            join t_rm_vip_stored s on f.sheet_no=s.sheet_no and f.server_no=s.server_no
                            left join t_bd_branch_info brc on s.branch_no=brc.branch_no
                            join t_bd_technician_info ti on f.technician_no=ti.technician_no
                            join t_rm_vip_storedinfo si on s.server_no=si.server_no AND (si.branch_no =s.branch_no or si.branch_no='ALL')
                            WHERE (CONVERT(varchar(10),ISNULL(f.oper_date,s.oper_date),20) between @beginDate and @endDate )
                                {0} ";
            StringBuilder sb = new StringBuilder();

            // A filter counts only when its key is present with a non-blank trimmed value, the
            // same test GetParams uses.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // With the trailing % that GetParams adds, branch and technician numbers are
                // prefix matches, so "01" also matches "0101"; server_no is matched exactly.
                sb.Append(" AND s.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("technician_no") && !string.IsNullOrEmpty(conditions["technician_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.technician_no like @technician_no");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.server_no=@server_no ");
            }

            // grantBranch is placed into the SQL text below as given, not as a parameter, and is
            // compared with the first four characters of s.branch_no.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 gets no branch restriction at all.
            if (currentOperId != "1001")
            {
                // With no granted branch, AND 1=2 makes the query return no rows rather than all
                // rows.
                if (currentBranchNo != "0000")//分部登录
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))//分部当中的总公司
                        {
                            // A head-office branch sees each branch whose branch_header is the
                            // granted branch, plus the granted branch itself when its trade_type
                            // is '1'.
                            sb.Append(" AND left(s.branch_no,4) IN("+ @" select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch +") )");
                        }
                        else
                        {
                            sb.Append(" AND left(s.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                        sb.Append(" AND 1=2");
                }
                else if(currentBranchNo=="0000"&&isAreaLogin)//片区登录，0000不需要判断
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Area login keeps only the granted list, then drops any branch with
                        // trade_type '1'.
                        sb.Append(" AND left(s.branch_no,4) IN(" + grantBranch + ")");
                        sb.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        sb.Append(" AND 1=2");
                }
                else if(currentBranchNo == "0000")//非片区登录的情况下，总公司不查
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch is only tested for emptiness; rows are kept unless
                        // their branch has a header other than '0000' or trade_type '1'.
                        sb.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                        
                    else
                        sb.Append(" AND 1=2");
                }
            }
            string sqlString = string.Format(sql, sb);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            return "SUM(deduct_amt) AS deduct_amt";
        }

        protected override string GetDefaultSort()
        {
            return "technician_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A missing or blank date, or one converting to null, falls back to these wide bounds,
            // so an empty range covers every row.
            DateTime beginDate = new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                    beginDate = temp.Value;
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {
                    var tempDate = temp.Value;
                    var now = DateTime.Now;
                    // When the end date is today or later and a time was supplied, that time
                    // becomes the upper bound; otherwise, including a future date with no time,
                    // 23:59:59 is added to the given value, so a date at midnight ends at 23:59:59
                    // that day.
                    if (DateTime.Compare(tempDate, now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        now = temp.Value;
                        now = now.AddHours(23);
                        now = now.AddMinutes(59);
                        endDate = now.AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("technician_no") && !string.IsNullOrEmpty(conditions["technician_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@technician_no", conditions["technician_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@server_no", conditions["server_no"].ToObject<string>().Trim()));
            }
            return parameters;
        }

    }
}
