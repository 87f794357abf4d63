/*
 * Builds a detail report over t_custom_scheme_detail rows, adding item and branch names by left
 * join. GetSqlString appends optional filters and the base class's branch-permission fragment, and
 * wraps them in a WHERE clause only when some text was appended. GetParams supplies the values and
 * turns the LIKE filters into prefix patterns. GetSumSqlString lists the totals columns and
 * GetDefaultSort orders the rows by branch.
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
    public class RptPDeliveryQueryAppService : BaseReportAppService<RptPDeliveryQueryDTO>
    {
        /// <summary>
        /// Returns the detail query with {0} replaced by the WHERE clause, or by nothing when no
        /// filter or permission text applies.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Left joins keep detail rows whose item or branch is missing from the master tables;
            // the names for those rows come back null.
            string sql = @" 
              SELECT a.*,b.item_name,c.branch_name from t_custom_scheme_detail a
				 LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no 
				 LEFT JOIN dbo.t_bd_branch_info c ON a.branch_no=c.branch_no ";
            sql += @"{0}";
            StringBuilder whereStr = new StringBuilder();
            // The date range is added only when both dates are present. With just one date, no
            // date filter is applied and the parameter GetParams adds for it is not referenced.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()) &&
                conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Begins with "and" because it is placed after WHERE 1=1 in the final text.
                whereStr.Append(" and a.oper_date>=@beginDate and a.oper_date<=@endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class and brand filters test the item join b, so detail rows with no
                // matching item never pass them.
                whereStr.Append(" AND b.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND b.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Matched with LIKE, so the value acts as a code prefix, not an exact code.
                whereStr.Append(" AND b.item_no like @item_no");
            }

            // Permission fragment from the base class for column a.branch_no. Its content depends
            // on the operator, branch and area inputs passed through.
            string level_sql = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereStr.Append(level_sql);
            // The WHERE keyword is added only when some clause exists. With neither a filter nor a
            // permission fragment, the query returns every detail row.
            string refstr = whereStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereStr.ToString()) : "";
            string queryString = string.Format(sql, refstr);
            return queryString;
        }

        protected override string GetSumSqlString()
        {
            // The totals row sums the numeric detail columns. The names must match columns
            // returned through a.*.
            return @" sum(real_qty) real_qty,sum(sheet_amt) sheet_amt,sum(pos_qty) pos_qty,sum(scheme_settle_amt) scheme_settle_amt,sum(scheme_dif_amt) scheme_dif_amt";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            // Each parameter is added under the same key test that GetSqlString uses, so
            // placeholders and values stay paired.
            List<SqlParameter> lpara = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtn = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used when the conversion gives no value.
                DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtn.HasValue) dt = dtn.Value;
                // Sent as date-only text in yyyy-MM-dd form rather than as a DateTime.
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
                // A trailing % makes each LIKE filter a prefix match: "A1" becomes "A1%".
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
    /// 直送加点明细查询
    /// </summary>
    public class RptPDeliveryQueryDTO : BaseReportDTO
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
        /// 销售日期
        /// </summary>
        public string oper_date { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 加点单价
        /// </summary>
        public decimal? scheme_price { get; set; }

        /// <summary>
        /// 销售价格
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 计划加点单价
        /// </summary>
        public decimal? plan_scheme_price { get; set; }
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
