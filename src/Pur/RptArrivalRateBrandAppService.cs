/*
 * Builds the SQL and parameters for the same purchase quantity and amount measures as the item
 * report, grouped by item brand instead of by item and sheet. GetSqlString fills the WHERE slot of
 * a parenthesized grouped SELECT from the filters and the operator's branch grants. GetParams
 * creates the matching placeholder values, GetSumSqlString the total columns and GetDefaultSort
 * the brand ordering. Unlike the item report, it filters by branch and brand instead of supplier,
 * class and valid date, and it adds no brand or class data-right filter here.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Pur;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptArrivalRateBrandAppService : BasePurchaseReportAppService<RptArrivalRateBrandDTO>
    {
        #region override method




        /// <summary>
        /// 构造基础SQL
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // The text starts with a SQL comment followed by a parenthesized SELECT, so it is a
            // subquery fragment rather than a full statement, and {0} takes the WHERE clause. Each
            // item_brand row carries brand_name from dbo.fn_get_brand_name, along with the same
            // sums, zero guard on real_rat, tax extraction and plus_amt as the item report.
            string bodyFormat = @"  --mainWith AS
                                    (
                                   SELECT   a.item_brand, 
                                            brand_name = dbo.fn_get_brand_name(a.item_brand),
                                            sum(t_pm_sheet_detail.real_qty) as real_qty,  
                                            sum(t_pm_sheet_detail.real_qty*t_pm_sheet_detail.valid_price) as real_amt,
                                            sum(t_pm_sheet_detail.order_qty) as order_qty,
                                            (case sum(t_pm_sheet_detail.real_qty) when 0 then 0
                                            else (sum(t_pm_sheet_detail.order_qty))/
                                            sum(t_pm_sheet_detail.real_qty)end) as real_rat,
                                            sum(t_pm_sheet_detail.order_qty*t_pm_sheet_detail.valid_price) as order_amt,
                                            sum(t_pm_sheet_detail.real_qty - t_pm_sheet_detail.order_qty) as unreal_qty, sum((t_pm_sheet_detail.real_qty-t_pm_sheet_detail.order_qty)*t_pm_sheet_detail.valid_price) as unreal_amt,--未到货金额
                                            sum(t_pm_sheet_detail.real_qty * t_pm_sheet_detail.valid_price * t_pm_sheet_detail.tax / (1 + t_pm_sheet_detail.tax)) as tax_amt, 
                                            sum(t_pm_sheet_detail.real_qty * (t_pm_sheet_detail.sale_price - t_pm_sheet_detail.valid_price)) as plus_amt
                                            FROM  t_bd_item_info a,  
                                              t_pm_sheet_detail,   
                                            t_pm_sheet_master
                                    {0}

                                    Group by   a.item_brand

                                    )

                           ";

            var paramSql = new StringBuilder();

            // The join and the PO/approved conditions are always appended first, so the WHERE
            // branch below is always taken and each optional filter can start with AND.
            paramSql.Append(@" AND ( t_pm_sheet_detail.sheet_no = t_pm_sheet_master.sheet_no ) 
                             and ( a.item_no = t_pm_sheet_detail.item_no )  
                             and  ( t_pm_sheet_master.trans_no = 'PO') 
                             AND  ( t_pm_sheet_master.approve_flag='1')

                          ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                paramSql.Append(@"  AND t_pm_sheet_master.work_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                paramSql.Append(@" AND t_pm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends two underscores to the branch value, so the LIKE matches only
                // branch numbers with exactly two more characters after the given text.
                paramSql.Append(@" AND t_pm_sheet_master.branch_no LIKE @branch_no  ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramSql.Append(@" AND a.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramSql.Append(@" AND t_pm_sheet_detail.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paramSql.Append(@" AND t_pm_sheet_master.sheet_no LIKE @sheet_no");
            }
            // The order_status <> 3 exclusion is added when orderStop is missing, empty or "0",
            // and any other value keeps those sheets. This differs from the item report, which
            // adds the exclusion for any non-empty value.
            if (!conditions.Keys.Contains("orderStop") || string.IsNullOrEmpty(conditions["orderStop"].ToObject<string>().Trim()) || conditions["orderStop"].ToObject<string>().Trim() == "0")
            {
                paramSql.Append(@" and t_pm_sheet_master.order_status <> 3  ");
            }
            //连锁总部权限
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Every operator except "1001" is limited to granted branches, whatever the branch
            // number or login type. An empty grant list adds 1=2, so no rows come back.
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(grantBranch))
                    paramSql.Append(" AND left(t_pm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                else
                    paramSql.Append(" AND 1=2");
            }

            string selectForSearch = paramSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", paramSql.ToString()) : "";
            string sqlString = string.Format(bodyFormat, selectForSearch);
            return sqlString;
        }



        protected override string GetSumSqlString()
        {
            // The totals refer to the subquery's column aliases by name; real_rat and brand_name
            // are not summed.
            return @"SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(plus_amt) AS plus_amt ,SUM(tax_amt) AS tax_amt,SUM(order_qty) AS order_qty,
                     SUM(order_amt) AS order_amt,SUM(unreal_qty) AS unreal_qty,SUM(unreal_amt) AS unreal_amt

                   ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramVals = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A null conversion falls back to the fixed early date, which leaves no effective
                // lower bound.
                DateTime? sqlDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime today = new DateTime(1900, 1, 1, 0, 0, 0);
                if (sqlDate != null) today = (DateTime)sqlDate;
                paramVals.Add(new SqlParameter("@beginDate", today));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? sqlDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime today = new DateTime(9999, 1, 1, 0, 0, 0);
                if (sqlDate != null)
                {
                    DateTime sqltime = (DateTime)sqlDate;
                    // This uses the same end-date rule as the item report: a past day runs to
                    // 23:59:59, and today or later uses the supplied time when there is one.
                    if (DateTime.Compare(sqltime, DateTime.Now.Date) >= 0 && time != null)
                    {
                        today = time.Value;
                    }
                    else
                        today = ((DateTime)sqlDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramVals.Add(new SqlParameter("@endDate", today));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand, item and sheet values get a trailing % for prefix matching, so sheet
                // "PO01" matches every sheet number that starts with PO01.
                paramVals.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramVals.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paramVals.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Two underscores are used here instead of %: "01" becomes "01__", which matches
                // "0101" but neither "01" nor "010101".
                paramVals.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "__"));
            }
            return paramVals;
        }

        protected override string GetDefaultSort()
        {
            // Sorts by item_brand, the grouping column that every result row carries.
            return @"item_brand";
        }


        #endregion
    }
}
