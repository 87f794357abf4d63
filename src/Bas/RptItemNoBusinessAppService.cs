/*
 * Builds the SQL and parameters for a report of suppliers (supcust_flag 'S') that have no row in
 * t_pm_sheet_master within a date range. GetSqlString composes the query text with an optional
 * supplier-number filter and a branch_grant filter chosen from the current operator's branch.
 * GetParams supplies the @Suppliert, @beginDate and @endDate values that text refers to. Rows sort
 * by supcust_no by default, and GetSumSqlString returns an empty string.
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
    public class RptItemNoBusinessAppService : BaseReportAppService<RptItemNoBusinessDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
               string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder baseSql = new StringBuilder();
            // The CASE expressions turn the sale_way letters A–F and the check_out_flag numbers
            // 0–3 into display labels, and an unmatched code gives NULL. sale_way1 and
            // check_out_flag1 keep the raw codes. The {0} is filled by string.Format below, so any
            // literal brace added to this text must be doubled.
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
                        and supcust_no not in (select distinct supcust_no from t_pm_sheet_master WHERE supcust_no IS NOT NULL and oper_date between @beginDate and @endDate)
                        {0}");

            StringBuilder sbWhere = new StringBuilder();
            // This check must match the one in GetParams, because the clause names @Suppliert, and
            // that parameter exists only when GetParams adds it.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND supcust_no like @Suppliert");
            }
            // Operator "1001" skips the branch filter and sees every supplier. All other operators
            // are restricted by branch_grant below.
            if (currentOperId != "1001")
            {
                var svcBranch = new BranchService();
                var branchEntity = svcBranch.GetBranchInfo(currentBranchNo);
                if (branchEntity != null)
                {
                    // A branch with trade_type "1" filters on its own branch_no. Another type
                    // whose branch_header is not "0000" filters on that header, but only when
                    // isSupVisible is "1"; otherwise the ( 1=2 ) group matches nothing. A non-"1"
                    // branch whose header is "0000" sees suppliers granted to "0000".
                    if (branchEntity.trade_type == "1" || (branchEntity.branch_header != "0000"))
                    {
                        // Single quotes are doubled so the value stays inside its quoted SQL
                        // literal, and a null number becomes an empty string.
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
                        sbWhere.AppendFormat(" and branch_grant = '{0}' ", "0000");
                    }
                }
                else
                {
                    // An unknown current branch adds 1=2, so the report returns no rows.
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
                result.Add(new SqlParameter("@Suppliert", "%" + conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            // These defaults apply when no usable date is given. They make every sheet count, so
            // only suppliers with no sheet at all are listed.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue) beginDate = temp.Value;
            }
            result.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {
                    DateTime temp_endDate = temp.Value;
                    // If the end day is today or later and a time was supplied, that time becomes
                    // the bound: an end date of today with a time of 14:30 gives 14:30 today. A
                    // past day at midnight becomes 23:59:59 of that day.
                    if (DateTime.Compare(temp_endDate, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        //处理结束日期，为当日最后一秒
                        endDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            result.Add(new SqlParameter("@endDate", endDate));
            return result;
        }
    }
}
