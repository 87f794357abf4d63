/*
 * Builds the query for a report of t_rm_gzcustomer records still flagged unpaid, with pay_flag
 * equal to '0'. Each row gets a status label, a paid amount defaulted to zero and the phone number
 * cut at its first '/'. GetSqlString writes each optional filter only when its condition key has
 * non-empty text, and GetParams adds the matching parameter under the same test, so the two must
 * change as a pair. GetSumSqlString totals the sale and paid amounts.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptGZQueryNotReturnAppService : BaseReportAppService<RptGZQueryNotReturnDTO>
    {

        /// <summary>
        /// 获取组合SQL，包括条件语句
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="currentOperId">当前登录操作员</param>
        /// <returns>SQL</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo = "",
                                               string currentBranchTradeType = "", bool isAreaLogin = false, string currentAreaNo = "")
        {
            // Because the filter fixes pay_flag to '0', the label is '部分回款' when pay_amt is
            // positive and '未回款' otherwise. oper_id shows pay_oper, or oper_id when pay_oper is
            // null. For cust_tel, SUBSTRING starting at 0 returns one character fewer than the
            // given length. So for '123/456', CHARINDEX finds '/' at 4 and the result is '123',
            // the text before the slash. Numbers without '/' pass through unchanged.
            string sql = @" 
SELECT  flow_no ,
        temp_cust_no AS cust_no ,
        cust_name ,
        cust_man ,
        oper_date ,
        sale_amt ,
        ( CASE when ISNULL(pay_flag,'0') = '0' and ISNULL(pay_amt,0) > 0 THEN '部分回款' WHEN ISNULL(pay_flag, '0') = '0' THEN '未回款' ELSE '已回款' END ) AS pay_flag ,
        pay_no ,
        isnull(pay_amt,0.00) as pay_amt ,
        pay_date ,
        ISNULL(pay_oper, oper_id) AS oper_id
		,(case  
		when CHARINDEX('/',t_rm_gzcustomer.cust_tel)>0 
		then isnull(substring(t_rm_gzcustomer.cust_tel,0,CHARINDEX('/',t_rm_gzcustomer.cust_tel)),'') 
		else t_rm_gzcustomer.cust_tel 
		end) as cust_tel

FROM    t_rm_gzcustomer
{0}";
            StringBuilder whereString = new StringBuilder();


            // Always appended, so wString always begins with WHERE 1=1 and only unpaid records are
            // listed.
            whereString.Append(" AND t_rm_gzcustomer.pay_flag='0' ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_rm_gzcustomer.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_rm_gzcustomer.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_rm_gzcustomer.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("pay_no") && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_rm_gzcustomer.pay_no LIKE @pay_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch is an exact match on the first four characters, unlike the prefix LIKE
                // filters. GetParams passes this value without a '%'.
                whereString.Append(" AND LEFT(t_rm_gzcustomer.branch_no,4)=@branch_no");
            }
            if (conditions.ContainsKey("cust_man") && !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_rm_gzcustomer.cust_man LIKE @cust_man");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_rm_gzcustomer.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                // The cust_no condition is matched against temp_cust_no, the column the query
                // returns under the alias cust_no.
                whereString.Append(" AND t_rm_gzcustomer.temp_cust_no LIKE @cust_no");
            }
            // Appends the filter GrantByBranch returns for t_rm_gzcustomer's branch_no and the
            // login context, after the user's own filters.
            string GrantByBranchWhere = GrantByBranch("t_rm_gzcustomer", "branch_no", conditions
                                                     , currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereString.Append(GrantByBranchWhere);

            string wString = whereString.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereString.ToString()) : "";
            string querySqlString = string.Format(sql, wString);
            return querySqlString;
        }
        protected override string GetSumSqlString()
        {
            // pay_amt was already defaulted to 0.00 per row by the query, while sale_amt is summed
            // as stored.
            return "SUM(sale_amt) AS sale_amt,SUM(pay_amt) AS pay_amt";
        }

        protected override string GetDefaultSort()
        {
            return "flow_no";
        }

        /// <summary>
        /// 获取SQL参数
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <returns>SQL参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(1900, 1, 1, 0, 0, 0);
                // When ToObject returns null, the lower bound falls back to a fixed early date.
                if (beginTime != null) endDate = beginTime.Value;
                pList.Add(new SqlParameter("@beginDate", endDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // An end date of today or later, with time supplied, becomes time. Otherwise the
                // bound moves to 23:59:59 of the end date, so a day given at 00:00 covers that
                // whole day. A fixed far-future date is used when ToObject returns null.
                DateTime? beginTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (beginTime != null)
                {
                    if (DateTime.Compare(beginTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = beginTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                pList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // Appending '%' makes a prefix match, so '12' matches any flow number starting
                // with 12. cust_no, cust_name, cust_man and pay_no below work the same way;
                // branch_no does not.
                pList.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@cust_no", conditions["cust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_man") && !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@cust_man", conditions["cust_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_no") && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@pay_no", conditions["pay_no"].ToObject<string>().Trim() + "%"));
            }
            return pList;
        }
    }
}
