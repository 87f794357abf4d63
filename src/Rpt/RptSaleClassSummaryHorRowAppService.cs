/*
 * Builds the SQL parameters and the grid column layout for a horizontal sales-by-category report,
 * with one quantity and one amount column per branch. GetParams turns the filter conditions into
 * parameters: the date range is always added, while the branch, category and area filters are
 * added only when they are present and non-blank. GetGridColumnsDynamic takes branches from
 * QueryBranch and names each pair of columns after a branch id, so the field names depend on those
 * ids.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 类别销售汇总表-横表
    /// </summary>
    public partial class RptSaleClassSummaryHorRowAppService : BaseReportAppService<BaseReportDTO>
    {
        /// <summary>
        /// 获取汇总sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            return null;
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // When no valid dates are supplied, these far-apart defaults keep the range
            // open-ended, so both date parameters always exist.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d != null)
                {
                    beginDate = (DateTime)d;
                }
            }
            sqlParams.Add(new SqlParameter("@beginDate", beginDate));

            // A blank or unparsable end date leaves the far-future default in place.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                if (d != null)
                {
                    // When the end day is today or later and a time is passed in, the range stops
                    // at that moment instead of at the end of the day.
                    if ((DateTime)d >= DateTime.Now.Date && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        // Otherwise the range covers the whole chosen day by moving to 23:59:59 on
                        // it.
                        endDate = ((DateTime)d).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string branchNo = conditions["branch_no"].ToObject<string>().Trim();
                // The value is a ';'-separated list of branch entries, each carrying its code in
                // brackets, such as "Main[0001];East[0002]".
                string[] arrBranchs = branchNo.Split(';');
                branchNo = string.Empty;
                foreach (var v in arrBranchs)
                {
                    // This takes the four characters after the last '[' in each entry, so the
                    // example above becomes "0001,0002". If an entry has no '[', its first four
                    // characters are used. Any entry with fewer than four characters after that
                    // point, including an empty one from a trailing ';', makes Substring throw.
                    branchNo += v.Substring(v.LastIndexOf('[') + 1, 4) + ",";
                }
                branchNo = branchNo.TrimEnd(',').ToString();
                sqlParams.Add(new SqlParameter("@branch_no", branchNo));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // '%' is the SQL LIKE wildcard, so a category such as "01" becomes "01%" and can
                // match every code starting with it.
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The area is turned into a prefix pattern in the same way as the category.
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }
        /// <summary>
        /// GetGridColumnsDynamic
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic)
        {
            // An empty or null input gives a null result rather than an empty column list.
            if (dic == null || dic.Count <= 0) return null;
            // A key that is missing or holds null becomes null, and isArea becomes false unless
            // its text converts to true.
            string loginBranchNo = !dic.ContainsKey("loginBranchNo") || dic["loginBranchNo"] == null ? null : dic["loginBranchNo"].ToString();
            string loginTradeType = !dic.ContainsKey("loginTradeType") || dic["loginTradeType"] == null ? null : dic["loginTradeType"].ToString();
            bool isArea = dic.ContainsKey("isArea") && dic["isArea"] != null && SIConverter.TryBool(dic["isArea"].ToString());
            string areaNo = !dic.ContainsKey("areaNo") || dic["areaNo"] == null ? null : dic["areaNo"].ToString();
            string currentOperId = !dic.ContainsKey("currentOperId") || dic["currentOperId"] == null ? null : dic["currentOperId"].ToString();
            string branchNo = string.Empty;
            if (dic.ContainsKey("branch_no") && !string.IsNullOrEmpty(dic["branch_no"].ToString().Trim()))
            {
                branchNo = dic["branch_no"].ToString().Trim();
            }
            List<BranchDTO> listBranchs = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId, branchNo);
            // With no branches to show there are no columns either, so the result is null.
            if (listBranchs == null || listBranchs.Count <= 0) return null;
            List<GridColumnDTO> cols = new List<GridColumnDTO>();
            cols.Add(new GridColumnDTO { flag = "RptSaleClassSummaryHorRow", field = "item_clsno", title = "类别", width = 110, align = "left", halign = "center", formatter = "", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 0 });
            cols.Add(new GridColumnDTO { flag = "RptSaleClassSummaryHorRow", field = "item_clsname", title = "类别名称", width = 130, align = "left", halign = "center", formatter = "", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 1 });
            // Each branch adds a quantity and an amount column whose fields use the trimmed id, so
            // id "0001 " gives "qty_0001" and "amt_0001". Both columns share orderIndex 3, so
            // their order on screen comes from the order of the branch list.
            listBranchs.ForEach((p) =>
            {
                cols.Add(new GridColumnDTO { flag = "RptSaleClassSummaryHorRow", field = "qty_" + p.id.Trim(), title = p.name + "销量", width = 100, align = "left", halign = "center", formatter = "qty", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 3 });
                cols.Add(new GridColumnDTO { flag = "RptSaleClassSummaryHorRow", field = "amt_" + p.id.Trim(), title = p.name + "金额", width = 100, align = "left", halign = "center", formatter = "amount", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 3 });
            });

            return cols;
        }
        /// <summary>
        /// 门店编号只保留字母、数字和下划线
        /// </summary>
        /// <param name="code">门店编号</param>
        /// <returns></returns>
        private static string SafeBranchNo(string code)
        {
            // Any character that is not a letter, digit or underscore is dropped, so "A-01;"
            // becomes "A01".
            return new string(code.Where(ch => char.IsLetterOrDigit(ch) || ch == '_').ToArray());
        }
    }
}
