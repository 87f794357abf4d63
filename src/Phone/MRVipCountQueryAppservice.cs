/*
 * Lists approved member count-card records that are still valid today, with customer details,
 * service name, remaining count and branch. GetSqlString builds a fixed SELECT containing a {0}
 * placeholder and collects branch-permission and user filters in a second builder. That builder is
 * then formatted into the placeholder. GetParams creates parameters for the same optional
 * conditions, so the two methods must test each key the same way. Which branch filter applies
 * depends on the operator id, the login branch and the area-login flag.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;
    using System.Text;

    using EVMETOR.ESHOP5.Application.Core;
    
    /// <summary>
    /// 会员计次查询AppService
    /// </summary>
    public class MRVipCountQueryAppservice : BasePhoneReportAppService<MRVipCountQueryDTO>
    {
        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <returns>查询语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sbSql holds the query text and sb2 collects WHERE fragments; string.Format at the
            // end places sb2 into {0}, so every filter lands before the GROUP BY even though that
            // clause is appended first; a literal brace added to sbSql would make string.Format
            // throw.
            var sbSql = new StringBuilder();
            var sb2 = new StringBuilder();
            sbSql.Append("SELECT st.sheet_no,st.cust_name,st.tel_no,st.cust_no,stinfo.server_name as Consumer ,");
            // The service id column is replaced by the code_name of the 'JC' base code matching
            // stinfo.server_id; TOP 1 keeps the subquery scalar and it yields NULL when no code
            // matches.
            sbSql.Append("( SELECT TOP 1 t_bd_base_code.code_name FROM dbo.t_bd_base_code with(nolock) WHERE ( dbo.t_bd_base_code.type_no='JC') AND dbo.t_bd_base_code.code_id=stinfo.server_id) as server_id,");
            // When stored_flag is 0 the remaining count is converted to text, otherwise the fixed
            // label '不限' is shown; converting keeps both branches nvarchar so the column has a
            // single type.
            sbSql.Append("CASE WHEN stinfo.stored_flag=0 \r\n                         THEN  CONVERT(nvarchar(10),st.ret_num)  else '不限' end as ret_num ,");
            sbSql.Append(" br.branch_name,st.valid_date,stinfo.stored_flag ");
            sbSql.Append("FROM  t_rm_vip_stored st with(nolock) ");
            sbSql.Append("left join t_rm_vip_storedInfo stinfo with(nolock) on  (st.server_no=stinfo.server_no and st.server_type_code=stinfo.server_id) ");
            // Only rows with approve_flag '1' and valid_date on or after today pass: style 121 cut
            // to 10 characters leaves only the date part, so a card expiring today is still
            // listed.
            sbSql.Append("left join t_bd_branch_info br with(nolock) on stinfo.branch_no=br.branch_no where 1=1 " +
                " AND st.approve_flag='1' and (st.valid_date >=CONVERT(VARCHAR(10),GETDATE(),121)) {0} ");
            //对门店加权限控制，
            //权限处理，特殊的操作员有特殊门店的权限
            var branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator '1001' gets no branch restriction; every other operator falls into one of
            // three cases by login branch, and an empty grant from GetGrantBranch in any case adds
            // AND 1=2, which returns no rows.
            if (currentOperId != "1001")//若登录ID非管理员，则需考虑权限方面的过滤
            { 
                if (currentBranchNo != "0000")
                {
                    //若为非总部登录，则根据电商里定义的特殊功能的纪录表，把特权单位写入权限范围；
                    //如果是非总部登录，可能是门店登录，或是门店特权单位登录
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        //pos-3.3.4.17.8.30.10 当前登陆门店是特殊门店 需要门店和特殊门店都包含的权限 
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a login branch that IsBranchHeader accepts, rows are kept when
                            // the first four characters of the branch are a branch whose
                            // branch_header is the granted value, or the granted branch itself
                            // with trade_type '1'; branchNo is spliced into the SQL text unquoted.
                            sb2.Append(" AND left(br.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                        }
                        else
                        {

                            // A plain branch login only sees rows whose first four branch
                            // characters equal the granted value.
                            sb2.Append(" AND left(br.branch_no,4)=" + branchNo);
                        }
                    }
                    else
                        sb2.Append(" AND 1=2");
                }
                else//总部登录，需要再区分：1. 没有区域权限的登录，直接不需要过滤；2. 有区域权限的登录，需要考虑权限范围，把全部的特权单位写入权限范围
                    if (currentBranchNo == "0000" && isAreaLogin)//有区域权限
                    {
                        // An area login at '0000' is limited to the granted list and then loses
                        // every branch with trade_type '1'.
                        if (!string.IsNullOrEmpty(branchNo))
                        {
                            //表示有门店授权所以带入门店条件
                            sb2.Append(" AND left(br.branch_no,4) IN(" + branchNo + ")");
                            sb2.Append(" AND left(br.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                        }
                        else
                            sb2.Append(" AND 1=2");
                    }
                    else
                        if (currentBranchNo == "0000")//非区域权限登录
                        {
                            if (!string.IsNullOrEmpty(branchNo))
                            {
                                // A '0000' login without area rights only excludes branches whose
                                // header is not '0000' or whose trade_type is '1'.
                                sb2.Append(" AND left(br.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                            }
                            else
                                sb2.Append(" AND 1=2");
                        }
            }
            // Each optional filter is added only when its key exists and is non-blank after
            // trimming; GetParams uses the same test, so each placeholder here has a matching
            // parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb2.Append("and br.branch_no  LIKE @branch_no ");
            }

            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {//pos-3.3.4.17.7.6.18
                // Matches salesperson ids by prefix, because GetParams appends '%'.
                sb2.Append(" AND st.sale_man LIKE @sale_id");
            }

            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // One @query parameter is reused for phone, customer number and name, so a hit in
                // any of them keeps the row.
                sb2.Append(" AND (st.tel_no like @query or st.cust_no like @query or st.cust_name like @query)");
            }
            // Grouping on every selected column plus tot_num merges duplicate rows produced by the
            // joins.
            sbSql.Append(" group by st.tot_num, st.sheet_no,st.cust_name,st.tel_no,st.cust_no,stinfo.server_name ,stinfo.server_id,br.branch_name,st.ret_num,st.valid_date,stinfo.stored_flag");
            var sql = string.Format(sbSql.ToString(), sb2.ToString());


            return sql;

        }

        /// <summary>
        /// 获取参数
        /// </summary> 
        /// <param name="conditions">条件</param> 
        /// <returns>参数</returns> 
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: branch "01" becomes "01%"; the parameter is declared varchar(8).
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }

            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }

            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // Substring match: "abc" becomes "%abc%", up to varchar(100).
                parameters.Add(new SqlParameter("@query", "%" + conditions["query"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 100 });
            }

            return parameters;
        }
        /// <summary> 
        /// 获取默认排序类别 
        /// </summary> 
        /// <returns>SortBy</returns> 
        protected override string GetDefaultSort()
        {
            // Returns an empty string, so this class supplies no default sort column.
            return string.Empty;
        }

    }
}
