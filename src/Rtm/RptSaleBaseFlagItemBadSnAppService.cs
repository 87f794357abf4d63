/*
 * Lists serial numbers that occur more than once in t_im_item_sn for the same item and operation
 * type, along with the item name and property code names, sorted by serial number. GetSqlString
 * builds the grouped query with HAVING count > 1. GetParams supplies the date, branch, item and
 * serial filters that query refers to, and stretches the end date to cover the whole day.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{

    /// <summary>
    /// 报表——基础管理——重复销售序列号报表应用层实现
    /// </summary>
    public class RptSaleBaseFlagItemBadSnAppService : BaseReportAppService<RptSaleBaseFlagItemBadSnDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
                                               string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The two tables are joined by an item_no condition placed in the WHERE text. The
            // property names come from correlated subqueries on pro_code1 to pro_code6, which is
            // why those codes appear in GROUP BY. oper_type A, B or C shows as 销售 and any other as
            // an empty string, but each code still forms its own group. exceptionID spells out the
            // count: a serial recorded three times gives 重复销售3个.
            string sqlWare = @"
                 select t_im_item_sn.item_sn,t_im_item_sn.item_no,dbo.fn_get_item_name(t_im_item_sn.item_no) as item_name,
                 case when oper_type='A' or oper_type='B' or oper_type='C' then '销售' else '' end as oper_type,
                 ('重复销售'+cast(count(item_sn) as varchar)+'个') as exceptionID,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S1'  and code_id=t_bd_item_info.pro_code1) as pro_code1,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S2'  and code_id=t_bd_item_info.pro_code2) as pro_code2,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S3'  and code_id=t_bd_item_info.pro_code3) as pro_code3,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S4'  and code_id=t_bd_item_info.pro_code4) as pro_code4,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S5'  and code_id=t_bd_item_info.pro_code5) as pro_code5,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S6'  and code_id=t_bd_item_info.pro_code6) as pro_code6
                  from t_im_item_sn,t_bd_item_info
                  {0}";
            StringBuilder filterSqlQuery_1 = new StringBuilder();
            // The join condition is always added, so the builder is never empty and the query
            // always has a WHERE clause.
            filterSqlQuery_1.Append(" AND t_bd_item_info.item_no = t_im_item_sn.item_no");

            #region 查询条件
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filterSqlQuery_1.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filterSqlQuery_1.Append(" AND oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                filterSqlQuery_1.Append(" AND t_im_item_sn.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                filterSqlQuery_1.Append(" AND t_im_item_sn.item_no like @item_no");
            }

            if (conditions.ContainsKey("item_sn") && !string.IsNullOrEmpty(conditions["item_sn"].ToObject<string>().Trim()))
            {
                filterSqlQuery_1.Append(" AND t_im_item_sn.item_sn like @item_sn");
            }
            // The grant fragment must come before the GROUP BY appended next, because the whole
            // builder becomes one WHERE … GROUP BY … HAVING string.
            string grantSql = base.GrantByBranch("t_im_item_sn", "branch_no", conditions, currentOperId, currentBranchNo,
                                                 currentBranchTradeType, isAreaLogin, currentAreaNo);
            filterSqlQuery_1.Append(grantSql);//权限sql
            // Only groups with more than one row survive, so a serial recorded once never appears.
            filterSqlQuery_1.Append(" group by t_im_item_sn.item_sn,t_im_item_sn.item_no,oper_type,t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6 having count(item_sn)>1 ");
            string whereSql = filterSqlQuery_1.Length > 0 ? string.Format(" WHERE 1=1 {0}", filterSqlQuery_1.ToString()) : "";
            #endregion

            string sql = string.Format(sqlWare, whereSql);

            return sql;
        }

        protected override string GetDefaultSort()
        {
            return "item_sn";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> par = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Unlike the sales analysis report, the date bounds are sent as DateTime values
                // rather than strings.
                DateTime begin = conditions["beginDate"].ToObject<DateTime?>() ?? new DateTime(1900, 1, 1, 0, 0, 0);
                par.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // If the end date is today or later and a time is passed, that exact time becomes
                // the bound. Otherwise the bound is the given day at 23:59:59, so the whole day is
                // included; that covers an earlier day, and also today when no time is passed.
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    if (date.Value >= DateTime.Now.Date && time != null)
                    {
                        end = (DateTime)time;
                    }
                    else
                    {
                        end = (DateTime)date;
                        end = end.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                par.Add(new SqlParameter("@endDate", end));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch, item and serial filters get a trailing %, so the LIKE tests match by
                // prefix.
                par.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_sn") && !string.IsNullOrEmpty(conditions["item_sn"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@item_sn", conditions["item_sn"].ToObject<string>().Trim() + "%"));
            }
            return par;
        }

        protected override string GetSumSqlString()
        {
            // An empty string supplies no total expressions for this report.
            return "";
        }
    }
}
