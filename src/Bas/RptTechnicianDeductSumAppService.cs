/*
 * Builds a report of deduction totals per branch and technician for a date range, as SQL text plus
 * matching parameters. GetSqlString fills the {0} slot of a grouped query with filter clauses.
 * Those clauses come from the request conditions and from the caller's operator, branch and area.
 * GetParams supplies a value for each named parameter those clauses use. Both methods test the
 * same condition keys the same way, so a filter added to one must be added to the other.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptTechnicianDeductSumAppService : BaseReportAppService<RptTechnicianDeductSumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Flow lines join stored-value sheets on both sheet_no and server_no, and the branch
            // comes from the sheet. A missing branch_info row leaves branch_name null, while
            // technicians without info or grade rows are dropped. The flow's oper_date is used
            // when present, else the sheet's, cut to a yyyy-mm-dd string before comparing with the
            // datetime parameters.
            string sqlStr = @" select s.branch_no,brc.branch_name,f.technician_no,ti.technician_name,tg.grade_name,SUM(isnull(f.deduct_amt,0)) as deduct_amt
                                from t_rm_technician_flow f
                                join t_rm_vip_stored s on f.sheet_no=s.sheet_no and f.server_no=s.server_no
                                left join t_bd_branch_info brc on s.branch_no=brc.branch_no
                                join t_bd_technician_info ti on f.technician_no=ti.technician_no
                                join t_bd_technician_grade tg on ti.grade=tg.grade_no
                            WHERE (CONVERT(varchar(10),ISNULL(f.oper_date,s.oper_date),20) between @beginDate and @endDate )
                                {0}
                            GROUP BY s.branch_no,brc.branch_name,f.technician_no,ti.technician_name,tg.grade_name ";

            StringBuilder condStr = new StringBuilder();

            // Each filter is appended only when its key exists and the trimmed text is non-empty;
            // GetParams repeats exactly this test to add the parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE with a trailing % added in GetParams, so "01" matches every branch number
                // starting with 01.
                condStr.Append(" AND s.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("technician_no") && !string.IsNullOrEmpty(conditions["technician_no"].ToObject<string>().Trim()))
            {
                condStr.Append(" AND f.technician_no like @technician_no");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                condStr.Append(" AND f.server_no=@server_no ");
            }
            // 如果不是总部管理员权限，就限制分店
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips every branch restriction below; all other operators are limited
            // by the value returned by GetGrantBranch.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // An empty grantBranch appends 1=2, so the report returns no rows rather than
                    // unfiltered data.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // grantBranch is placed directly into the SQL text. When
                            // IsBranchHeader holds for the current branch, rows must belong to a
                            // branch whose branch_header equals it, or to the branch with that
                            // number when its trade_type is '1'. Only the first four characters of
                            // s.branch_no are compared.
                            condStr.Append(" AND left(s.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            condStr.Append(" AND left(s.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                        condStr.Append(" AND 1=2");
                }
                // 如果该操作员是区域管理员的话，就显示其管辖的所有非微信分店的数据
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch is used as an IN list, and branches with trade_type '1'
                        // are then excluded.
                        condStr.Append(" AND left(s.branch_no,4) IN(" + grantBranch + ")");
                        condStr.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        condStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Without area login, grantBranch only decides whether this filter applies
                        // and its value is not used; branches whose header is not '0000' or whose
                        // trade_type is '1' are excluded.
                        condStr.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        condStr.Append(" AND 1=2");
                }
            }
            // condStr becomes the {0} argument; with no filters it is empty and the query keeps
            // only the date condition.
            string returnSql = string.Format(sqlStr, condStr);
            return returnSql;
        }

        protected override string GetSumSqlString()
        {
            return "SUM(deduct_amt) AS deduct_amt";
        }

        protected override string GetDefaultSort()
        {
            return "technician_no";
        }

        /// <summary>
        /// Returns parameters for the date range and for each optional filter GetSqlString emitted;
        /// a missing or blank date falls back to wide bounds at years 1900 and 9999.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            DateTime beginD = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endD = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? tempDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                tempDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tempDate.HasValue)
                    beginD = tempDate.Value;
            }
            parameters.Add(new SqlParameter("@beginDate", beginD));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {

                tempDate = conditions["endDate"].ToObject<DateTime?>();
                if (tempDate.HasValue)
                {
                    DateTime now = DateTime.Now;
                    // An end date of today or later, with a time supplied, uses that time as the
                    // upper bound. Any other end date D becomes D 23:59:59, so the whole of that
                    // day is included.
                    if (DateTime.Compare(tempDate.Value, now.Date) >= 0 && time.HasValue)
                    {
                        endD = time.Value;
                    }
                    else
                    {
                        endD = tempDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@endDate", endD));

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

    public class RptTechnicianDeductSumDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string technician_no { get; set; }
        public string technician_name { get; set; }
        public string grade_name { get; set; }
        public Decimal? deduct_amt { get; set; }
    }
}
