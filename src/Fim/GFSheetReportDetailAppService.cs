/*
 * Builds the rebate-flow detail report. GetSqlString joins t_fm_rebate_flow rows to item and
 * branch names and adds one filter per non-blank condition, while GetParams builds the matching
 * named SqlParameters from the same condition keys. The two must stay in step, because each @name
 * placed in the SQL needs a parameter of that name. GFSheetReportDetailDTO holds each row and
 * turns rate, type, status and date codes into display text.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class GFSheetReportDetailAppService : BaseReportAppService<GFSheetReportDetailDTO>
    {
        /// <summary>
        /// Returns query text only: no condition value enters the string, and each filter points to
        /// a parameter from GetParams. A condition counts only when its key exists and its trimmed
        /// text is not empty, so input that is only spaces adds no filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} at the end takes the whole WHERE clause, or nothing; the left joins keep
            // flow rows with no matching item or branch, giving null names.
            string Sql = @"
               SELECT [flow_id]
      ,f.[branch_no]
      ,[im_flow_id]
      ,[im_sheet_no]
      ,f.[item_no]
      ,[sheet_amt]
      ,[rebate_rate]
      ,[rebate_amt]
      ,[gf_sheet_no]
      ,[gf_type_no]
      ,[flow_status]
      ,[oper_date],i.item_name,b.branch_name
                     FROM t_fm_rebate_flow f
left join t_bd_item_info i on i.item_no = f.item_no
left join t_bd_branch_info b on b.branch_no = f.branch_no
                    {0}";

            StringBuilder sb = new StringBuilder();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams ends this value with %, so it is a prefix match: branch 01 selects 01
                // and 0101.
                sb.Append(" AND f.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.item_no = @item_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_brand = @item_brand ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_clsno = @item_clsno ");
            }
            // ysType filters on flow_status, the same code flow_status_name shows as text.
            if (conditions.ContainsKey("ysType") && !string.IsNullOrEmpty(conditions["ysType"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.flow_status = @ysType ");
            }
            if (conditions.ContainsKey("gfSheetNo") && !string.IsNullOrEmpty(conditions["gfSheetNo"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.gf_sheet_no like @gfSheetNo ");
            }
            if (conditions.ContainsKey("ysSheetNo") && !string.IsNullOrEmpty(conditions["ysSheetNo"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.ys_sheet_no like @ysSheetNo ");
            }
            // Both date bounds are inclusive; GetParams widens the end value so that a plain day
            // covers the whole day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.oper_date <= @endDate ");
            }

            // Starting with 1=1 lets every fragment begin with AND; when sb is empty the
            // placeholder becomes an empty string and no WHERE is written.
            string whereClause = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sql = string.Format(Sql, whereClause);

            return sql;
        }

        /// <summary>
        /// The aliases match the DTO's sheet_amt and rebate_amt, so the totals line up with those
        /// columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sheet_amt) AS sheet_amt,SUM(rebate_amt) AS rebate_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// Adds parameters under the same present-and-non-blank test GetSqlString uses; time is
        /// read only for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            DateTime? beginDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // When the token converts to null, the bound stays at a fixed early date, so the
                // >= test keeps every dated row.
                beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dateStart = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    dateStart = beginDate.Value;
                }
                paramList.Add(new SqlParameter("@beginDate", dateStart));

            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The end value is read into the beginDate variable; if it is null, the far-future
                // default bound is kept.
                beginDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dateEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    // An end date of today or later, with time given, uses time as the bound; any
                    // other end date becomes 23:59:59 that day, so a past end date at midnight
                    // still keeps rows stamped later that day.
                    if (DateTime.Compare(beginDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dateEnd = time.Value;
                    }
                    else
                    {
                        dateEnd = beginDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", dateEnd));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match; gfSheetNo and ysSheetNo get the same
                // treatment, while item_no, item_brand, ysType and item_clsno stay exact.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("ysType") && !string.IsNullOrEmpty(conditions["ysType"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@ysType", conditions["ysType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("gfSheetNo") && !string.IsNullOrEmpty(conditions["gfSheetNo"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@gfSheetNo", conditions["gfSheetNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("ysSheetNo") && !string.IsNullOrEmpty(conditions["ysSheetNo"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@ysSheetNo", conditions["ysSheetNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
            }

            return paramList;
        }
    }
    /// <summary>
    /// One report row; its names follow the SQL columns, and the read-only *_name properties turn
    /// the raw codes into display text.
    /// </summary>
    public class GFSheetReportDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 商品
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 对应进货单
        /// </summary>
        public string im_sheet_no { get; set; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal sheet_amt { get; set; }

        /// <summary>
        /// 费率
        /// </summary>
        public Int32 rebate_rate { get; set; }
        /// <summary>
        /// Shows the whole-number rate with a percent sign, so 5 gives 5%; 0 gives an empty string.
        /// </summary>
        public string rebate_rate_name
        {
            get
            {
                if (rebate_rate == 0)
                    return "";
                else
                    return rebate_rate + "%";
            }
        }
        /// <summary>
        /// 返佣
        /// </summary>
        public decimal rebate_amt { get; set; }

        /// <summary>
        /// 对应返佣单
        /// </summary>
        public string gf_sheet_no { get; set; }

        /// <summary>
        /// 对应类型
        /// </summary>
        public string gf_type_no { get; set; }
        public string gf_type_name
        {
            get
            {
                // Codes 1, 2 and 3 map to the single-item, category and brand labels; any other
                // code, null included, gives an empty string.
                switch (gf_type_no)
                {
                    case "1":
                        return "单品";
                    case "2":
                        return "类别";
                    case "3":
                        return "品牌";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// 是否返佣
        /// </summary>
        public string flow_status { get; set; }
        public string flow_status_name
        {
            get
            {
                // Only 0 and 1 get the no and yes labels; anything else, null included, shows
                // nothing.
                if (flow_status == "0")
                {
                    return "否";
                }
                else if (flow_status == "1")
                {
                    return "是";
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// 返佣日期
        /// </summary>
        public DateTime oper_date { get; set; }
        public string oper_date_name
        {
            get
            {
                // oper_date cannot be null, so DateTime.MinValue stands for an unset date and
                // shows as empty; other values show as year-month-day without the time.
                if (oper_date == DateTime.MinValue)
                    return "";
                else
                    return oper_date.ToString("yyyy-MM-dd");
            }
        }
    }
}
