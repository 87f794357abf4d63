/*
 * Builds the SQL and parameters for a report of suppliers (supcust_flag 'S') whose supcust_no
 * never appears in t_bd_supcust_item. GetSqlString adds an optional LIKE filter on the supplier
 * number and a branch_grant filter derived from the current operator's branch. GetParams supplies
 * only @Suppliert, since this query has no date bounds. Rows sort by supcust_no by default, and
 * GetSumSqlString returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptItemNoSupcustAppService : BaseReportAppService<RptItemNoSupcustDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
               string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder baseSql = new StringBuilder();
            // The select list matches the sheet-based report, but a supplier is excluded here by
            // any row in t_bd_supcust_item, with no date range. The {0} is filled by
            // string.Format, so literal braces added here must be doubled.
            baseSql.Append(@"  select  supcust_no,
	                        sup_name,
	                        sub_no,
	                         po_cycle ,
                            (case sale_way when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'D' then '租赁' when 'E' then '自产' when 'F' then '扣率代销'  end)as sale_way  ,
                            sale_way as sale_way1 ,
	                        oper_id ,
                            (SELECT oper_name FROM t_sys_operator WHERE t_sys_operator.oper_id=t_bd_supcust_info.oper_id)AS oper_name,
                            (case check_out_flag when 0 then '临时指定' when 1 then '货到付款' when 2 then '指定账期' when 3 then '指定日期' end) as check_out_flag,
                            check_out_flag as check_out_flag1,
	                        check_out_day ,
	                        check_out_date,
	                         credit_amt
                        from t_bd_supcust_info
                        where supcust_flag = 'S'
                        and supcust_no not in (select distinct supcust_no from t_bd_supcust_item)
                        {0}");

            StringBuilder sbWhere = new StringBuilder();
            // This must stay in step with GetParams, because the clause references @Suppliert, and
            // that parameter exists only when GetParams adds it under the same test.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND supcust_no like @Suppliert");
            }
            // Operator "1001" gets no branch restriction. For any other operator, a missing branch
            // entity adds 1=2 and the report comes back empty.
            if (currentOperId != "1001")
            {
                var svcBranch = new BranchService();
                var branchEntity = svcBranch.GetBranchInfo(currentBranchNo);
                if (branchEntity != null)
                {
                    // trade_type "1" filters on the branch's own branch_no. Any other type with a
                    // header other than "0000" filters on that header only if isSupVisible is "1";
                    // otherwise the ( 1=2 ) group excludes every row.
                    if (branchEntity.trade_type == "1" || (branchEntity.branch_header != "0000"))
                    {
                        string bNo = ((branchEntity.trade_type == "1" ? branchEntity.branch_no : branchEntity.branch_header) ?? "").Replace("'", "''");
                        if (branchEntity.trade_type == "1")
                        {
                            sbWhere.AppendFormat(" and ( branch_grant = '{0}' ", bNo);
                            sbWhere.Append(" )");
                        }
                        else
                        {
                            sbWhere.AppendFormat(" and ( 1=2 ");
                            if (branchEntity.isSupVisible == "1")
                            {
                                sbWhere.AppendFormat(" or branch_grant = '{0}' ", bNo);
                            }
                            sbWhere.Append(" )");
                        }
                    }
                    else
                    {
                        // A non-"1" branch whose header is "0000" sees only suppliers granted to
                        // "0000".
                        sbWhere.AppendFormat(" and branch_grant = '{0}' ", "0000");
                    }
                }
                else
                {
                    sbWhere.Append(" and 1=2 ");
                }
            }
            string conSql = sbWhere.Length > 0 ? sbWhere.ToString() : "";
            string sqlStr = string.Format(baseSql.ToString(), conSql);
            return sqlStr;
        }

        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Input " ab " is trimmed and becomes "%ab%", which matches any supplier number
                // containing ab.
                result.Add(new SqlParameter("@Suppliert", "%" + conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            return result;
        }
    }
}
