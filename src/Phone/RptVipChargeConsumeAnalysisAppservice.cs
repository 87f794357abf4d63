/*
 * Builds a per-day member stored-value report over a requested date range: the amount charged
 * (oper_type '4'), the amount spent (oper_type '5') and their ratio. GetSqlString fills the single
 * {0} slot with an optional branch prefix filter and the operator's branch grant. GetParams turns
 * beginDate, endDate and branch_no into the @beginDate, @endDate and @branch_no parameters the
 * query names. No brand or class grant applies here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 每日储值消费分析表
    /// </summary>
    public class RptVipChargeConsumeAnalysisAppservice : BasePhoneReportAppService<RptVipChargeConsumeAnalysisDTO>
    {
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder strWhere = new StringBuilder();

            // Rows are grouped on the style-121 date text (yyyy-mm-dd), so every time of day falls
            // into one row, and descending text order is also newest first. amt_per is spending
            // over charges, 0 when a day has no charges: charges of 200 and spending of 50 give
            // 0.25. The inner join to t_rm_vip_info drops entries whose card_id has no member
            // record, and the oper_des test drops entries carrying that one description.
            sql = @"select convert(varchar(10),a.ope_date,121) as oper_date,
                        sum(case a.oper_type when '4' then a.consum_amt else 0 end) as charge_amt,
                        sum(case a.oper_type when '5' then a.consum_amt else 0 end) as consume_amt,
                        case when sum(case a.oper_type when '4' then a.consum_amt else 0 end)=0 then 0 
                        else sum(case a.oper_type when '5' then a.consum_amt else 0 end)/sum(case a.oper_type when '4' then a.consum_amt else 0 end) end as amt_per
                        from t_rm_vip_savelist a with(nolock)
                        inner join t_rm_vip_info b with(nolock) on a.card_id=b.card_id
                        inner join t_bd_branch_info c with(nolock) on a.branch_no=c.branch_no
                        where oper_type in ('4','5') and oper_des<>'储值卡金额返还' AND a.ope_date >= @beginDate  AND a.ope_date <= @endDate {0}
                        group by convert(varchar(10),a.ope_date,121)
                        order by oper_date desc";

            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the transaction's full branch_no; GetParams adds the trailing %.
                strWhere.Append(" AND a.branch_no LIKE @branch_no ");
            }
            //构造门店权限授权SQL
            string branchSqlStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Same branch grant rules as the other reports, applied to c, the branch record joined
            // on the transaction's branch_no. Operator "1001" gets no restriction, and an empty
            // grant adds AND 1=2.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchSqlStr))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + branchSqlStr + " or (trade_type = '1' and branch_no =" + branchSqlStr + ") )");
                        }
                        else
                        {
                            strWhere.Append(" AND left(c.branch_no,4)=" + branchSqlStr);
                        }
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchSqlStr))
                    {
                        strWhere.Append(" AND left(c.branch_no,4) IN(" + branchSqlStr + ")");
                        strWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchSqlStr))
                    {
                        strWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
            }

            string strSql = String.Format(sql, strWhere);
            return strSql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // The clock is read once here for the clamp below; the comparison itself reads
            // DateTime.Now again.
            DateTime? sysDateTime = DateTime.Now;
            List<SqlParameter> paramsList = new List<SqlParameter>();
            DateTime? searchBeginDate;
            // @beginDate is added only when beginDate is given. A value that converts to null
            // falls back to the fixed early default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                searchBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime datetime = new DateTime(1900, 1, 1, 0, 0, 0);
                //获取时间，一定不为空
                if (searchBeginDate != null)
                    datetime = searchBeginDate.Value;

                paramsList.Add(new SqlParameter("@beginDate", datetime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            // The end value is kept in searchBeginDate. A value at or after now is clamped to
            // sysDateTime. A past value with a time part is used as is. A past value at exactly
            // midnight is moved to 23:59:59 of that day so the whole day counts. A null conversion
            // keeps the fixed far-future default.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                searchBeginDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime datetime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (searchBeginDate != null)
                {
                    if (DateTime.Compare(searchBeginDate.Value, DateTime.Now) >= 0)
                    {
                        if (sysDateTime != null)
                            datetime = sysDateTime.Value;
                    }
                    else
                    {
                        DateTime endDate = searchBeginDate.Value;//此处一定有值（前一个if）
                        //条件：选择的是历史日
                        if (endDate.TimeOfDay.Ticks > 0)
                        {
                            datetime = searchBeginDate.Value;
                        }
                        else
                        {
                            datetime = endDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }

                paramsList.Add(new SqlParameter("@endDate", datetime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return paramsList;
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
}
