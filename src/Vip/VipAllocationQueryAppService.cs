/*
 * Builds a paged report of vip card reassignment records by overriding the hooks of
 * BaseReportAppService. GetSqlString supplies the query text and GetParams supplies its
 * parameters. Both test each filter key the same way, present and non-blank after trimming, so
 * every placeholder in the SQL gets a matching parameter. GetDefaultSort names the ordering
 * column. Export runs the same query unpaged and writes the rows to an Excel file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipAllocationQueryAppService : BaseReportAppService<VipAllocationQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each of the two salesman tables is joined under its own alias, s1 for the old id and
            // s2 for the new one, so both names come back in a single row.
            StringBuilder condition = new StringBuilder();
            condition.Append(" select ");
            condition.Append(" f.card_id, ");
            condition.Append(" vi.card_no, ");
            condition.Append(" vi.vip_name, ");
            condition.Append(" vt.[type_name] as card_type_name, ");
            condition.Append(" vi.mobile, ");
            condition.Append(" f.old_oper_id, ");
            condition.Append(" s1.sale_name as old_oper_name, ");
            condition.Append(" f.new_oper_id, ");
            condition.Append(" s2.sale_name as new_oper_name, ");
            condition.Append(" f.oper_id, ");
            condition.Append(" f.oper_date ");
            condition.Append(" from t_vip_allocation_flow f ");
            condition.Append(" left join t_rm_vip_info vi on f.card_id = vi.card_id ");
            condition.Append(" left join t_rm_vip_type vt on vi.card_type = vt.[type_id] ");
            condition.Append(" left join t_rm_saleman s1 on f.old_oper_id = s1.sale_id ");
            condition.Append(" left join t_rm_saleman s2 on f.new_oper_id = s2.sale_id ");
            // The always-true "1=1" lets every optional filter below be appended uniformly with a
            // leading " and ".
            condition.Append(" where 1=1 ");
            //筛选
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                condition.Append(" and f.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                condition.Append(" and f.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>()?.Trim()))
            {
                // The filter is on the new salesman only. The parameter gets a trailing "%", so
                // this is a prefix match: "S01" matches "S012".
                condition.Append(" and f.new_oper_id LIKE @sale_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>()?.Trim()))
            {
                // This is a prefix match on card number, for the same reason as the sale_id
                // filter.
                condition.Append(" and vi.card_no LIKE @card_no");
            }
            return condition.ToString();
        }

        /// <summary>
        /// No summary SQL is supplied; the base class receives an empty string.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// This must name a column alias produced by GetSqlString's select list.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }
        /// <summary>
        /// 参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            // This test must stay identical to the one in GetSqlString, or the SQL would reference
            // a parameter that was never added.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                var beginDateTime = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to null, the start bound falls back to the year 1900,
                // which leaves the range effectively open.
                var beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDateTime.HasValue)
                    beginDate = beginDateTime.Value;
                ps.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                var endDateTime = conditions["endDate"].ToObject<DateTime?>();
                // If the value converts to null, the end bound falls back to the year 9999, which
                // leaves the range effectively open.
                var endDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDateTime.HasValue)
                {
                    //判断选择的时间是不是大于当前时间
                    if (DateTime.Compare(endDateTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ps.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>()?.Trim()))
            {
                // The trimmed value plus "%" feeds the LIKE placeholder as a prefix match.
                ps.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>()?.Trim()))
            {
                ps.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            return ps;
        }
        /// <summary>
        /// Returns true and sets filePath on success. On an empty result or any exception, it sets
        /// error and returns false, leaving filePath untouched.
        /// </summary>
        public override bool Export(string sort, bool asc, ReportSumDTO<VipAllocationQueryDTO> sum, List<ExcelColumn> columns, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                DateTime? time = null;
                // The time from the summary, if present, is passed to Query so that GetParams caps
                // the end date the same way the on-screen report did.
                if (sum != null)
                    time = sum.time;
                // The first two arguments are null here, unlike a paged on-screen query.
                var list = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                if (list.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(list);
                var formatter = CreateExcelColumnFormatterDic();
                var styleDic = CreateExcelColumnStyleDic();

                // Columns are written in orderIndex order rather than the order they arrive in.
                var exportCols = (from e in columns
                                  orderby e.orderIndex
                                  select e).ToList();
                filePath = createExcel(list, exportCols, formatter, styleDic, conditions);
                return true;

            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
    /// <summary>
    /// Property names match the aliases in GetSqlString's select list.
    /// </summary>
    public class VipAllocationQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡id
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员卡名称
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 卡种名称
        /// </summary>
        public string card_type_name { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 原员工id
        /// </summary>
        public string old_oper_id { get; set; }
        /// <summary>
        /// 原员工名称
        /// </summary>
        public string old_oper_name { get; set; }
        /// <summary>
        /// 新员工id
        /// </summary>
        public string new_oper_id { get; set; }
        /// <summary>
        /// 新员工名称
        /// </summary>
        public string new_oper_name { get; set; }
        /// <summary>
        /// 操作员id
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime? oper_date { get; set; }
    }
}
