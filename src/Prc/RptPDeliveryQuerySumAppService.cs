/*
 * Builds a per-branch summary of t_custom_scheme_detail, summing the quantity and amount columns
 * for each branch number and name. It uses the same joins, filter keys, permission fragment and
 * parameter rules as the detail report, so the same conditions select the same detail rows.
 * GetSqlString places the optional WHERE before the GROUP BY, GetParams supplies the values, and
 * GetSumSqlString adds a grand-total row over the grouped sums.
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
    public class RptPDeliveryQuerySumAppService : BaseReportAppService<RptPDeliveryQuerySumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The item join b adds no output column but is needed because the class, brand and
            // item filters refer to it. {0} sits before GROUP BY, so the filters act on detail
            // rows before they are summed.
            string sql = @" 
					  SELECT a.branch_no,branch_name,SUM(real_qty) real_qty,SUM(sheet_amt) sheet_amt,
			 SUM(pos_qty) pos_qty,SUM(scheme_settle_amt) scheme_settle_amt,SUM(scheme_dif_amt) scheme_dif_amt
			  from t_custom_scheme_detail a
							 LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no 
							 LEFT JOIN dbo.t_bd_branch_info c ON a.branch_no=c.branch_no
				{0}
				GROUP BY a.branch_no,branch_name	 ";
            StringBuilder whereStr = new StringBuilder();
            // Both dates must be present for the range to apply; a single date leaves the range
            // out, and its parameter goes unused.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()) &&
                conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" and a.oper_date>=@beginDate and a.oper_date<=@endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the branch number, since GetParams appends % to the value.
                whereStr.Append(" AND a.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // These filters test the item join b, so detail rows with no matching item drop
                // out of the sums when any of them is set.
                whereStr.Append(" AND b.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND b.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND b.item_no like @item_no");
            }

            // Base-class permission fragment on a.branch_no, appended after the user filters.
            string level_sql = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereStr.Append(level_sql);
            // With no filter or permission text, the WHERE is left out and every branch appears.
            string refstr = whereStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereStr.ToString()) : "";
            string queryString = string.Format(sql, refstr);
            return queryString;
        }

        protected override string GetSumSqlString()
        {
            // The grand total adds up the per-branch sums. The aliases match those in the grouped
            // select.
            return @" sum(real_qty) real_qty,sum(sheet_amt) sheet_amt,sum(pos_qty) pos_qty,sum(scheme_settle_amt) scheme_settle_amt,sum(scheme_dif_amt) scheme_dif_amt";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            // Uses the same key tests as GetSqlString, so every emitted placeholder gets a value.
            List<SqlParameter> lpara = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtn = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used when the conversion gives no value.
                DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtn.HasValue) dt = dtn.Value;
                // Sent as date-only text in yyyy-MM-dd form.
                lpara.Add(new SqlParameter("@beginDate", dt.ToString("yyyy-MM-dd")));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtn = conditions["endDate"].ToObject<DateTime?>();
                DateTime dt = ((DateTime)dtn).AddHours(23).AddMinutes(59).AddSeconds(59);
                dt = dt.AddMilliseconds(997);
                lpara.Add(new SqlParameter("@endDate", dt.ToString("yyyy-MM-dd")));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trailing % for a prefix match, as with the other LIKE filters below.
                lpara.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lpara.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lpara.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lpara.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            return lpara;
        }

    }

    /// <summary>
    /// 直送加点明细统计
    /// </summary>
    public class RptPDeliveryQuerySumDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 实际销售量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 加点金额
        /// </summary>
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// POS销售量
        /// </summary>
        public decimal? pos_qty { get; set; }

        /// <summary>
        /// 加点金额
        /// </summary>
        public decimal? scheme_settle_amt { get; set; }

        /// <summary>
        /// 差异金额
        /// </summary>
        public decimal? scheme_dif_amt { get; set; }

    }
}
