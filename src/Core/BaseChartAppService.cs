using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>A point of a chart without categories: a name and its decimal value.</summary>
    public class BaseChartWithNotCategoryDecDTO
    {
        public string name { get; set; }

        public decimal? value { get; set; }
    }

    /// <summary>A point of a chart without categories: a name and its whole-number value.</summary>
    public class BaseChartWithNotCategoryIntDTO
    {
        public string name { get; set; }

        public int? value { get; set; }
    }

    /// <summary>A category of a chart: its name and one value per series.</summary>
    public class BaseChartWithCategoryDTO
    {
        public BaseChartWithCategoryDTO()
        {
            value = new List<decimal>();
        }

        public string name { get; set; }

        public List<decimal> value { get; set; }
    }

    /// <summary>
    /// A chart of named values. The query returns either name and value columns, one point a
    /// row, or a single row whose columns are the points (the column's name, its value).
    /// </summary>
    public abstract class BaseChartAppService<TChartDTO> : BaseAppService where TChartDTO : class, new()
    {
        /// <summary>The chart's query.</summary>
        protected abstract string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo);

        /// <summary>The chart's parameters (ChartParams.Create).</summary>
        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            return ChartParams.Create(conditions, time);
        }

        /// <summary>The points of the chart, taken now.</summary>
        public virtual List<TChartDTO> Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = ChartParams.RequireSql(GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            DataTable table;
            using (var connection = new SqlConnection(Repository.Database.Connection.ConnectionString))
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted))
                using (var command = new SqlCommand(sql, connection, transaction))
                {
                    command.Parameters.AddRange(GetParams(conditions, DateTime.Now).ToArray());
                    table = new DataTable();
                    new SqlDataAdapter(command).Fill(table);
                    transaction.Commit();
                }
            }

            var points = new List<TChartDTO>();
            if (table.Columns.Contains("name") && table.Columns.Contains("value"))
            {
                foreach (DataRow row in table.Rows)
                {
                    var point = new TChartDTO();
                    SyncPropertyValue(point, row);
                    points.Add(point);
                }
                return points;
            }
            var pointTable = new DataTable();
            pointTable.Columns.Add("name", typeof(string));
            pointTable.Columns.Add("value", typeof(object));
            // Rows of a label and a figure (pay_name, pay_count) are the points; otherwise each
            // column of the rows is one (vipsale, novipsale).
            bool labelled = table.Columns.Count == 2 && table.Columns[0].DataType == typeof(string);
            foreach (DataRow row in table.Rows)
            {
                if (labelled)
                {
                    pointTable.Rows.Add(row[0] == DBNull.Value ? null : row[0], row[1]);
                    continue;
                }
                foreach (DataColumn column in table.Columns)
                {
                    pointTable.Rows.Add(column.ColumnName, row[column]);
                }
            }
            foreach (DataRow row in pointTable.Rows)
            {
                var point = new TChartDTO();
                SyncPropertyValue(point, row);
                points.Add(point);
            }
            return points;
        }
    }

    /// <summary>
    /// A chart by category: the query's rows (TQueryDTO) become the categories through
    /// ConvertToCategoryDTO.
    /// </summary>
    public abstract class BaseCategoryChartAppService<TChartDTO, TQueryDTO> : BaseAppService where TQueryDTO : class
    {
        /// <summary>The rows of the query as the chart's categories.</summary>
        protected abstract List<TChartDTO> ConvertToCategoryDTO(List<TQueryDTO> queryBaseDTO);

        /// <summary>
        /// The chart's query. A chart that does not build its own query has none: Query then
        /// refuses to run.
        /// </summary>
        protected virtual string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return string.Empty;
        }

        /// <summary>The chart's parameters (ChartParams.Create).</summary>
        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            return ChartParams.Create(conditions, time);
        }

        /// <summary>The categories of the chart, taken now.</summary>
        public virtual List<TChartDTO> Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = ChartParams.RequireSql(GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            using (var transaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                List<TQueryDTO> rows = Repository.Database.SqlQuery<TQueryDTO>(sql, GetParams(conditions, DateTime.Now).ToArray()).ToList();
                transaction.Commit();
                return ConvertToCategoryDTO(rows);
            }
        }
    }

    /// <summary>The parameters the charts' queries share.</summary>
    internal static class ChartParams
    {
        /// <summary>
        /// @beginDate and @endDate always (from 1900-01-01 to 9999-01-01 when not given; an end
        /// date before today runs to 23:59:59, today or later stops at time), @beginTDate and
        /// @endTDate for today (from midnight to time); the code filters branch_no, branch_clsno,
        /// branch_area, item_clsno and item_brand as prefixes (x%), divOrganizationType as it is.
        /// </summary>
        public static List<SqlParameter> Create(Dictionary<string, JToken> conditions, DateTime? time)
        {
            DateTime now = time ?? DateTime.Now;
            DateTime beginDate = DateValue(conditions, "beginDate") ?? new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);
            DateTime? end = DateValue(conditions, "endDate");
            if (end.HasValue)
            {
                endDate = end.Value.Date >= DateTime.Today ? now : end.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            }
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@beginDate", beginDate),
                new SqlParameter("@endDate", endDate),
                new SqlParameter("@beginTDate", now.Date),
                new SqlParameter("@endTDate", now)
            };
            foreach (string key in new[] { "branch_no", "branch_clsno", "branch_area", "item_clsno", "item_brand" })
            {
                string value = TextValue(conditions, key);
                if (value != null) parameters.Add(new SqlParameter("@" + key, value + "%"));
            }
            string tradeType = TextValue(conditions, "divOrganizationType");
            if (tradeType != null) parameters.Add(new SqlParameter("@divOrganizationType", tradeType));
            return parameters;
        }

        public static string RequireSql(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            return sql;
        }

        private static string TextValue(Dictionary<string, JToken> conditions, string key)
        {
            JToken token;
            if (conditions == null || !conditions.TryGetValue(key, out token) || token == null || token.Type == JTokenType.Null) return null;
            string value = token.ToObject<string>();
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        private static DateTime? DateValue(Dictionary<string, JToken> conditions, string key)
        {
            return TextValue(conditions, key) == null ? null : conditions[key].ToObject<DateTime?>();
        }
    }
}
