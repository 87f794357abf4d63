/*
 * Builds the SQL, totals expression, default sort and parameters for a report of member-card
 * payment flows made at a branch other than the card's own branch. GetSqlString fills the {0} slot
 * of a fixed query with one AND clause per supplied filter plus a branch-grant restriction.
 * GetParams must supply every @name those clauses use. Both methods treat a filter as supplied
 * only when its key exists and its trimmed value is non-blank, so each filter clause gets its
 * parameter. The two date parameters are added even when unused.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptVipCrossConsumeQueryAppService : BaseReportAppService<RptVipCrossConsumeQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            var sb = new StringBuilder();
            // Rows must have a non-empty card_id, a card home branch with IsVipOnly='1', and a
            // flow branch whose first four characters differ from the card's branch. Flows are
            // shown and joined at that four-character prefix: a flow at "000101" reports branch
            // "0001" and is dropped if the card's branch is "0001". The filter on d.IsVipOnly also
            // drops rows with no matching card or home branch, despite the LEFT JOINs. Any literal
            // brace added to this text must be doubled for string.Format.
            sb.Append(@" 
					SELECT c.branch_no AS vip_branch_no,d.branch_name AS vip_branch_name,
					LEFT(a.branch_no,4)branch_no,b.branch_name,a.card_id,a.card_no,vip_name,mobile AS vip_tel,
					flow_no,voucher_no,a.oper_date,pay_amount,a.pay_way,e.pay_name,b.branch_clsno,branch_clsname					
					 FROM t_rm_payflow a
					LEFT JOIN dbo.t_bd_branch_info b ON LEFT(a.branch_no,4)=b.branch_no
					LEFT JOIN dbo. t_rm_vip_info c ON a.card_id=c.card_id
					LEFT JOIN dbo.t_bd_branch_info d ON c.branch_no=d.branch_no
					LEFT JOIN dbo.t_bd_payment_info e ON a.pay_way=e.pay_way AND e.pay_flag='0'
					LEFT JOIN dbo.t_bd_branch_area f ON b.branch_clsno=f.branch_clsno
					LEFT JOIN t_rm_vip_type g ON c.card_type=g.type_id
					WHERE ISNULL(a.card_id,'')<>''
					AND d.IsVipOnly='1'
					AND LEFT(a.branch_no,4)<>c.branch_no				
			         {0}
					");

            // Every fragment starts with " AND" so it chains after the fixed WHERE predicates.
            // With no filters and no grant rule it stays empty and {0} becomes blank.
            var sbCondition = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Inclusive lower bound; GetParams falls back to a very early date if the value
                // does not parse.
                sbCondition.Append(" AND a.oper_date>=@beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Inclusive upper bound; GetParams moves a date-only end to 23:59:59 so that whole
                // day is included.
                sbCondition.Append(" AND a.oper_date <= @endDate");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams appends "%", so this is a prefix match: "123" matches "123", "1234"
                // and so on.
                sbCondition.Append("  AND a.card_id LIKE  @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.card_no like @card_no");
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbCondition.Append("  AND c.mobile like @mobile ");
            }

            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND c.branch_no like @vipbranch_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Tests the same four-character prefix that is displayed as branch_no, not the
                // full stored branch code.
                sbCondition.Append(" AND LEFT(a.branch_no,4) like @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The subquery is correlated on the flow's branch prefix and keeps rows whose
                // branch class number starts with the supplied value.
                sbCondition.Append("  AND LEFT(a.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=LEFT(a.branch_no,4) and branch_clsno like @branch_clsno ) ");
            }

            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.pay_way LIKE @pay_way ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND c.card_type LIKE @card_type ");
            }

            // The returned grant string is inserted as raw SQL text below, so it must already be a
            // valid value for "=" or a valid list for IN.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,true);
            // Operator "1001" gets no branch restriction. Branch "0000" without area login also
            // gets none.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // An empty grant adds "1=2", which makes the query return no rows instead of
                    // all rows.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbCondition.AppendFormat(" AND left(a.branch_no,4)={0}", grantBranch);
                    }
                    else
                        sbCondition.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // For "0000" with area login the grant is used as an IN list; an empty grant
                    // again returns no rows.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbCondition.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantBranch);
                    }
                    else
                        sbCondition.Append(" AND 1=2");
                }
            }

            // Replaces {0} with the accumulated conditions.
            string sql = string.Format(sb.ToString(), sbCondition.ToString());

            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Select-list fragment for the totals row; its alias matches the DTO's pay_amount.
            return @"
                     SUM(pay_amount) AS pay_amount
                     ";
        }

        protected override string GetDefaultSort()
        {
            // Sorts on the output alias branch_no, i.e. the four-character flow branch prefix.
            return "branch_no asc";
        }
        /// <summary>
        /// Builds the parameter list for GetSqlString using the same key tests and the same trimmed
        /// values. Text filters get a trailing "%" for prefix LIKE matching.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();

            // These defaults are used when a date is absent, blank or parses to null. Both date
            // parameters are always added.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d.HasValue)
                    beginDate = d.Value;
            }
            result.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();

                if (d.HasValue)
                {
                    // An end on or after today's date is replaced by the supplied time when one is
                    // given. Because the comparison uses today at midnight, an end equal to today
                    // qualifies.
                    if (DateTime.Compare(d.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // A midnight value becomes 23:59:59 of the same day. A value that already
                        // has a time is shifted by the same amount: 10:00 becomes 09:59:59 next
                        // day.
                        endDate = d.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            result.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Example: "12" becomes "12%", matching any branch prefix starting with 12.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            return result;
        }
    }
}
