using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// A report: the subclass gives the query (GetSqlString), its parameters (GetParams), the
    /// totals (GetSumSqlString) and the default order (GetDefaultSort); this class numbers, sorts,
    /// filters and pages the rows, counts and totals them, and exports them to Excel.
    /// The query runs as
    /// <c>set ARITHABORT ON; [branch table] [procedure] WITH det AS (query), ret AS (SELECT
    /// ROW_NUMBER() OVER (ORDER BY sort) AS rn, * FROM det WHERE 1=1 [AND filter]) SELECT * FROM
    /// ret WHERE rn between the positions; [drop branch table] set ARITHABORT OFF</c>.
    /// </summary>
    public abstract class BaseReportAppService<TReportDTO> : BaseAppService where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>A caller's sort is used only when it is a plain column list.</summary>
        private static readonly Regex PlainColumnList = new Regex(@"^\s*[\w\.\[\]]+(\s*,\s*[\w\.\[\]]+)*\s*$");

        /// <summary>The connection string of the history database (Base64, as issESHOP5).</summary>
        private const string HisDbConnectionName = "issESHOP5His";

        private const int CommandTimeoutSeconds = 600;

        private const string NoProcedureText = "没有存储过程";

        private const string SqlArgumentName = "sql查询语句";

        #region 子类提供

        /// <summary>
        /// The report's query, without order or paging. A report that does not build its own query
        /// has none: Query and CreateReportSum then refuse to run.
        /// </summary>
        protected virtual string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null)
        {
            return string.Empty;
        }

        /// <summary>
        /// The parameters of the query. time is the instant the totals were taken: an end date of
        /// today or later stops there. A query that takes no parameter needs none.
        /// </summary>
        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            return new List<SqlParameter>();
        }

        /// <summary>The totals columns ("SUM(x) AS x, ...") over the query's rows; none by default.</summary>
        protected virtual string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// The order of the rows when the caller gives none. Without one the rows are numbered in
        /// the order the query returns them.
        /// </summary>
        protected virtual string GetDefaultSort()
        {
            return "(SELECT NULL)";
        }

        /// <summary>The totals columns of a dynamic report; the ordinary totals by default.</summary>
        protected virtual string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition = null)
        {
            return GetSumSqlString();
        }

        /// <summary>
        /// The procedure run before the query (it fills the tables the query reads), as an exec
        /// statement; "" when the report has none.
        /// </summary>
        protected virtual string GetSPSqlString()
        {
            return string.Empty;
        }

        /// <summary>The parameters of the procedure; none by default.</summary>
        protected virtual List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time = null, string currentOperId = null, string currentBranchNo = null, bool isAreaLogin = false, string currentAreaNo = null)
        {
            return new List<SqlParameter>();
        }

        /// <summary>
        /// A statement that fills #branch with the branches the query may read; it runs before the
        /// query and #branch is dropped after it. "" when the report reads no #branch.
        /// </summary>
        protected virtual string GetBranchSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return string.Empty;
        }

        /// <summary>Whether the report reads the history database for past periods (see UseHisDb).</summary>
        protected virtual bool ReportUseHisdb
        {
            get { return false; }
        }

        #endregion

        #region 查询

        /// <summary>
        /// The rows beginPosition..endPosition (1-based, both included; null for all rows) in the
        /// caller's order (asc or desc) or the default order. With the condition IsQueryByProc, or
        /// when the report has a procedure, the procedure runs first (QueryProc).
        /// </summary>
        public virtual List<TReportDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null, DateTime? time = null)
        {
            if (IsQueryByProc(conditions))
            {
                return QueryProc(beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            }
            string sql = CreatePagedSql(string.Empty, beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return RunQuery(sql, GetParams(conditions, time), conditions, currentOperId);
        }

        /// <summary>
        /// Query through the report's procedure: the procedure runs first with GetSPParams plus
        /// @beginPosition, @endPosition and @sumFlag (null), then the paged query.
        /// </summary>
        protected List<TReportDTO> QueryProc(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string spSql = RequireProcedure();
            List<SqlParameter> parameters = ProcedureParams(conditions, time, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, beginPosition, endPosition, null);
            string sql = CreatePagedSql(spSql, beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return RunQuery(sql, parameters, conditions, currentOperId);
        }

        /// <summary>
        /// The row count and the totals row. time is set first and given to GetParams, so the
        /// totals and the pages read later (with this time) stop at the same instant.
        /// </summary>
        public virtual ReportSumDTO<TReportDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null)
        {
            if (IsQueryByProc(conditions))
            {
                return CreateReportSumProc(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            }
            var result = new ReportSumDTO<TReportDTO>();
            result.time = DateTime.Now;
            string sql = CreateSumSql(string.Empty, GetSumSqlString(), conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            FillReportSum(result, RunTable(sql, GetParams(conditions, result.time), conditions, currentOperId));
            return result;
        }

        /// <summary>
        /// The totals of the report at the given time as a table: one row with the row count (total) and
        /// the GetSumSqlString columns, through the report's procedure when it has one.
        /// </summary>
        protected DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            bool byProc = IsQueryByProc(conditions);
            string spSql = byProc ? RequireProcedure() : string.Empty;
            List<SqlParameter> parameters = byProc
                ? ProcedureParams(conditions, time, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, null, null, 1)
                : GetParams(conditions, time);
            string sql = CreateSumSql(spSql, GetSumSqlString(), conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return RunTable(sql, parameters, conditions, currentOperId);
        }

        /// <summary>CreateReportSum through the report's procedure (@sumFlag 1).</summary>
        protected ReportSumDTO<TReportDTO> CreateReportSumProc(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string spSql = RequireProcedure();
            var result = new ReportSumDTO<TReportDTO>();
            result.time = DateTime.Now;
            List<SqlParameter> parameters = ProcedureParams(conditions, result.time, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, null, null, 1);
            string sql = CreateSumSql(spSql, GetSumSqlString(), conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            FillReportSum(result, RunTable(sql, parameters, conditions, currentOperId));
            return result;
        }

        /// <summary>
        /// Query for a report whose columns are known only when it runs: the rows as a table. The
        /// operator and login come in whereCondition (currentOperId, loginBranchNo, loginTradeType,
        /// isArea, areaNo).
        /// </summary>
        public virtual DataTable QueryDynamic(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition = null, DateTime? time = null)
        {
            var login = new LoginInfo(whereCondition);
            bool byProc = IsQueryByProc(conditions);
            string spSql = byProc ? RequireProcedure() : string.Empty;
            List<SqlParameter> parameters = byProc
                ? ProcedureParams(conditions, time, login.OperId, login.BranchNo, login.IsAreaLogin, login.AreaNo, beginPosition, endPosition, null)
                : GetParams(conditions, time);
            string sql = CreatePagedSql(spSql, beginPosition, endPosition, sort, asc, conditions, login.OperId, login.BranchNo, login.TradeType, login.IsAreaLogin, login.AreaNo);
            return RunTable(sql, parameters, conditions, login.OperId);
        }

        /// <summary>The row count and the totals (GetDynamicSumSqlString) of a dynamic report.</summary>
        public virtual ReportDynamicSumDTO CreateReportDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition = null)
        {
            var login = new LoginInfo(whereCondition);
            var result = new ReportDynamicSumDTO();
            result.time = DateTime.Now;
            bool byProc = IsQueryByProc(conditions);
            string spSql = byProc ? RequireProcedure() : string.Empty;
            List<SqlParameter> parameters = byProc
                ? ProcedureParams(conditions, result.time, login.OperId, login.BranchNo, login.IsAreaLogin, login.AreaNo, null, null, 1)
                : GetParams(conditions, result.time);
            string sql = CreateSumSql(spSql, GetDynamicSumSqlString(conditions, whereCondition), conditions, login.OperId, login.BranchNo, login.TradeType, login.IsAreaLogin, login.AreaNo);
            DataTable dt = RunTable(sql, parameters, conditions, login.OperId);
            result.dt = dt;
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                result.total = row["total"].TryInt();
                SyncDynamicPropertyValue(result, row, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList());
            }
            return result;
        }

        protected bool IsQueryByProc(Dictionary<string, JToken> conditions)
        {
            return GetConditionValue<bool>(conditions, "IsQueryByProc") || !string.IsNullOrWhiteSpace(GetSPSqlString());
        }

        protected string RequireProcedure()
        {
            string spSql = GetSPSqlString();
            if (string.IsNullOrWhiteSpace(spSql))
            {
                throw new ArgumentNullException(NoProcedureText, Message.ArgNull);
            }
            return spSql;
        }

        protected List<SqlParameter> ProcedureParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo, int? beginPosition, int? endPosition, int? sumFlag)
        {
            var parameters = new List<SqlParameter>();
            AddParams(parameters, GetSPParams(conditions, time, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
            AddParams(parameters, new List<SqlParameter>
            {
                new SqlParameter("@beginPosition", (object)beginPosition ?? DBNull.Value),
                new SqlParameter("@endPosition", (object)endPosition ?? DBNull.Value),
                new SqlParameter("@sumFlag", (object)sumFlag ?? DBNull.Value)
            });
            // The query after the procedure may use the report's own parameters as well.
            AddParams(parameters, GetParams(conditions, time));
            return parameters;
        }

        /// <summary>Adds the parameters whose names are not in the list yet (a batch declares each name once).</summary>
        private static void AddParams(List<SqlParameter> target, IEnumerable<SqlParameter> source)
        {
            if (source == null) return;
            foreach (SqlParameter p in source)
            {
                if (p != null && !target.Any(t => string.Equals(t.ParameterName, p.ParameterName, StringComparison.OrdinalIgnoreCase)))
                {
                    target.Add(p);
                }
            }
        }

        protected string QueryText(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentNullException(SqlArgumentName, Message.ArgNull);
            }
            return sql;
        }

        protected static string ReportFilter(Dictionary<string, JToken> conditions)
        {
            string filter = conditions != null && conditions.ContainsKey("filter") && conditions["filter"] != null
                ? GridFilter.Checked(conditions["filter"].ToObject<string>()) : null;
            return string.IsNullOrWhiteSpace(filter) ? string.Empty : " AND " + filter;
        }

        /// <summary>The caller's sort with its direction when it is a plain column list, else the default order.</summary>
        private string ReportOrderBy(string sort, bool asc)
        {
            if (!string.IsNullOrWhiteSpace(sort) && PlainColumnList.IsMatch(sort))
            {
                return sort + (asc ? " ASC" : " DESC");
            }
            string defaultSort = GetDefaultSort();
            return string.IsNullOrWhiteSpace(defaultSort) ? "(SELECT NULL)" : defaultSort;
        }

        protected static string SqlStatement(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql)) return string.Empty;
            sql = sql.Trim();
            return sql.EndsWith(";") ? sql + " " : sql + "; ";
        }

        protected string CreatePagedSql(string spSql, int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, string selectList = null)
        {
            string sql = QueryText(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string branchSql = GetBranchSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var text = new StringBuilder("set ARITHABORT ON; ");
            text.Append(SqlStatement(branchSql)).Append(SqlStatement(spSql));
            text.AppendFormat("WITH det AS ({0}), ret AS (SELECT ROW_NUMBER() OVER (ORDER BY {1}) AS rn, * FROM det WHERE 1=1{2}) SELECT {3} FROM ret WHERE 1=1",
                sql, ReportOrderBy(sort, asc), ReportFilter(conditions), string.IsNullOrEmpty(selectList) ? "*" : selectList);
            if (beginPosition.HasValue) text.AppendFormat(CultureInfo.InvariantCulture, " AND rn >= {0}", beginPosition.Value);
            if (endPosition.HasValue) text.AppendFormat(CultureInfo.InvariantCulture, " AND rn <= {0}", endPosition.Value);
            text.Append(" ORDER BY rn; ");
            text.Append(DropBranch(branchSql));
            text.Append("set ARITHABORT OFF");
            return text.ToString();
        }

        private string CreateSumSql(string spSql, string sumSql, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = QueryText(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string branchSql = GetBranchSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var text = new StringBuilder("set ARITHABORT ON; ");
            text.Append(SqlStatement(branchSql)).Append(SqlStatement(spSql));
            text.AppendFormat("WITH det AS ({0}) SELECT COUNT(1) AS total{1} FROM det WHERE 1=1{2}; ",
                sql, string.IsNullOrWhiteSpace(sumSql) ? string.Empty : ", " + sumSql, ReportFilter(conditions));
            text.Append(DropBranch(branchSql));
            text.Append("set ARITHABORT OFF");
            return text.ToString();
        }

        protected static string DropBranch(string branchSql)
        {
            return string.IsNullOrWhiteSpace(branchSql) ? string.Empty : "DROP TABLE #branch; ";
        }

        protected List<TReportDTO> RunQuery(string sql, List<SqlParameter> parameters, Dictionary<string, JToken> conditions, string currentOperId)
        {
            UseHisDb(conditions, currentOperId);
            Repository.Database.CommandTimeout = CommandTimeoutSeconds;
            using (var transaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                List<TReportDTO> rows = Repository.Database.SqlQuery<TReportDTO>(sql, parameters.ToArray()).ToList();
                transaction.Commit();
                return rows;
            }
        }

        protected DataTable RunTable(string sql, List<SqlParameter> parameters, Dictionary<string, JToken> conditions, string currentOperId)
        {
            UseHisDb(conditions, currentOperId);
            using (var connection = new SqlConnection(Repository.Database.Connection.ConnectionString))
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted))
                using (var command = new SqlCommand(sql, connection, transaction))
                {
                    command.CommandTimeout = CommandTimeoutSeconds;
                    command.Parameters.AddRange(parameters.ToArray());
                    var table = new DataTable();
                    new SqlDataAdapter(command).Fill(table);
                    transaction.Commit();
                    return table;
                }
            }
        }

        private void FillReportSum(ReportSumDTO<TReportDTO> result, DataTable table)
        {
            if (table.Rows.Count == 0) return;
            DataRow row = table.Rows[0];
            result.total = row["total"].TryInt();
            SyncPropertyValue(result.row, row);
            result.row.level = 0;
        }

        /// <summary>Copies the named columns of the row into the totals of a dynamic report (NULL as null).</summary>
        protected void SyncDynamicPropertyValue(ReportDynamicSumDTO target, DataRow source, List<string> columns)
        {
            if (target == null || source == null || columns == null) return;
            foreach (string name in columns)
            {
                if (!source.Table.Columns.Contains(name)) continue;
                object value = source[name];
                target.row[name] = value == DBNull.Value ? null : value;
            }
        }

        #endregion

        #region 历史库

        /// <summary>
        /// Moves the report to the history database when it reads past periods from there
        /// (ReportUseHisdb), the history database is configured (connection string issESHOP5His,
        /// Base64 like issESHOP5) and the queried period (endDate, else beginDate) ends before the
        /// current month. The repository and every connection built from its connection string
        /// then read the history database. Without that connection string the one database holds
        /// every period and nothing changes.
        /// </summary>
        protected void UseHisDb(Dictionary<string, JToken> conditions, string currentOperId)
        {
            if (!ReportUseHisdb) return;
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[HisDbConnectionName];
            if (setting == null || string.IsNullOrWhiteSpace(setting.ConnectionString)) return;

            DateTime? periodEnd = GetConditionValue<DateTime?>(conditions, "endDate") ?? GetConditionValue<DateTime?>(conditions, "beginDate");
            DateTime monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            if (!periodEnd.HasValue || periodEnd.Value >= monthStart) return;

            var builder = new SqlConnectionStringBuilder(Encoding.ASCII.GetString(Convert.FromBase64String(setting.ConnectionString)));
            builder.PersistSecurityInfo = true;
            if (Repository.Database.Connection.State != ConnectionState.Closed) return;
            Repository.Database.Connection.ConnectionString = builder.ConnectionString;
        }

        #endregion

        #region 条件

        /// <summary>The condition as T; default(T) when it is missing, null or blank.</summary>
        protected T GetConditionValue<T>(Dictionary<string, JToken> conditions, string key)
        {
            JToken token;
            if (conditions == null || !conditions.TryGetValue(key, out token) || token == null || token.Type == JTokenType.Null) return default(T);
            if (token.Type == JTokenType.String && string.IsNullOrWhiteSpace(token.ToObject<string>())) return default(T);
            return token.ToObject<T>();
        }

        /// <summary>A LIKE value: the value itself for an exact match, else a prefix match (value%).</summary>
        protected string GetExactOrPartParam(string value, bool isExact)
        {
            value = (value ?? string.Empty).Trim();
            return isExact ? value : value + "%";
        }

        /// <summary>
        /// With exact item matching (the condition isItemExactMatch, or the setting
        /// isItemExactMatch) the item code parameter (@item_no) loses its wildcards, so its LIKE
        /// finds that code only. Called by GetParams after the parameters are in the list.
        /// </summary>
        protected void FilterExactQueryFields(Dictionary<string, JToken> conditions, List<SqlParameter> sqlParams)
        {
            if (sqlParams == null) return;
            if (!GetConditionValue<bool>(conditions, "isItemExactMatch") && !_sysSetSrv.IsItemExactMatch()) return;
            foreach (SqlParameter p in sqlParams.Where(p => string.Equals(p.ParameterName, "@item_no", StringComparison.OrdinalIgnoreCase)))
            {
                string value = p.Value as string;
                if (value != null) p.Value = value.Trim('%');
            }
        }

        /// <summary>"column IN (values)"; values is SQL text, such as the quoted list of GetGrantBranch.</summary>
        protected string CreateConditionIn(string values, string column)
        {
            return string.Format("{0} IN ({1})", column, values);
        }

        /// <summary>
        /// The branch column within the granted branches (a quoted list of GetGrantBranch), compared
        /// by store, the first four characters, as GrantByBranch does for a branch's own rows.
        /// </summary>
        protected string CreateCondition(string grantBranch, string column)
        {
            return string.Format("left({0},4) IN ({1})", column, grantBranch);
        }

        /// <summary>The operator and login of a dynamic report, read from its whereCondition.</summary>
        private class LoginInfo
        {
            public LoginInfo(Dictionary<string, object> whereCondition)
            {
                OperId = Text(whereCondition, "currentOperId");
                BranchNo = Text(whereCondition, "loginBranchNo");
                TradeType = Text(whereCondition, "loginTradeType");
                AreaNo = Text(whereCondition, "areaNo");
                IsAreaLogin = whereCondition != null && whereCondition.ContainsKey("isArea") && whereCondition["isArea"].TryBool();
            }

            public string OperId { get; private set; }
            public string BranchNo { get; private set; }
            public string TradeType { get; private set; }
            public string AreaNo { get; private set; }
            public bool IsAreaLogin { get; private set; }

            private static string Text(Dictionary<string, object> values, string key)
            {
                return values != null && values.ContainsKey(key) && values[key] != null ? values[key].ToString() : string.Empty;
            }
        }

        #endregion

        #region 导出

        /// <summary>Export with the default order; see the overload with sort.</summary>
        public virtual bool Export(ReportSumDTO<TReportDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            return Export(null, true, sum, columns, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref filePath, ref error);
        }

        /// <summary>
        /// Writes every row (read at the time of the totals) and the totals row to an Excel file
        /// under ~/ExportFiles, the columns in their orderIndex order; filePath is the file's path
        /// from the site root. false with error set when there is no row or the export fails.
        /// </summary>
        public virtual bool Export(string sort, bool asc, ReportSumDTO<TReportDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                DateTime? time = sum != null ? sum.time : null;
                List<TReportDTO> items = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                if (items.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(items);
                if (sum != null && sum.row != null)
                {
                    HandleExportSumDatas(sum.row);
                    items.Add(sum.row);
                }
                filePath = createExcel(items, columns.OrderBy(e => e.orderIndex).ToList(), CreateExcelColumnFormatterDic(), CreateExcelColumnStyleDic(), conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>Changes the rows before they are written (codes into text ...); the rows go out as read by default.</summary>
        protected virtual void HandleExportDatas(List<TReportDTO> lst)
        {
            // The query's values are what the sheet shows unless a report turns them into text.
        }

        /// <summary>Changes the totals row before it is written; it goes out as summed by default.</summary>
        protected virtual void HandleExportSumDatas(TReportDTO sum)
        {
            // The totals are what the sheet shows unless a report recomputes a ratio.
        }

        /// <summary>The value formatters of the export by field; the report defines none of its own.</summary>
        protected Dictionary<string, ExcelColumnFormatter> CreateExcelColumnFormatterDic()
        {
            return new Dictionary<string, ExcelColumnFormatter>();
        }

        /// <summary>
        /// The number and date formats of the export by style key (a column's style, or its field):
        /// the fixed ones, then HandleExcelColumnStyleDic adds those the system settings give.
        /// </summary>
        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            var dic = new Dictionary<string, string>
            {
                { "datetime", "yyyy-MM-dd HH:mm:ss" },
                { "percent", "0.00%" },
                { "dateNotBySetting", "yyyy-MM-dd" }
            };
            HandleExcelColumnStyleDic(dic);
            return dic;
        }

        /// <summary>
        /// Adds the formats set in the system settings (date, qty, amount, price, rate); a report
        /// adds its own after calling this.
        /// </summary>
        protected virtual void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            string dateFormat = SysSettingSrv.GetDateFormat();
            dic["date"] = dateFormat;
            dic["outOfDate"] = dateFormat;
            dic["qty"] = SysSettingSrv.GetQtyFormat();
            dic["amount"] = SysSettingSrv.GetAmountFormat();
            dic["price"] = SysSettingSrv.GetPriceFormat();
            dic["rate"] = SysSettingSrv.GetRateFormat();
        }

        /// <summary>
        /// Writes the rows to a new file under ~/ExportFiles named after the condition reportName
        /// and the time (.xls, or .xlsx from 65535 rows up, beyond what .xls holds) and returns its
        /// path from the site root ("ExportFiles/name"). A name that leads out of the folder is
        /// refused.
        /// </summary>
        protected string createExcel<T>(List<T> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            bool is2007 = rows.Count >= 65535;
            string reportName = GetConditionValue<string>(conditions, "reportName");
            if (string.IsNullOrWhiteSpace(reportName)) reportName = "report";
            string fileName = string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss", CultureInfo.InvariantCulture), is2007 ? "xlsx" : "xls");

            string folder = ExportFolder();
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string serverPath = Path.GetFullPath(Path.Combine(folder, fileName));
            if (!serverPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("报表名称无效！");
            }

            if (is2007)
                ExcelHelper.GenerateExcelXLSX(rows, columns, formatters, styles, serverPath);
            else
                ExcelHelper.GenerateExcel(rows, columns, formatters, styles, serverPath);
            return "ExportFiles/" + fileName;
        }

        /// <summary>~/ExportFiles of the site (the program's folder outside a site), created when missing.</summary>
        private static string ExportFolder()
        {
            string folder = HostingEnvironment.MapPath("~/ExportFiles");
            if (string.IsNullOrEmpty(folder)) folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFiles");
            Directory.CreateDirectory(folder);
            return folder;
        }

        #endregion
    }
}
