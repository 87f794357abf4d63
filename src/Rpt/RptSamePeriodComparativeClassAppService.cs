/*
 * Builds the SQL and parameters for a report of sales by item class. It sets this month's net
 * sales, quantity and gross profit beside the previous month and the same month one year earlier.
 * GetSqlString yields one statement with three aggregate subqueries over t_da_jxc_daysum. Each
 * subquery is left-joined to the class table, and one shared WHERE string is filled into all
 * three. GetParams supplies the @operdate, @item_clsno_len and optional branch parameters that the
 * statement refers to, so both methods must test the same conditions. GetSumSqlString and
 * GetDefaultSort give the total columns and the sort key.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSamePeriodComparativeClassAppService : BaseReportAppService<RptSamePeriodComparativeClassDTO>
    {
        /// <summary>
        /// Fixed to true for this report.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the statement with its {0}, {1} and {2} placeholders replaced. Branch and brand
        /// filters are appended as AND clauses inside the subqueries, while the class-right filter
        /// is appended to the outer query.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select A.item_clsno,   A.item_clsname,\r\n");
            sb.Append("                               isnull(D.prevMonth_amt,0) AS prevMonth_amt,\r\n");
            sb.Append("                               isnull(D.prevMonth_qty,0) AS prevMonth_qty,\r\n");
            sb.Append("                               isnull(B.thisMonth_amt,0) as thisMonth_amt,\r\n");
            sb.Append("                               isnull(B.thisMonth_qty,0) as thisMonth_qty,\r\n");
            sb.Append("                               isnull(C.sameMonth_amt,0) as sameMonth_amt,\r\n");
            sb.Append("                               isnull(C.sameMonth_qty,0) as sameMonth_qty,\r\n");
            // Year-on-year ratio is (this - same) / same; e.g. this 120 and same 100 gives 0.2.
            // When last year's amount is 0 the ratio is 0 if this month is also 0 and 1 otherwise,
            // which avoids dividing by zero.
            sb.Append("                               case isnull(C.sameMonth_amt,0) when 0 then (case isnull(B.thisMonth_amt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_amt,0) - isnull(C.sameMonth_amt,0)) /  isnull(C.sameMonth_amt,0)  end as samemonth_rat,\r\n");
            // The same rule applies against the previous month (D); e.g. this 90 and previous 120
            // gives -0.25.
            sb.Append("                               case isnull(D.prevMonth_amt,0) when 0 then (case isnull(B.thisMonth_amt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_amt,0) - isnull(D.prevMonth_amt,0)) /  isnull(D.prevMonth_amt,0)  end as thismonth_rat,\r\n");
            sb.Append("                               isnull(D.prevMonth_profitamt,0) AS prevMonth_profitamt,\r\n");
            sb.Append("                               isnull(B.thisMonth_profitamt,0) as thisMonth_profitamt, \r\n");
            sb.Append("                               isnull(C.sameMonth_profitamt,0) as sameMonth_profitamt,\r\n");
            // The profit ratios follow the same zero rule, using the profit columns in place of
            // the sales amounts.
            sb.Append("                               case isnull(C.sameMonth_profitamt,0) when 0 then (case isnull(B.thisMonth_profitamt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_profitamt,0) - isnull(C.sameMonth_profitamt,0)) /  isnull(C.sameMonth_profitamt,0)  end as samemonth_parat,\r\n");
            sb.Append("                               case isnull(D.prevMonth_profitamt,0) when 0 then (case isnull(B.thisMonth_profitamt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_profitamt,0) - isnull(D.prevMonth_profitamt,0)) /  isnull(D.prevMonth_profitamt,0)  end as thismonth_parat\r\n");
            sb.Append("                         from t_bd_item_cls A with(nolock)\r\n");
            // B holds this month's totals per class: net amount is sales minus returns, and
            // quantity is pos_qty plus pos_send_qty minus pos_ret_qty.
            sb.Append("                                 left join (\r\n");
            sb.Append("                                        select c.item_clsno,\r\n");
            sb.Append("                                              ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS thisMonth_amt ,\r\n");
            sb.Append("                                              ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS thisMonth_qty,\r\n");
            // Profit is net amount less net quantity times cost_price. For example, pos_amt 100,
            // pos_ret_amt 10, pos_qty 5, pos_ret_qty 1, pos_send_qty 1 and cost_price 15 gives 90
            // - 5*15 = 15.
            sb.Append("                                        ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS thisMonth_profitamt\r\n");
            sb.Append("                                        from t_da_jxc_daysum a with(nolock)\r\n");
            sb.Append("                                             left join t_bd_item_info b with(nolock) on a.item_no = b.item_no\r\n");
            // Each item's class code is cut to its first @item_clsno_len characters and matched to
            // the class of that code, so sales in deeper classes roll up into their ancestor at
            // the chosen level.
            sb.Append("                                             left join t_bd_item_cls c  with(nolock) on c.item_clsno = substring(b.item_clsno,1,@item_clsno_len)\r\n");
            sb.Append("                                             left join t_bd_branch_info d with(nolock) on a.branch_no=d.branch_no\r\n");
            // The {0}, {1} and {2} placeholders each receive the same WHERE string. It always
            // begins with WHERE 1=1 because the date lines that follow start with "and".
            sb.Append("                                        {0}\r\n");
            sb.Append("                  ");
            // The range runs from the first of @operdate's month up to, but not including, the
            // first of the next month. For an @operdate on the 15th, subtracting 15 - 1 = 14 days
            // gives the 1st. Style 120 cut to 10 characters gives yyyy-mm-dd.
            sb.Append("                and a.oper_date >= convert(char(10),dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate),120)\r\n");
            sb.Append("                                        and a.oper_date <  convert(char(10),dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)\r\n");
            sb.Append("                                   group by c.item_clsno\r\n");
            sb.Append("                                   ) as B on A.item_clsno = B.item_clsno\r\n");
            sb.Append("                                 left join (\r\n");
            sb.Append("                                        select c.item_clsno,\r\n");
            sb.Append("                                              ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS sameMonth_amt ,\r\n");
            sb.Append("                                              ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS sameMonth_qty,\r\n");
            sb.Append("                                              ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS sameMonth_profitamt\r\n");
            sb.Append("                                        from t_da_jxc_daysum a with(nolock)\r\n");
            sb.Append("                                             left join t_bd_item_info b with(nolock) on a.item_no = b.item_no\r\n");
            sb.Append("                                             left join t_bd_item_cls c  with(nolock) on c.item_clsno = substring(b.item_clsno,1,@item_clsno_len)\r\n");
            sb.Append("                                             left join t_bd_branch_info d with(nolock) on a.branch_no=d.branch_no\r\n");
            sb.Append("                                        {1}\r\n");
            sb.Append("                  ");
            // C covers the same calendar month one year earlier, found by shifting both bounds of
            // B's range back one year.
            sb.Append("                and a.oper_date >= convert(char(10),dateAdd(Year,-1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)\r\n");
            sb.Append("                                    and a.oper_date <  convert(char(10),dateAdd(Year,-1,dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate))),120)\r\n");
            sb.Append("                               group by c.item_clsno\r\n");
            sb.Append("                            ) as C on A.item_clsno = C.item_clsno\r\n");
            sb.Append("                              left join (\r\n");
            sb.Append("                                select c.item_clsno,\r\n");
            sb.Append("                                      ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS prevMonth_amt ,\r\n");
            sb.Append("                                      ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0)  AS prevMonth_qty,\r\n");
            sb.Append("                                       ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS prevMonth_profitamt\r\n");
            sb.Append("                                from t_da_jxc_daysum a with(nolock)\r\n");
            sb.Append("                                     left join t_bd_item_info b with(nolock) on a.item_no = b.item_no\r\n");
            sb.Append("                                     left join t_bd_item_cls c  with(nolock) on c.item_clsno = substring(b.item_clsno,1,@item_clsno_len)\r\n");
            sb.Append("                                     left join t_bd_branch_info d with(nolock) on a.branch_no=d.branch_no\r\n");
            sb.Append("                                 {2}\r\n");
            sb.Append("                              ");
            // D covers the previous month, from one month before the first of @operdate's month up
            // to that first day.
            sb.Append("  and a.oper_date >= convert(char(10),dateAdd(month,-1,convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)),120)\r\n");
            sb.Append("                              and a.oper_date < convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)\r\n");
            sb.Append("                           group by c.item_clsno\r\n");
            sb.Append("                        ) as D on A.item_clsno = D.item_clsno\r\n");
            // Only classes whose code length equals the chosen level are kept. Classes with no
            // rows in a subquery get null there, and null <> 0 is not true, so a class is dropped
            // unless it has a nonzero this-month quantity, previous-month quantity or last-year
            // amount.
            sb.Append("                              where len(A.item_clsno) = @item_clsno_len  and ( thisMonth_qty<>0 OR  prevMonth_qty<>0 OR sameMonth_amt<>0)");
            StringBuilder whereSb = new StringBuilder();
            #region 1.0 根据筛选条件生成相应的语句（此处只是根据查询条件拼Sql语句，如果有其他过滤条件，请在该方法中添加）

            // Branch filters are added only when the condition is present and not blank. GetParams
            // uses the same tests, so each @ name added here has a matching parameter.
            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND a.branch_no like @branch_no ");
            }
            if (conditions.Keys.Contains("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND d.branch_clsno like @branch_area ");
            }
            #endregion
            // Branch data rights, written against alias a, join the shared WHERE string used by
            // all three periods.
            string dataGrantSql = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereSb.Append(dataGrantSql);
            DataRightType type;
            string value;
            var isUsePriceDataAuthorization = UsePriceDataAuthorization();
            var needDataAuthorization = CheckDataGrant(currentOperId, out type, out value);
            // With price data authorization on, an operator with a brand or class grant is limited
            // to the codes in value, and one without a grant is given 1=2.
            if (isUsePriceDataAuthorization)
            {//开启权限设置
                if (needDataAuthorization)
                {//该操作员已设置相应权限,需要数据过滤
                    if (type == DataRightType.Brand)//品牌
                    {
                        // When this setting is "1", brands match the listed codes exactly.
                        // Otherwise a brand matches when its first two or its first one characters
                        // are in the list.
                        var flag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (flag == "1")
                        {
                            whereSb.AppendFormat(" AND (b.item_brand IN({0})) ", value);
                        }
                        else
                        {
                            whereSb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", value);
                        }
                    }
                    else if (type == DataRightType.Class)//分类
                    {
                        // This filter goes onto sb, not whereSb, so it lands after the outer WHERE
                        // and filters A's classes by their first two or first one characters.
                        sb.AppendFormat(" AND (left(A.item_clsno,2) IN({0}) OR left(A.item_clsno,1) IN({0})) ", value);
                    }
                }
                else
                {//该操作员没有设置权限
                    // 1=2 empties all three subqueries. Every class then has null totals and the
                    // outer test drops it, so the report comes back empty.
                    whereSb.Append(" AND 1=2");
                }
            }
            // Both branches start with WHERE 1=1, which the "and a.oper_date" lines need even when
            // no other filter exists.
            string whereStr = whereSb.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSb.ToString()) : " WHERE 1=1";

            // The same string goes into all three subqueries, so each period uses identical branch
            // and rights filters.
            string sql = string.Format(sb.ToString(), whereStr, whereStr, whereStr);
            return sql;
        }

        /// <summary>
        /// Totals cover the amount, quantity and profit aliases; the four ratio columns are not
        /// summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sameMonth_amt) AS sameMonth_amt,SUM(sameMonth_qty) AS sameMonth_qty,SUM(prevMonth_amt) AS prevMonth_amt,
                    SUM(prevMonth_profitamt) AS prevMonth_profitamt,SUM(thisMonth_profitamt) AS thisMonth_profitamt,SUM(sameMonth_profitamt) AS sameMonth_profitamt,
SUM(prevMonth_qty) AS prevMonth_qty,SUM(thisMonth_amt) AS thisMonth_amt,SUM(thisMonth_qty) AS thisMonth_qty";
        }

        /// <summary>
        /// Rows sort by class code by default.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();
            string operdate;
            // Without an operdate condition, today's date in yyyy-MM-dd form is used, so the
            // report covers the current month.
            if (conditions.ContainsKey("operdate") && !string.IsNullOrEmpty(conditions["operdate"].ToObject<string>().Trim()))
            {
                operdate = conditions["operdate"].ToObject<string>();
            }
            else
            {
                operdate = DateTime.Now.ToString("yyyy-MM-dd");
            }
            result.Add(new SqlParameter("@operdate", operdate));
            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the value a prefix match for the LIKE in GetSqlString; e.g.
                // "01" becomes "01%".
                string branch_no = conditions["branch_no"].ToObject<string>().Trim() + "%";

                result.Add(new SqlParameter("@branch_no", branch_no));
            }
            if (conditions.Keys.Contains("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                string branch_area = conditions["branch_area"].ToObject<string>().Trim() + "%";

                result.Add(new SqlParameter("@branch_area", branch_area));
            }
            // Class level counts two characters per level: the default 2 is the first level, and
            // an item_clsno_len of "3" gives 6. A non-numeric value makes Convert.ToInt32 throw
            // FormatException.
            int item_clsno_len = 2;
            if (conditions.ContainsKey("item_clsno_len") && !string.IsNullOrEmpty(conditions["item_clsno_len"].ToObject<string>().Trim()))
            {
                item_clsno_len = Convert.ToInt32(conditions["item_clsno_len"].ToObject<string>()) * 2;
            }
            result.Add(new SqlParameter("@item_clsno_len", item_clsno_len));
            return result;
        }
    }
}
