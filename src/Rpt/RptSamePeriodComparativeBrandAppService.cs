/*
 * Builds the SQL and parameters for a per-brand sales comparison report. Every brand in the brand
 * table is left-joined to net amount, net quantity and gross profit summed from the daily stock
 * summary for three windows: the month of @operdate, the same month a year earlier, and the
 * previous month. Growth ratios are computed against each earlier window. Here each date range is
 * written into the template right after its {n} slot, so one shared filter clause fills all three
 * slots and must open with WHERE 1=1. GetParams supplies @operdate, @branch_no and @branch_area
 * under the same tests GetSqlString uses to add the matching filters.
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
    //品牌环比
    public class RptSamePeriodComparativeBrandAppService : BaseReportAppService<RptSamePeriodComparativeBrandDTO>
    {
        /// <summary>
        /// Fixed at true, as in the branch report.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the report query. The template is appended in four pieces and then filled with
        /// string.Format, so any literal brace added to it must be doubled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // Sales rows reach a brand through item b and brand row c. Rows whose item has no
            // brand row group under a NULL item_brand, which matches no brand in A. Ratios follow
            // (current - base) / base, with a zero base giving 0 or 1; for example, a profit of 90
            // against 60 gives 0.5.
            sb.Append(@" select A.item_brand, A.item_brandname,
                               isnull(D.prevMonth_amt,0) AS prevMonth_amt,
                               isnull(D.prevMonth_qty,0) AS prevMonth_qty,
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
                                    from t_bd_item_brand A with(nolock) left join 
                                    (select c.item_brand,
                                    ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS thisMonth_amt ,
                                    ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS thisMonth_qty,
                                        ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS thisMonth_profitamt
                                    FROM    t_da_jxc_daysum a with(nolock)
                                    left join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                                    left join t_bd_item_brand c with(nolock) on c.item_brand = b.item_brand
                                    left join t_bd_branch_info d with(nolock) on a.branch_no=d.branch_no
                                     {0} ");

            // This month's range follows slot {0} directly, so it relies on that slot ending in a
            // WHERE clause. The range runs from the first of the month up to the first of the
            // next.
            sb.Append(@"    and a.oper_date >= convert(char(10),dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate),120)
                            and a.oper_date <  convert(char(10),dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)
                            group by c.item_brand ) as B on A.item_brand = B.item_brand left join 
                            (select c.item_brand,
                            ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS sameMonth_amt ,
                            ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS sameMonth_qty,
                                               ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS sameMonth_profitamt
                            FROM    t_da_jxc_daysum a with(nolock)
                            left join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                            left join t_bd_item_brand c with(nolock) on c.item_brand = b.item_brand
                            left join t_bd_branch_info d with(nolock) on a.branch_no=d.branch_no
                            {1} ");
            // Same month one year back: both bounds of this month's range shifted by minus one
            // year.
            sb.Append(@"    and a.oper_date >= convert(char(10),dateAdd(Year,-1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)
                            and a.oper_date <  convert(char(10),dateAdd(Year,-1,dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate))),120)
                            group by c.item_brand) as C on A.item_brand = C.item_brand left join 
                            (select c.item_brand,
                            ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS prevMonth_amt ,
                            ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0)  AS prevMonth_qty,
                                       ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) AS prevMonth_profitamt
                            FROM    t_da_jxc_daysum a with(nolock)
                            left join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                            left join t_bd_item_brand c with(nolock) on c.item_brand = b.item_brand
                            left join t_bd_branch_info d with(nolock) on a.branch_no=d.branch_no
                            {2} ");
            // Previous month, up to the first of this month. The outer filter keeps a brand only
            // when one of the three tested columns is non-zero. A brand with no sales in any
            // window has NULLs there and is dropped.
            sb.Append(@"    and a.oper_date >= convert(char(10),dateAdd(month,-1,convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)),120)
                            and a.oper_date < convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)
                            group by c.item_brand) as D on A.item_brand = D.item_brand
                            where (thisMonth_qty<>0 OR prevMonth_qty<>0 OR sameMonth_amt<>0) ");

            // Filled below with the one WHERE clause shared by all three aggregates.
            string whereStr2 = "";
            StringBuilder sbWhere = new StringBuilder();
            // Same non-blank test as GetParams, so @branch_no exists exactly when this clause
            // refers to it.
            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no like @branch_no ");
            }

            //判断部门分类
            if (conditions.Keys.Contains("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Filters by branch class prefix through the branch row d joined to each sales
                // row.
                sbWhere.Append(" AND d.branch_clsno like @branch_area ");
            }

            //判断部门数据权限
            string whereStr = GrantByBranch("a", "branch_no",
              conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);  //按部门授权
            // Branch permission from GrantByBranch applies to each sales row's branch, so a
            // brand's totals count only the permitted branches.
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
                        // Setting "1" matches item_brand exactly. Any other value, including the
                        // default "0", matches its first two or first one characters.
                        brandlevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandlevel == "1")
                        {
                            // The ids go into the IN list verbatim and must already be valid SQL
                            // list text.
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightTypeIds);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightTypeIds);
                        }

                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        // Category grants match the first two or first one characters of the item
                        // class number.
                        sbWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightTypeIds);

                    }
                }
                else
                {
                    // The data right is on but no grant exists, so 1=2 empties all three
                    // aggregates. Every brand then fails the outer non-zero test, and the report
                    // is empty.
                    sbWhere.Append(" AND 1=2");
                }
            }

            // 1=1 gives the shared filters, and the date conditions that follow each slot, a WHERE
            // to attach their leading AND to, whether or not any filter exists.
            if (sbWhere.Length > 0)
            {
                whereStr2 = string.Format(" WHERE 1=1 {0}", sbWhere.ToString());
            }
            else
            {
                whereStr2 = "WHERE 1=1";
            }


            // The same clause fills all three slots; only the date ranges differ between B, C and
            // D.
            string whrBranchSetUpSql = string.Format(sb.ToString(), whereStr2, whereStr2, whereStr2);
            return whrBranchSetUpSql;
        }

        /// <summary>
        /// Totals cover the nine amount, quantity and profit columns; the four ratio columns are
        /// not summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sameMonth_amt) AS sameMonth_amt,SUM(sameMonth_qty) AS sameMonth_qty,SUM(prevMonth_amt) AS prevMonth_amt,
                    SUM(prevMonth_profitamt) AS prevMonth_profitamt,SUM(thisMonth_profitamt) AS thisMonth_profitamt,SUM(sameMonth_profitamt) AS sameMonth_profitamt,
SUM(prevMonth_qty) AS prevMonth_qty,SUM(thisMonth_amt) AS thisMonth_amt,SUM(thisMonth_qty) AS thisMonth_qty";
        }
        /// <summary>
        /// Brand code, the key that joins A to B, C and D, is the default sort column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            string dateStr;
            if (conditions.ContainsKey("operdate") && !string.IsNullOrEmpty(conditions["operdate"].ToObject<string>().Trim()))
            {
                dateStr = conditions["operdate"].ToObject<string>();
            }
            else
            {
                // Without operdate, today's date on the machine running this code selects the
                // current month.
                dateStr = System.DateTime.Now.ToString("yyyy-MM-dd");
            }
            paras.Add(new SqlParameter("@operdate", dateStr));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }
    }
}
