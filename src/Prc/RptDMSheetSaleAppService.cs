/*
 * Builds the SQL and parameters for a report that compares each promotion sheet's item lines with
 * the store sales recorded between that sheet's start and end dates. GetSqlString fills the {0}
 * slot of a grouped query with optional filters and a branch-permission clause. GetParams supplies
 * values for the placeholders those filters emit. GetSumSqlString and GetDefaultSort give the
 * totals columns and the default order. Both filter methods test each condition key in the same
 * way, so a new filter has to be added to both.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// Supplies the overrides for BaseReportAppService, with RptDMSheetSaleDTO as the row type.
    /// </summary>
    public class RptDMSheetSaleAppService : BaseReportAppService<RptDMSheetSaleDTO>
    {
        /// <summary>
        /// Returns the full query text with the filter clause formatted into {0}. Only placeholder
        /// names are written into the text; the user values themselves come from GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query groups by sheet and item and sums sale quantity and money from sales
            // lines whose oper_date falls within the sheet's window; isnull turns no matching
            // sales into 0. The outer select adds sale_rate: 0 when pre_saleqty is 0, 100 when
            // sales exceed it, otherwise the ratio. For example, 50 sold of 200 planned gives
            // '25.00%' and 250 of 200 gives '100.00%'. A null pre_saleqty fails both tests and
            // yields a null rate.
            string sql = @"select *,cast(cast((case when t.pre_saleqty = 0 then 0 when t.pre_saleqty < t.sale_qty 
            then 100 else 100.0*isnull(t.sale_qty,0)/t.pre_saleqty end) as decimal(5,2)) as varchar)+'%' sale_rate from(
            select m.sheet_no,d.item_no,i.item_name,i.item_subno,b.item_brandname,c.item_clsname,i.item_size,i.unit_no,d.spec_saleprice,d.limit_qty, isnull(sum(s.sale_qnty),0) sale_qty, 
            isnull(sum(s.sale_money),0) sale_amt,
            d.pre_saleqty,m.start_date,m.end_date
            from t_dm_sheet_master m 
            left join t_dm_sheet_detail d on m.sheet_no=d.sheet_no
            left join t_rm_saleflow s on s.item_no= d.item_no and s.oper_date >= m.start_date and s.oper_date <= m.end_date
            left join t_bd_item_info i with(nolock) on i.item_no = d.item_no
            left join t_bd_item_brand b on b.item_brand = i.item_brand
            left join t_bd_item_cls c on c.item_clsno = i.item_clsno
            where 1=1 {0} 
            group by m.sheet_no,d.item_no ,i.item_name,i.item_subno,b.item_brandname,c.item_clsname,i.item_size,i.unit_no,d.spec_saleprice,d.limit_qty,d.pre_saleqty,m.start_date,m.end_date ) t";

            // Each appended piece starts with AND because the template already contains where 1=1.
            StringBuilder whereStr = new StringBuilder();
            // A key counts only when it is present and non-blank after trimming. GetParams repeats
            // this exact test, so every placeholder written here gets a matching parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range filters on the sheet's oper_date, not on the sale date. Sales are
                // already limited to the sheet's start and end dates by the join.
                whereStr.Append(" AND m.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND m.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Compares only the first four characters of the sale's branch number with a
                // pattern, which becomes a prefix match because GetParams appends % to the value.
                whereStr.Append(" AND LEFT(s.branch_no,4) LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Exact match, so the item_no parameter gets no % suffix.
                whereStr.Append(" AND d.item_no=@item_no");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND  i.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND m.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND i.item_subno LIKE @item_subno");
            }
            // The permission clause is skipped for operator "1001", and for branch "0000" when the
            // login is not an area login. Otherwise sales are limited to the branch list from
            // GetGrantBranch, and an empty list adds 1=2 so the report returns no rows instead of
            // all rows.
            string grantSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (!(currentBranchNo == "0000" && !isAreaLogin))
                {
                    if (!string.IsNullOrEmpty(grantSql))
                        whereStr.Append(" AND left(s.branch_no,4) IN(" + grantSql + ")");
                    else
                        whereStr.Append(" AND 1=2");
                }
            }

            string refString = whereStr.ToString();
            // string.Format treats every brace in sql as a format item, so any literal { or }
            // added to the template must be doubled.
            string queryString = string.Format(sql, refString);
            return queryString;
        }

        protected override string GetSumSqlString()
        {
            // The totals row applies the same rate rule to the summed columns instead of averaging
            // the row rates. Rows of 50 of 200 and 300 of 100 total 350 of 300, so the total rate
            // is 100.00%. These names must match the aliases the query returns.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(pre_saleqty) AS pre_saleqty,cast(cast((case when SUM(pre_saleqty) = 0 then 0 when SUM(pre_saleqty) < SUM(sale_qty) then 100 else 100.0*isnull(SUM(sale_qty),0)/SUM(pre_saleqty) end) as decimal(5,2)) as varchar)+'%' AS sale_rate";
        }

        protected override string GetDefaultSort()
        {
            return "sheet_no";
        }
        /// <summary>
        /// Builds the values for the placeholders that GetSqlString emitted. The time argument only
        /// affects the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> lpara = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion gives no value, the fixed early default is kept, so the lower
                // bound stays open.
                DateTime? dtn = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtn.HasValue) dt = dtn.Value;
                lpara.Add(new SqlParameter("@beginDate", dt));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtn = conditions["endDate"].ToObject<DateTime?>();
                DateTime dt = new DateTime(9999, 1, 1, 0, 0, 0);
                // A past end day D becomes D 23:59:59 so rows stamped later that day still match.
                // When the day is today or later and a time is given, that time becomes the upper
                // bound instead.
                if (dtn.HasValue)
                {
                    if (DateTime.Compare((DateTime)dtn, DateTime.Now.Date) >= 0)
                    {
                        if (time.HasValue)
                        {
                            dt = (DateTime)time;
                        }
                        else
                        {
                            //维持原状                           
                            dt = ((DateTime)dtn).AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                    else
                    {
                        dt = ((DateTime)dtn).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lpara.Add(new SqlParameter("@endDate", dt));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Turns "01" into "01%", a prefix pattern for the four-character branch prefix in
                // the query.
                lpara.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lpara.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand, class, sheet and subno values all get a trailing %, so each of these
                // filters matches by prefix.
                lpara.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lpara.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                lpara.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                lpara.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            return lpara;
        }
    }
}
