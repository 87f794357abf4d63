/*
 * Builds the SQL and parameters for a per-branch sales comparison report. For each branch with a
 * four-character number, it sums net amount, net quantity and gross profit from the daily stock
 * summary for three windows: the month of @operdate, the same month a year earlier, and the month
 * before. It then adds growth ratios against both earlier windows. GetSqlString gives all three
 * window WHERE clauses one shared set of branch, area and data-right filters. GetParams supplies
 * the @operdate, @branch_no and @branch_area values those clauses reference, so the two methods
 * must apply the same tests.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    //部门环比
    public class RptSamePeriodComparativeBranchAppService : BaseReportAppService<RptSamePeriodComparativeBranchDTO>
    {
        /// <summary>
        /// Fixed at true for every request, whatever the conditions.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Returns the full report query as text. Each of the three {n} slots in the template
        /// receives one date window followed by the shared filter fragment, so the filters apply
        /// alike to this month, last year's month and the previous month.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            StringBuilder sb = new StringBuilder();
            // Branch list A is left-joined to three aggregates: B for this month, C for the same
            // month last year and D for the previous month. Each ratio is (current - base) / base,
            // so 120 against a base of 100 gives 0.2. A zero base yields 0 if current is also zero
            // and 1 otherwise, which avoids dividing by zero. Because string.Format fills this
            // text, any literal brace added here must be doubled.
            sb.Append(@" 
                               select A.branch_no,A.branch_name,
                               isnull(D.prevMonth_amt,0) AS prevMonth_amt,
                               isnull(D.prevMonth_qty,0) as prevMonth_qty,
                               isnull(B.thisMonth_amt,0) as thisMonth_amt,
                               isnull(B.thisMonth_qty,0) as thisMonth_qty,
                               isnull(C.sameMonth_amt,0) as sameMonth_amt,
                               isnull(C.sameMonth_qty,0) as sameMonth_qty,
                               case isnull(C.sameMonth_amt,0) when 0 then (case isnull(B.thisMonth_amt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_amt,0) - isnull(C.sameMonth_amt,0)) /  isnull(C.sameMonth_amt,0)  end as samemonth_rat,
                               case isnull(D.prevMonth_amt,0) when 0 then (case isnull(B.thisMonth_amt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_amt,0) - isnull(D.prevMonth_amt,0)) /  isnull(D.prevMonth_amt,0)  end as thismonth_rat,
                               isnull(D.prevMonth_profitamt,0) AS prevMonth_profitamt,
                               isnull(B.thisMonth_profitamt,0) as thisMonth_profitamt, 
                               isnull(C.sameMonth_profitamt,0) as sameMonth_profitamt,
                               case isnull(C.sameMonth_profitamt,0) when 0 then (case isnull(B.thisMonth_profitamt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_profitamt,0) - isnull(C.sameMonth_profitamt,0)) /  isnull(C.sameMonth_profitamt,0)  end as samemonth_parat,
                               case isnull(D.prevMonth_profitamt,0) when 0 then (case isnull(B.thisMonth_profitamt,0) when 0 then 0 else 1 end ) else ( isnull(B.thisMonth_profitamt,0) - isnull(D.prevMonth_profitamt,0)) /  isnull(D.prevMonth_profitamt,0)  end as thismonth_parat
                         from t_bd_branch_info A with(nolock)
                                 left join (select a.branch_no as branch_no,
                                        ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS thisMonth_amt ,
                                        ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS thisMonth_qty ,
                                        ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS thisMonth_profitamt
                                        from t_da_jxc_daysum a with(nolock)
                                        left join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                                        left join t_bd_branch_info d with(nolock) on a.branch_no=d.branch_no
                                        {0}
                                        group by a.branch_no) as B on A.branch_no = B.branch_no
                                 left join (select a.branch_no as branch_no,
                                               ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS sameMonth_amt ,
                                               ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS sameMonth_qty ,
                                               ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS sameMonth_profitamt
                                        from t_da_jxc_daysum a with(nolock)
                                             left join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                                             left join t_bd_branch_info d with(nolock) on a.branch_no=d.branch_no
                                            {1}
                                            group by a.branch_no) as C on A.branch_no = C.branch_no
                                 left join (select a.branch_no as branch_no,
                                       ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS prevMonth_amt ,
                                       ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0)  AS prevMonth_qty,
                                       ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS prevMonth_profitamt
                                from t_da_jxc_daysum a with(nolock)
                                     left join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                                     left join t_bd_branch_info d with(nolock) on a.branch_no =d.branch_no
                                    {2}
                                    group by a.branch_no) as D on A.branch_no = D.branch_no
                              where len(A.branch_no) = 4 and (thisMonth_qty<>0 OR  prevMonth_qty<>0 OR sameMonth_amt<>0 )");

            // Collects the filters shared by all three windows. They are appended after each
            // window's date range, so each fragment must start with its own AND.
            StringBuilder sbWhere = new StringBuilder();
            string whereStrThis = string.Empty;
            string whereStrLast = string.Empty;
            string whereStrPre = string.Empty;
            // This month starts on the first of the month, found by stepping back (day - 1) days;
            // an operdate on day 15 steps back 14 days. The window runs up to, but not including,
            // the first of the next month. convert to char(10) with style 120 keeps only the
            // yyyy-mm-dd part and drops any time.
            whereStrThis = @" WHERE  a.oper_date >= convert(char(10),dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate),120)
                                        AND a.oper_date <  convert(char(10),dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)";

            // Same month one year earlier: both bounds of this month's window shifted back one
            // year.
            whereStrLast = @" WHERE a.oper_date >= convert(char(10),dateAdd(Year,-1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)
                                    and a.oper_date <  convert(char(10),dateAdd(Year,-1,dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate))),120)";

            // Previous month: from the first of the month before up to the first of this month,
            // which is exactly where this month's window starts.
            whereStrPre = @"  WHERE a.oper_date >= convert(char(10),dateAdd(month,-1,convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)),120)
                              and a.oper_date < convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)";

            // A blank or whitespace-only branch number adds no filter. GetParams applies the same
            // test, so @branch_no is declared exactly when this clause refers to it.
            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no like @branch_no ");
            }

            //判断部门分类
            if (conditions.Keys.Contains("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // d is the branch record joined to each daily row, and its class number is matched
                // by prefix through @branch_area.
                sbWhere.Append(" AND d.branch_clsno like @branch_area ");
            }

            //判断部门数据权限
            string whereStr = GrantByBranch("a", "branch_no",
              conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);  //按部门授权
            // The branch-permission fragment from GrantByBranch, built for alias a and column
            // branch_no, goes in after the branch and area filters.
            sbWhere.Append(whereStr);

            //判断品类数据权限
            DataRightType dataRightType;
            string dataRightTypeIds = null;
            string brandlevel;
            //是否开启品类授权
            bool gf_item = this.UsePriceDataAuthorization();
            bool ishave = this.CheckDataGrant(currentOperId, out dataRightType, out dataRightTypeIds);
            if (gf_item)
            {
                if (ishave)
                {
                    //如果 type=1 品牌
                    if (dataRightType == DataRightType.Brand)
                    {
                        // The brand_one_level_6bit setting is read with a default of "0". A value
                        // of "1" matches the whole brand code; any other value matches only the
                        // first two or first one characters of item_brand against the granted ids.
                        brandlevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandlevel == "1")
                        {
                            // dataRightTypeIds is placed into the IN list exactly as given, so it
                            // must already be valid SQL list text.
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightTypeIds);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightTypeIds);
                        }

                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        // Category rights compare the first two or first one characters of
                        // item_clsno, so a two-character id matches every class number that starts
                        // with those characters.
                        sbWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightTypeIds);

                    }
                }
                else
                {
                    // The data right is on but no grant exists, so 1=2 empties all three
                    // aggregates. Every joined column is then NULL, the final test on
                    // thisMonth_qty, prevMonth_qty and sameMonth_amt drops every branch, and the
                    // report comes back empty.
                    sbWhere.Append(" AND 1=2");
                }
            }

            // The identical shared filter text is appended to each of the three windows.
            whereStrThis = whereStrThis + (sbWhere.Length > 0 ? sbWhere.ToString() : "");
            whereStrLast = whereStrLast + (sbWhere.Length > 0 ? sbWhere.ToString() : "");
            whereStrPre = whereStrPre + (sbWhere.Length > 0 ? sbWhere.ToString() : "");
            // Slots {0}, {1} and {2} take this month, last year and the previous month in that
            // order, matching aggregates B, C and D.
            string whrBranchSetUpSql = string.Format(sb.ToString(), whereStrThis, whereStrLast, whereStrPre);
            return whrBranchSetUpSql;
        }


        /// <summary>
        /// Summed expressions for the nine amount, quantity and profit columns; the four ratio
        /// columns have none.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sameMonth_amt) AS sameMonth_amt,SUM(sameMonth_qty) AS sameMonth_qty,SUM(prevMonth_amt) AS prevMonth_amt,
                    SUM(prevMonth_profitamt) AS prevMonth_profitamt,SUM(thisMonth_profitamt) AS thisMonth_profitamt,SUM(sameMonth_profitamt) AS sameMonth_profitamt,
SUM(prevMonth_qty) AS prevMonth_qty,SUM(thisMonth_amt) AS thisMonth_amt,SUM(thisMonth_qty) AS thisMonth_qty";
        }
        /// <summary>
        /// Branch number, the key that joins A to B, C and D, is the default sort column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            string dateStr;
            if (conditions.ContainsKey("operdate") && !string.IsNullOrEmpty(conditions["operdate"].ToObject<string>().Trim()))
            {
                // Passed on as text; each window expression converts it to a date when it computes
                // the month bounds.
                dateStr = conditions["operdate"].ToObject<string>();
            }
            else
            {
                // Without operdate, the report covers the current month, using today's date on the
                // machine running this code in yyyy-MM-dd form.
                dateStr = System.DateTime.Now.ToString("yyyy-MM-dd");
            }
            paras.Add(new SqlParameter("@operdate", dateStr));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes the LIKE a prefix match, so a filter of 01 also matches
                // branch 0101.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Area class numbers are matched by prefix in the same way.
                paras.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }
    }
}
