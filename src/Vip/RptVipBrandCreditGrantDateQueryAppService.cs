/*
 * Builds the SQL text and the parameters for a report on branch stored-value grants. For each
 * grant it gives the granted amount, the signed sum of matching savings-list operations inside the
 * grant's date range, and the remainder. GetSqlString fills two placeholders in one template. {1}
 * appears in both union branches and takes begin and end filters on the grant table k. {0} comes
 * after the derived table a and takes branch-code, grant-type and operator branch filters.
 * GetParams must supply every parameter those filters name, so both methods test each condition
 * key in the same way.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
	public class RptVipBrandCreditGrantDateQueryAppService:BaseReportAppService<RptVipBrandCreditQueryDTO>
	{
		#region 生成相关方法语句
		
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
            // The first union branch sums savings-list amounts per grant: db_flag 1 adds, -1
            // subtracts and any other flag adds 0. The second branch adds each grant whose range
            // contains today's midnight with consum_amt 0, so a current grant with no operations
            // still appears. The outer group by merges the two rows of such a grant. grant_amt is
            // a grouping key and is not summed, so a grant of 1000 with 300 consumed gives one row
            // with remain_amt 700.
            string sqlStr = @"select   a.branch_no,dbo.fn_get_branch_name(a.branch_no) as branch_name,
                         a.grant_amt,SUM(a.consum_amt) as consum_amt,a.grant_amt-sum(a.consum_amt) as remain_amt,
                         (case a.grant_type when 'm' then '按月度' when 's' then '按季度' else '按年度' end) as grant_type,
                         a.begin_date,a.end_date 
                        from (                         
                        select   k.branch_no,
                                                 k.grant_amt,sum(s.consum_amt * (case s.db_flag when 1 then 1 when -1 then -1 else 0 end)) as consum_amt,
                                                 k.grant_type,
                                                 k.begin_date,k.end_date 
                                                 from t_sys_saving_grant k inner join t_rm_vip_savelist s
							                          on ( s.oper_des in ( '储值卡充值','储值卡-专项充值','储值卡-专项赠送充值', '储值卡批量充值','储值卡反冲','储值卡金额返还','储值卡-专项金额返还') )
                                                        and s.branch_no=k.branch_no
                                                         and s.ope_date >=k.begin_date
                                                        AND s.ope_date <=k.end_date  {1}
                          group by    k.branch_no,k.grant_amt,k.grant_type,k.begin_date,k.end_date            
                          union all  
                          select   k.branch_no,
                                                 k.grant_amt,0 as consum_amt,
                                                 k.grant_type,
                                                 k.begin_date,k.end_date 
                                                 from t_sys_saving_grant k    
                         where       CAST(  CONVERT(char(10),getdate(),121)+' 00:00:00' as datetime )   between  k.begin_date and k.end_date  {1}
                         ) a  
                         {0}
                         group by    a.branch_no,a.grant_amt,a.grant_type,a.begin_date,a.end_date  
                        ";

            // sbFilter ends up in the outer WHERE on derived table a. sbOthFilter is appended to
            // the join and WHERE predicates of both inner branches on alias k.
            StringBuilder sbFilter = new StringBuilder();
            StringBuilder sbOthFilter = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbFilter.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("grant_type") && !string.IsNullOrEmpty(conditions["grant_type"].ToObject<string>().Trim()))
            {
                // a.grant_type here is the raw code from the derived table, not the text label the
                // outer select produces, so @grant_type must carry the stored code.
                sbFilter.Append(" AND a.grant_type = @grant_type");
            }
            if (conditions.ContainsKey("begin_date") && !string.IsNullOrEmpty(conditions["begin_date"].ToObject<string>().Trim()))
            {
                sbOthFilter.Append(" AND k.begin_date >= @begin_date");
            }
            if (conditions.ContainsKey("end_date") && !string.IsNullOrEmpty(conditions["end_date"].ToObject<string>().Trim()))
            {
                sbOthFilter.Append(" AND k.end_date <= @end_date");
            }
            // The returned list is inserted as written into an IN list compared with the first
            // four characters of a.branch_no.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                // The condition reduces to this: skip the restriction only when the branch is
                // "0000" and this is not an area login. Operator 1001 also skips it. Otherwise an
                // empty grant list appends 1=2, so the query returns no rows.
                if (!(currentBranchNo == "0000" && (currentBranchNo != "0000" || !isAreaLogin)))
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                        sbFilter.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                    else
                        sbFilter.Append(" AND 1=2");
                }
            }
            // Each fragment starts with AND, and the 1=1 prefix lets it follow WHERE in the outer
            // query or the existing predicates in the inner branches. With no filters the
            // placeholder becomes empty.
            string sbFilterStr = sbFilter.Length > 0 ? string.Format(" WHERE 1=1 {0} ", sbFilter.ToString()) : "";
            string sbOthFilterStr = sbOthFilter.Length > 0 ? string.Format(" AND 1=1 {0} ", sbOthFilter.ToString()) : "";
            string querySqlStr = string.Format(sqlStr, sbFilterStr, sbOthFilterStr);
            return querySqlStr;
		}
		
		protected override string GetSumSqlString()
		{
            return "SUM(grant_amt) AS grant_amt,SUM(consum_amt) AS consum_amt,SUM(remain_amt) AS remain_amt";
		}
		#endregion
		
		#region 查询相关设置

		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
			List<SqlParameter> param = new List<SqlParameter>();
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// The trailing % turns the branch filter into a prefix match, so 01 matches 0101
				// and 0102. @branch_no and @grant_type are always added, even when the SQL does
				// not use them. The date parameters are added only under the same tests that
				// appended their filters.
				param.Add(new SqlParameter("@branch_no",conditions["branch_no"].ToObject<string>().Trim() + "%"));
			}
            else
            {
                param.Add(new SqlParameter("@branch_no","%"));
            }
            if (conditions.ContainsKey("grant_type") && !string.IsNullOrEmpty(conditions["grant_type"].ToObject<string>().Trim()))
			{
				param.Add(new SqlParameter("@grant_type",conditions["grant_type"].ToObject<string>().Trim()));
			}
            else
            {
                param.Add(new SqlParameter("@grant_type",""));
            }
			if(conditions.ContainsKey("begin_date")&& !string.IsNullOrEmpty(conditions["begin_date"].ToObject<string>().Trim()))
			{
				var begin_date = conditions["begin_date"].ToObject<DateTime>();
                // Time of day is dropped by a string round-trip: a begin value at 14:20 becomes
                // 00:00:00 of that day. The end value below becomes 23:59:59 of its day, so both
                // bounds include whole days.
                DateTime bengin_date_time = DateTime.Parse( begin_date.ToString("yyyy-MM-dd 00:00:00"));
				param.Add(new SqlParameter("@begin_date", bengin_date_time));
			}
			if(conditions.ContainsKey("end_date")&& !string.IsNullOrEmpty(conditions["end_date"].ToObject<string>().Trim()))
			{
				var end_date = conditions["end_date"].ToObject<DateTime>();
                DateTime end_date_time = DateTime.Parse(end_date.ToString("yyyy-MM-dd 23:59:59"));
				param.Add(new SqlParameter("@end_date",end_date_time));
			}				
			return param;
		}

		protected override string GetDefaultSort()
		{
			return "branch_no asc";
		}
		#endregion
	}
}
