using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// How a subtotal column of a grouped report is made. Every kind is the SQL aggregate
    /// expression of the SumExpression, evaluated over the rows of the group (a ratio is then the
    /// ratio of the group's sums, not a sum of ratios); the kinds name the reports' intent.
    /// </summary>
    public enum SumType
    {
        /// <summary>A plain aggregate (SUM(x)).</summary>
        SumCommon = 0,
        /// <summary>An expression over aggregates, such as a ratio of sums.</summary>
        EXPRESSIONSUM = 1,
        DividedSub = EXPRESSIONSUM,
        IifAdd = EXPRESSIONSUM,
        NoSum = EXPRESSIONSUM,
        Silbing = EXPRESSIONSUM
    }

    /// <summary>The SQL aggregate that gives one subtotal column of a group.</summary>
    public class SumExpression
    {
        public SumExpression(string expression)
            : this(SumType.SumCommon, expression)
        {
        }

        public SumExpression(SumType type, string expression)
        {
            Type = type;
            Expression = expression;
        }

        public SumType Type { get; private set; }

        public string Expression { get; private set; }
    }

    /// <summary>
    /// A report whose rows are followed by a subtotal row per group (GetGroupByFields). The rows
    /// shown are a mapping from the shown position (1, 2, ...) to either a row number of the
    /// query (int, the detail row) or a subtotal row (level 1, its last string group column marked
    /// "小计"); a subtotal follows the last row of its group. Query pages through that mapping.
    /// </summary>
    public abstract class BaseGroupReportAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        private const string SubtotalMark = "小计";

        /// <summary>The columns of the query that make a group.</summary>
        protected abstract List<string> GetGroupByFields();

        /// <summary>The order of the subtotal rows in the grouped query ("x desc" ...).</summary>
        protected abstract List<string> GetOrderByFields();

        /// <summary>The subtotal columns: column name to the aggregate that gives it.</summary>
        protected abstract Dictionary<string, SumExpression> GetSumDictionary();

        /// <summary>The group columns the grouped query selects; the group columns by default.</summary>
        protected virtual List<string> GetSelectGroupByFields()
        {
            return GetGroupByFields();
        }

        /// <summary>
        /// The shown rows pageIndex (1-based) of pageSize entries of the mapping (all when either is
        /// null); detail rows get their shown position as rn. Without a mapping it is made
        /// (CreateMapping) for the given order.
        /// </summary>
        public virtual List<TReportDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            if (mapping == null)
            {
                mapping = CreateMapping(sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            }
            List<KeyValuePair<int, object>> entries = mapping.OrderBy(e => e.Key).ToList();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                entries = entries.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value).ToList();
            }

            List<int> rowNumbers = entries.Where(e => e.Value is int).Select(e => (int)e.Value).ToList();
            var details = new Dictionary<long, TReportDTO>();
            if (rowNumbers.Count > 0)
            {
                foreach (TReportDTO row in Query(rowNumbers.Min(), rowNumbers.Max(), sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time))
                {
                    if (row.rn.HasValue) details[row.rn.Value] = row;
                }
            }

            var result = new List<TReportDTO>();
            foreach (KeyValuePair<int, object> entry in entries)
            {
                TReportDTO row;
                if (entry.Value is int)
                {
                    if (!details.TryGetValue((int)entry.Value, out row)) continue;
                }
                else
                {
                    row = entry.Value as TReportDTO;
                    if (row == null) continue;
                }
                row.rn = entry.Key;
                result.Add(row);
            }
            return result;
        }

        /// <summary>
        /// The shown rows of the report in the given order: every row number of the query, each
        /// group's subtotal row after the last row of that group.
        /// </summary>
        public virtual Dictionary<int, object> CreateMapping(string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<string> groupFields = GetGroupByFields() ?? new List<string>();
            DataTable rows = QueryGroupKeys(sort, asc, groupFields, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            Dictionary<string, TReportDTO> subtotals = groupFields.Count == 0
                ? new Dictionary<string, TReportDTO>()
                : QuerySubtotals(groupFields, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            var keys = rows.Rows.Cast<DataRow>().Select(r => GroupKey(groupFields.Select(f => r[f]))).ToList();
            var lastOfGroup = new Dictionary<string, int>();
            for (int i = 0; i < keys.Count; i++) lastOfGroup[keys[i]] = i;

            var mapping = new Dictionary<int, object>();
            int position = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                mapping.Add(++position, Convert.ToInt32(rows.Rows[i]["rn"], CultureInfo.InvariantCulture));
                TReportDTO subtotal;
                if (groupFields.Count > 0 && lastOfGroup[keys[i]] == i && subtotals.TryGetValue(keys[i], out subtotal))
                {
                    mapping.Add(++position, subtotal);
                }
            }
            return mapping;
        }

        /// <summary>The row numbers and group columns of every row, in the report's order.</summary>
        private DataTable QueryGroupKeys(string sort, bool asc, List<string> groupFields, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string selectList = string.Join(", ", new[] { "rn" }.Concat(groupFields));
            bool byProc = IsQueryByProc(conditions);
            string spSql = byProc ? RequireProcedure() : string.Empty;
            List<SqlParameter> parameters = byProc
                ? ProcedureParams(conditions, time, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, null, null, null)
                : GetParams(conditions, time);
            string sql = CreatePagedSql(spSql, null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, selectList);
            return RunTable(sql, parameters, conditions, currentOperId);
        }

        /// <summary>The subtotal row of every group, by its group key.</summary>
        private Dictionary<string, TReportDTO> QuerySubtotals(List<string> groupFields, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sql = QueryText(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string branchSql = GetBranchSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            bool byProc = IsQueryByProc(conditions);
            string spSql = byProc ? RequireProcedure() : string.Empty;
            List<SqlParameter> parameters = byProc
                ? ProcedureParams(conditions, time, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, null, null, 1)
                : GetParams(conditions, time);

            List<string> selected = (GetSelectGroupByFields() ?? groupFields).Where(groupFields.Contains).ToList();
            foreach (string field in groupFields.Where(f => !selected.Contains(f))) selected.Add(field);
            IEnumerable<string> sums = (GetSumDictionary() ?? new Dictionary<string, SumExpression>())
                .Select(s => string.Format("{0} AS {1}", s.Value.Expression, s.Key));
            List<string> orderBy = GetOrderByFields() ?? new List<string>();

            var text = new StringBuilder("set ARITHABORT ON; ");
            text.Append(SqlStatement(branchSql)).Append(SqlStatement(spSql));
            text.AppendFormat("WITH det AS ({0}) SELECT {1} FROM det WHERE 1=1{2} GROUP BY {3}",
                sql, string.Join(", ", selected.Concat(sums)), ReportFilter(conditions), string.Join(", ", groupFields));
            if (orderBy.Count > 0) text.Append(" ORDER BY ").Append(string.Join(", ", orderBy));
            text.Append("; ").Append(DropBranch(branchSql)).Append("set ARITHABORT OFF");

            var subtotals = new Dictionary<string, TReportDTO>();
            foreach (DataRow dataRow in RunTable(text.ToString(), parameters, conditions, currentOperId).Rows)
            {
                var row = new TReportDTO();
                SyncPropertyValue(row, dataRow);
                row.level = 1;
                MarkSubtotal(row, groupFields);
                subtotals[GroupKey(groupFields.Select(f => dataRow[f]))] = row;
            }
            return subtotals;
        }

        /// <summary>Marks the last string group column of the subtotal row with "小计".</summary>
        private static void MarkSubtotal(TReportDTO row, List<string> groupFields)
        {
            for (int i = groupFields.Count - 1; i >= 0; i--)
            {
                PropertyInfo property = typeof(TReportDTO).GetProperty(groupFields[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || property.PropertyType != typeof(string) || !property.CanWrite) continue;
                property.SetValue(row, (property.GetValue(row, null) as string) + SubtotalMark, null);
                return;
            }
        }

        private static string GroupKey(IEnumerable<object> values)
        {
            return string.Join("\u001f", values.Select(v => v == null || v == DBNull.Value
                ? "\u0000" : Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The open branches (not trade_type 5) the login sees, as the report's branch columns: an
        /// area login its area's branches; a store its own branches (a chain head, trade_type 1,
        /// also those it heads and the franchise branches, trade_type 8); head office (0000) every
        /// branch for 1001, else those it heads directly outside the chain heads.
        /// </summary>
        protected List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            var query = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.trade_type != "5");
            string login = (loginBranchNo ?? string.Empty).Trim();
            string area = (areaNo ?? string.Empty).Trim();
            if (isArea && area.Length > 0)
            {
                query = query.Where(e => e.branch_clsno.StartsWith(area));
            }
            else if (login != HeadOfficeBranchNo)
            {
                if (loginTradeType == "1")
                    query = query.Where(e => e.branch_no.Substring(0, 4) == login || e.branch_header == login || e.trade_type == "8");
                else
                    query = query.Where(e => e.branch_no.Substring(0, 4) == login && e.trade_type != "8");
            }
            else if (currentOperId != AdminOperId)
            {
                List<string> chainHeads = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                query = query.Where(e => e.branch_header == HeadOfficeBranchNo && !chainHeads.Contains(e.branch_no.Substring(0, 4)));
            }
            return query.OrderBy(t => t.branch_no).Select(t => new BranchDTO
            {
                id = t.branch_no,
                name = t.branch_name,
                man = t.branch_man,
                tel = t.branch_tel
            }).ToList();
        }
    }
}
