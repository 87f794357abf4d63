/*
 * Reports, per sale flow, branch and supplier, how much of each coupon discount falls to the
 * branch and how much to the supplier, then adds salesperson and cashier names looked up through
 * the sale flow. GetSqlString fills the query's filter slot with clauses chosen by which condition
 * keys are present and non-blank. GetParams binds parameters for exactly those keys under the same
 * tests, so a filter added to one method needs its twin in the other. GetSumSqlString and
 * GetDefaultSort name columns produced by the query's select list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptCouponSharingDetailAppService : BaseReportAppService<RptCouponSharingDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                              string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                              bool isAreaLogin, string currentAreaNo)
        {
            // For share_type '2' the share is preferential_amt times the rate; for '1' the rate
            // value itself is taken as the amount. So a discount of 20 at rate 0.3 yields 6 under
            // '2', while a rate of 5 under '1' yields 5. isnull shows 0 for groups with no matched
            // rate. The {0} slot sits before GROUP BY, so filters act on flow rows before summing,
            // and the outer DISTINCT collapses identical rows produced by the sale-flow joins.
            string sqlBase = @" 
                     select distinct t.*,sm.sale_name sale_man,o.oper_name cashier_man from (
                    select distinct p.flow_no,bi.branch_no,bi.branch_name,si.supcust_no sup_no,si.sup_name,
                    (case b.cert_type when '0' then '代金券' when '1' then '领用券' when '2' then '折扣券' end) cert_type,
                    isnull(sum(case b.share_type when '2' then p.preferential_amt*u.share_rate when '1' then u.share_rate end),0)         branch_share_amt,
                    isnull(sum(case b.share_type when '2' then p.preferential_amt*s.share_rate when '1' then s.share_rate end),0)        sup_share_amt   
                    from t_rm_giftcert_preferentialflow p
                    left join t_rm_gift_certificate c on c.giftcert_no = p.giftcert_no
                    left join t_rm_giftcert_baseinfo b on b.cert_code = c.cert_code
                    left join t_rm_giftcert_usebranch u on u.cert_code = c.cert_code and u.branch_no = p.branch_no
                    left join t_rm_giftcert_shareset s on s.cert_code = c.cert_code
                    left join t_bd_branch_info bi on bi.branch_no = p.branch_no
                    left join t_bd_supcust_info si on si.supcust_no = s.supcust_no
                     {0}
                    group by p.flow_no,bi.branch_no,bi.branch_name,si.supcust_no,si.sup_name,cert_type
                    ) t
                    left join t_rm_saleflow sf on sf.flow_no = t.flow_no
                    left join t_rm_saleman sm on sm.sale_id = sf.sale_man
                    left join t_sys_operator o on o.oper_id = sf.oper_id";
            StringBuilder conditionSql = new StringBuilder();

            // Added unconditionally, so the builder is never empty and the WHERE 1=1 prefix is
            // always emitted. It also drops flows whose certificate has no baseinfo row, because a
            // NULL share_type fails both tests.
            conditionSql.Append(" AND (b.share_type = '1' or b.share_type = '2') ");

            //开始时间
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND p.oper_date >= @beginDate ");
            }
            //结束时间
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND p.oper_date <= @endDate ");
            }
            //供应商编码
            if (conditions.ContainsKey("sup_no") &&
                !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // GetParams adds no wildcard here, so the LIKE matches the trimmed code literally
                // unless the caller's value contains % or _. Testing si in WHERE also excludes
                // rows with no supplier match.
                conditionSql.Append(" AND si.supcust_no LIKE @sup_no");
            }
            //门店编码
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends %, making this a prefix match: "01" selects branch numbers
                // "01", "0102" and so on.
                conditionSql.Append(" AND p.branch_no LIKE @branch_no");
            }
            //单据编号
            if (conditions.ContainsKey("flow_no") &&
                !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND p.flow_no LIKE @flow_no");
            }

            //是否按权限加载单据
            string grantbybranch = GrantByBranch("p", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            conditionSql.Append(grantbybranch);

            string conditionSqlStr = conditionSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", conditionSql.ToString()) : "";

            // {0} is the only format item in sqlBase; any brace added to the SQL text must be
            // doubled, or string.Format will throw.
            string resultSql = string.Format(sqlBase, conditionSqlStr);
            return resultSql;
        }

        protected override string GetSumSqlString()
        {
            // Totals the output columns branch_share_amt and sup_share_amt, so renaming those
            // aliases in the query needs the same change here.
            return "SUM(branch_share_amt) AS branch_share_amt,SUM(sup_share_amt) AS sup_share_amt ";
        }

        protected override string GetDefaultSort()
        {
            return "flow_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            DateTime? dateValue;

            //开始时间
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // When the value converts to null, the bound falls back to year 1900. The time of
                // day is then replaced by 00:00:00, so a begin value of 15:30 still covers that
                // whole day.
                dateValue = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dateValue.HasValue) beginTime = dateValue.Value;
                string beginTimeStr = beginTime.ToString("yyyy-MM-dd") + " 00:00:00";
                paras.Add(new SqlParameter("@beginDate", beginTimeStr));
            }

            //结束时间
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dateValue = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dateValue.HasValue)
                {
                    // Caps the end bound. An end on or after today, with time given, is replaced
                    // by time unless the end value is still earlier than now, as with today at
                    // midnight, which keeps it. So an end of tomorrow becomes time's day, while
                    // today and earlier days stay as given. With time null the end value is always
                    // used.
                    if (DateTime.Compare(dateValue.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = time.Value;
                        //报表查询的时候，只允许查往前走的时间记录
                        if (DateTime.Compare(dateValue.Value, DateTime.Now) < 0)
                        {
                            endTime = dateValue.Value;
                        }
                    }
                    else
                    {
                        endTime = dateValue.Value;
                    }
                }
                // Only the date part is kept and 23:59:59 is appended, so the whole last day is
                // included.
                string endTimeStr = endTime.ToString("yyyy-MM-dd") + " 23:59:59";
                paras.Add(new SqlParameter("@endDate", endTimeStr));
            }

            //供应商编码
            if (conditions.ContainsKey("sup_no") &&
                !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }

            //门店编码
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //单据编号
            if (conditions.ContainsKey("flow_no") &&
                !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim()));
            }

            return paras;
        }
    }
}
