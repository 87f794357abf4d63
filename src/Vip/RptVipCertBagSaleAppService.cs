/*
 * Builds the VIP certificate-bag sales report. GetSqlString assembles a parameterized select that
 * joins each certbag flow row to its bag definition, card, card type, branch, operator, payment
 * flow and salesperson, and GetParams supplies values for the placeholders it wrote. Both methods
 * check each condition key the same way: the key must be present and its trimmed value non-empty.
 * So a placeholder appears in the WHERE text exactly when its parameter is added. The sum
 * expression and the default sort order are handed to the base report class.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
	public class RptVipCertBagSaleAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptVipCertBagSaleDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inner joins drop any flow row that lacks a matching bag definition, card, card type,
            // branch, operator or payment flow row. Only the salesperson join is LEFT, and isnull
            // puts in the fixed label when no salesperson matches. WHERE 1=1 lets every filter
            // start with AND, and {0} receives those filters.
            string codeFormat = @"select t_vip_certbags_flow.card_id,t_rm_vip_info.card_no,t_rm_vip_type.[type_name],
		                            t_vip_certbags_flow.certbags_id,t_vip_certbags_set.certbags_name,t_vip_certbags_flow.certbags_price,
		                            t_vip_certbags_flow.sale_num,t_vip_certbags_flow.branch_no,t_bd_branch_info.branch_name,
		                            t_vip_certbags_flow.flow_no,t_vip_certbags_flow.oper_date,t_sys_operator.oper_name,isnull(t_rm_saleman.sale_name,'默认营业员') as sale_name
                            from t_vip_certbags_flow join t_vip_certbags_set on t_vip_certbags_flow.certbags_id=t_vip_certbags_set.certbags_id
                            join t_rm_vip_info on t_vip_certbags_flow.card_id=t_rm_vip_info.card_id
                            join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
                            join t_bd_branch_info on t_vip_certbags_flow.branch_no=t_bd_branch_info.branch_no
                            join t_sys_operator on t_vip_certbags_flow.oper_id=t_sys_operator.oper_id 
                            join t_rm_payflow on t_vip_certbags_flow.flow_no=t_rm_payflow.flow_no 
                            LEFT join t_rm_saleman on t_rm_saleman.sale_id=t_rm_payflow.sale_man WHERE 1=1 {0}";

            // Each filter is appended only when its key exists and its trimmed value is non-empty.
            // The matching test in GetParams must stay in step, or a placeholder would reach the
            // query without its parameter, or a parameter would be added with no placeholder.
            StringBuilder strWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_vip_certbags_flow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_vip_certbags_flow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This LIKE acts as a prefix match because GetParams appends % to the branch
                // value: 01 becomes 01%, which matches 0101 but not 1001.
                strWhere.Append(" AND t_vip_certbags_flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("vip_type") && !String.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // The card type is compared by equality, and its parameter gets no wildcard.
                strWhere.Append(" AND t_rm_vip_info.card_type=@vip_type");
            }

            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND  t_vip_certbags_flow.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("plan_no") && !String.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // The plan_no condition filters the flow number column. GetParams wraps the value
                // in % on both sides, so 123 matches any flow number that contains 123.
                strWhere.Append(" AND t_vip_certbags_flow.flow_no LIKE @plan_no");
            }

            if (conditions.ContainsKey("certbags_id") && !String.IsNullOrEmpty(conditions["certbags_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_vip_certbags_flow.certbags_id LIKE @certbags_id");
            }

            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleman.sale_id LIKE @sale_man");
            }

            //limit query condition by gruop operator
            var grantBranchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips the branch restriction entirely. Any other operator is
            // restricted when their branch is not "0000", or when it is "0000" but they logged in
            // by area.
            if (currentOperId != "1001")
            {
                //if current operator is non-headquarter operator
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // When there is no grant list, the clause 1=2 makes the query return no rows
                    // instead of leaving it unrestricted.
                    if (!String.IsNullOrEmpty(grantBranchSql))
                        strWhere.Append(" AND t_vip_certbags_flow.branch_no IN(" + grantBranchSql + ")");
                    else
                        strWhere.Append(" AND 1=2");
                }
            }

            var result = strWhere.ToString();
            // String.Format fills {0} with the collected filters, so any literal brace added to
            // the SQL text would break this call.
            var sql = String.Format(codeFormat, result);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Aggregate over the sale_num column of the select, used for the report's total row.
            return "SUM(sale_num) AS sale_num";
        }

        protected override string GetDefaultSort()
        {
            return "certbags_id,card_id";
        }

        protected override List<SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new System.Collections.Generic.List<SqlParameter>();

            //单据日期（起始）
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, a fixed early default keeps the lower bound
                // effectively open.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bd = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    bd = beginDate.Value;
                lst.Add(new SqlParameter("@beginDate", bd));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // A fixed far-future default applies when the value converts to null.
                DateTime ed = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // If the requested end day is today or later and a time is supplied, that time
                    // becomes the upper bound, so rows after it are excluded. Otherwise a midnight
                    // date such as day D 00:00:00 is stretched to D 23:59:59, so the whole day is
                    // included.
                    if ((DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0) && time.HasValue)
                    {
                        ed = time.Value;
                    }
                    else
                    {
                        ed = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lst.Add(new SqlParameter("@endDate", ed));
            }

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Card id and card number follow the same trailing-% prefix rule as the branch
                // code. Plan, bag id and salesperson values below get % on both sides for
                // substring matching.
                lst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }


            if (conditions.ContainsKey("vip_type") && !String.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !String.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("certbags_id") && !String.IsNullOrEmpty(conditions["certbags_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@certbags_id", "%" + conditions["certbags_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@sale_man", "%" + conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }



            return lst;
        }
    }
}
