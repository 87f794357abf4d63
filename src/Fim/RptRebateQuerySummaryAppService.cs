/*
 * Builds the SQL text, parameters, sum columns and default sort that the base report service uses
 * for a per-branch rebate summary. GetSqlString groups t_da_rebate_flow rows by branch and area
 * and adds a WHERE clause from the optional conditions and from the caller's branch permissions.
 * GetParams supplies the matching @ parameters. Both methods test the same keys with the same
 * non-blank check, so each placeholder in the SQL has a parameter; changing one test means
 * changing the other. GetSumSqlString totals the columns aliased by the grouped query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 销售汇总返利报表查询
    /// </summary>
    public class RptRebateQuerySummaryAppService : BaseReportAppService<RptRebateQuerySummaryDTO>
    {
        /// <summary>
        /// 拼接查询条件
        /// </summary>
        /// <param name="conditions">查询条件集合(以json格式传入)</param>
        /// <param name="currentOperId">操作员</param>
        /// <param name="currentBranchNo">机构</param>
        /// <param name="currentBranchTradeType">机构经营类型</param>
        /// <param name="isAreaLogin">是否大区登陆</param>
        /// <param name="currentAreaNo">大区</param>
        /// <returns>拼接好的Sql生成的string</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives either the whole WHERE clause or an empty string. The net profit_amt
            // column is profit minus the three rebate amounts: profit 100 with bigReg 10, reg 5
            // and branch 5 gives 80, while the column named profit keeps the gross 100.
            string sqlModel = @"
              select b.branch_no,b.branch_name,a.branch_clsno area_no,a.branch_clsname area_name,sum(sale_amt) sale_amt,sum(profit_amt) profit,sum(bigReg_amt) bigReg_amt,sum(reg_amt) reg_amt,sum(branch_amt) branch_amt,sum(profit_amt - bigReg_amt - reg_amt - branch_amt) profit_amt
            from t_da_rebate_flow f with(nolock)
            left join t_bd_branch_info b on b.branch_no = f.branch_no
            left join t_bd_branch_area a on a.branch_clsno = b.branch_clsno
            {0}
            group by b.branch_no,b.branch_name,a.branch_clsno,a.branch_clsname";
            StringBuilder conditionsString = new StringBuilder();
            // A condition applies only when its key exists and its value, read as a trimmed
            // string, is non-empty, so null and whitespace-only values add no filter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"]?.ToObject<string>()?.Trim()))
            {
                conditionsString.Append(" AND f.flowoper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"]?.ToObject<string>()?.Trim()))
            {
                conditionsString.Append(" AND f.flowoper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"]?.ToObject<string>()?.Trim()))
            {
                // LIKE works with the % that GetParams appends, so this is a prefix match: "01"
                // selects every branch_no starting with "01".
                conditionsString.Append(" AND f.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("area_no") && !string.IsNullOrEmpty(conditions["area_no"]?.ToObject<string>()?.Trim()))
            {
                conditionsString.Append(" AND b.branch_clsno = @area_no");
            }

            //处理权限
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no permission filter at all; every other operator is restricted
            // by grantBranch in one of the three branches below.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")//非总部用户
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))//总号登录
                        {
                            // grantBranch is formatted into the SQL text, not passed as a
                            // parameter. This keeps rows whose first four branch_no characters
                            // belong to a branch headed by grantBranch, or to the trade type '1'
                            // branch equal to it.
                            conditionsString.AppendFormat(" AND left(f.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            // Only flow rows whose four-character branch prefix equals grantBranch
                            // are kept.
                            conditionsString.AppendFormat(" AND left(f.branch_no,4)={0}", grantBranch);
                        }

                    }
                    else
                    {
                        // 1=2 is always false, so a user with no granted branch gets an empty
                        // report rather than unfiltered data.
                        conditionsString.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)//大区账号登陆
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch is placed inside IN(...), so here it must be a list of
                        // values that SQL can read.
                        conditionsString.AppendFormat(" AND left(f.branch_no,4) IN({0})", grantBranch);
                    }
                    else
                    {
                        conditionsString.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//中心本部登陆
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch only decides between this filter and no rows; its value
                        // is not used. Prefixes of branches whose header is not '0000' are
                        // excluded unless their trade_type is '5'.
                        conditionsString.Append(" AND left(f.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        conditionsString.Append(" AND 1=2");
                    }
                }
            }

            // 1=1 lets every fragment start with AND; with no fragments, for example operator
            // "1001" with no conditions, no WHERE is added.
            string searchSql = conditionsString.Length > 0 ? string.Format(" WHERE 1=1 {0}", conditionsString.ToString()) : "";
            string sql = string.Format(sqlModel, searchSql);
            return sql;
        }

        /// <summary>
        /// 获取Sum汇总Sql
        /// </summary>
        /// <returns>sql</returns>
        protected override string GetSumSqlString()
        {
            // These names match the aliases of the grouped query, so profit is the gross total and
            // profit_amt the net total.
            return @"SUM(sale_amt) AS sale_amt,SUM(profit) AS profit,SUM(bigReg_amt) AS bigReg_amt,
                     SUM(reg_amt) AS reg_amt,SUM(branch_amt) AS branch_amt,SUM(profit_amt) AS profit_amt";
        }

        /// <summary>
        ///  获取排序方式(扩展排序方法设置为:(order by code asc))
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// time supplies the end bound when the requested end day is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"]?.ToObject<string>()?.Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // When the value converts to null, 1900-01-01 is used so the placeholder still has
                // a parameter.
                var date = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate.HasValue) date = beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"]?.ToObject<string>()?.Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //如果查询条件中包含本日，重新设置结束时间为传入时间，若不包含本日，设置为具体天结束时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        date = time.Value;
                    else
                        date = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sqlParams.Add(new SqlParameter("@endDate", date));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"]?.ToObject<string>()?.Trim()))
            {
                // The trailing % turns the LIKE in GetSqlString into a prefix match.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("area_no") && !string.IsNullOrEmpty(conditions["area_no"]?.ToObject<string>()?.Trim()))
            {
                // area_no is compared exactly, with no wildcard.
                sqlParams.Add(new SqlParameter("@area_no", conditions["area_no"].ToObject<string>().Trim()));
            }
            // The parameters are named, so the order they are added in does not matter.
            return sqlParams;
        }
    }
}
