using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>A row of a report shown on the phone.</summary>
    public class BasePhoneReportDTO
    {
    }

    /// <summary>
    /// A report shown on the phone: every row at once in the default order (no paging), and its
    /// row count and totals. The subclass gives the query, its parameters and the order.
    /// </summary>
    public abstract class BasePhoneReportAppService<TReportDTO> : BaseAppService where TReportDTO : class, new()
    {
        private const string SqlArgumentName = "sql查询语句";

        /// <summary>The order of the rows ("" when the query orders them itself).</summary>
        protected abstract string GetDefaultSort();

        /// <summary>The parameters of the query.</summary>
        protected abstract List<SqlParameter> GetParams(Dictionary<string, JToken> conditions);

        /// <summary>
        /// The report's query, without order. A report that does not build its own query has
        /// none: Query and CreateReportSum then refuse to run.
        /// </summary>
        protected virtual string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null)
        {
            return string.Empty;
        }

        /// <summary>The totals columns ("SUM(x) AS x, ...") over the query's rows; none by default.</summary>
        protected virtual string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>Every row of the report, in the default order.</summary>
        public virtual List<TReportDTO> Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = QueryText(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sort = GetDefaultSort();
            if (!string.IsNullOrWhiteSpace(sort)) sql = string.Format("{0} ORDER BY {1}", sql, sort);
            using (var transaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                List<TReportDTO> rows = Repository.Database.SqlQuery<TReportDTO>(sql, GetParams(conditions).ToArray()).ToList();
                transaction.Commit();
                return rows;
            }
        }

        /// <summary>The row count and the totals row of the report.</summary>
        public virtual ReportSumDTO<TReportDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = QueryText(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetSumSqlString();
            string text = string.Format("WITH det AS ({0}) SELECT COUNT(1) AS total{1} FROM det", sql,
                string.IsNullOrWhiteSpace(sumSql) ? string.Empty : ", " + sumSql);
            var result = new ReportSumDTO<TReportDTO>();
            result.time = DateTime.Now;
            using (var connection = new SqlConnection(Repository.Database.Connection.ConnectionString))
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted))
                using (var command = new SqlCommand(text, connection, transaction))
                {
                    command.Parameters.AddRange(GetParams(conditions).ToArray());
                    var table = new DataTable();
                    new SqlDataAdapter(command).Fill(table);
                    transaction.Commit();
                    if (table.Rows.Count == 0) return result;
                    DataRow row = table.Rows[0];
                    result.total = row["total"].TryInt();
                    SyncPropertyValue(result.row, row);
                }
            }
            return result;
        }

        private string QueryText(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentNullException(SqlArgumentName, Message.ArgNull);
            }
            return sql;
        }
    }
}
