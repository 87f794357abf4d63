/*
 * Produces a VIP profit report grouped by marriage status, built on the detail SQL from
 * GetProfitSqlString. CreateProfitReportSum wraps that SQL in a det expression and reads one
 * aggregate row holding the count and sums. QueryProfit wraps the same SQL to number, filter and
 * slice rows into pages. Both share GetParams for bound values and the grid filter for extra
 * conditions, and both read inside read-uncommitted transactions: the summary on a fresh
 * SqlConnection, the page through the Entity Framework context. The summary's time stamp, when
 * passed to QueryProfit, caps an end date of today or later at that moment.
 */
using System.Data.Entity.Infrastructure;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员政策支持报表
    /// </summary>
    public partial class RptVipPolicySupportMarriageStatusAppService : BaseReportAppService<RptVipPolicySupportMarriageStatusAmtDTO>
    {

        /// <summary>
        /// Filled by the constructor, so every instance gets its own VipSettingService.
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RptVipPolicySupportMarriageStatusAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 创建关键因素销售汇总报表
        /// </summary>
        /// <param name="conditions">查询条件</param>
        public ReportSumDTO<RptVipPolicySupportMarriageStatusProfitDTO> CreateProfitReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The default total and row survive when the query yields no rows, so callers still
            // get an object with a time.
            ReportSumDTO<RptVipPolicySupportMarriageStatusProfitDTO> reportSums=new ReportSumDTO<RptVipPolicySupportMarriageStatusProfitDTO>();
            DataTable dataTable = QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                DataRow dataRow = dataTable.Rows[0];
                // With no GROUP BY the query yields a single row; total holds COUNT(1) over the
                // filtered detail rows, converted by TryInt.
                reportSums.total = dataRow["total"].TryInt();
                // Copies the summed columns into the row by name; level is set afterwards so it
                // ends as 0 regardless of the copy.
                this.SyncPropertyValue(reportSums.row,dataRow);
                reportSums.row.level = 0;
            }

            // Stamped on every call; handing this value to QueryProfit as time makes paged rows
            // use the same cutoff for an end date of today or later.
            reportSums.time = DateTime.Now;
            return reportSums;
        }

        /// <summary>
        /// 查询关键因素统计数据
        /// </summary>
        /// <param name="conditions">查询条件</param>
        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // An empty detail query triggers ArgumentNullException below, before any connection is
            // opened.
            string sql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumsql = GetProfitSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            // No time is passed, so a given end date is always closed at 23:59:59 of its own day.
            List<SqlParameter> ps = GetParams(conditions, null);
            

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // For detail SQL S and filter F the text reads WITH det AS(S) SELECT COUNT(1) AS total
            // ,sum(num) as num,... FROM det WHERE 1=1 AND F; the WHERE 1=1 lets an optional AND
            // clause follow.
            sql = string.Format("set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ",
                sql,
                !string.IsNullOrEmpty(sumsql) ? "," + sumsql : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            // Opened from the repository's connection string rather than its context and disposed
            // in finally on both success and failure.
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            // Read uncommitted takes no shared locks, so the totals can reflect rows other
            // transactions have not yet committed.
            SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(sql, conn, trans);
                // Raised to 360 seconds from the SqlCommand default of 30.
                cmd.CommandTimeout = 360;
                DataTable datatable = new DataTable();

                cmd.Parameters.AddRange(ps.ToArray());
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(datatable);

                

                // Commits only after Fill has read every row into the table.
                trans.Commit();
                return datatable;
                
            }
            catch (Exception e)
            {
                // The rollback ends the transaction before the exception is rethrown to the
                // caller.
                trans.Rollback();
                throw e;
            }
            finally
            {
                if (trans != null)
                {
                    trans.Dispose();//事务回收... using
                }
                conn.Dispose();
            }
        }

        /// <summary>
        /// 分页查询明细数据
        /// </summary>
        public List<RptVipPolicySupportMarriageStatusProfitDTO> QueryProfit(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // time is forwarded to GetParams here, unlike in the summary, so an end date of today
            // or later can be capped.
            string sql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> ps = GetParams(conditions, time);
            string defaultSort = GetProfitDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Because the sort becomes ORDER BY text, anything beyond word characters, dots and
            // brackets is dropped: "count" passes, "count asc" fails on its space and the default
            // sort is used.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\.\[\]]+$")) sort = null;
            string sortstr = defaultSort;
            if (!(string.IsNullOrEmpty(sort))) sortstr = sort;

            // ASC or DESC is added only for a caller's sort, since the default holds desc; sort
            // "prof_amt" with asc true yields ORDER BY prof_amt ASC. ROW_NUMBER is taken in ret
            // after the filter, so rn counts filtered rows only; bounds are inclusive, and begin 1
            // with end 20 gives the first 20.
            sql = string.Format("set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                sql,
                sortstr,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // Goes through the Entity Framework context's connection, again read uncommitted.
            DbContextTransaction tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                DbRawSqlQuery<RptVipPolicySupportMarriageStatusProfitDTO> dbSqlQuery = this.Repository.Database.SqlQuery<RptVipPolicySupportMarriageStatusProfitDTO>(sql, ps.ToArray());
                // Raw SQL queries run only when enumerated, so rows must be materialized here
                // before Commit.
                var list = dbSqlQuery.ToList();
                tran.Commit();
                return list;
            }
            catch (Exception e)
            {
                tran.Rollback();
                throw e;
            }
            finally
            {
                if (tran != null)
                {
                    tran.Dispose();//事务回收... using
                }
            }
        }

        #region virtual

        /// <summary>
        /// Applies only when the caller's sort is empty or rejected, and already holds its
        /// direction.
        /// </summary>
        protected string GetProfitDefaultSort()
        {
            return "sale_money desc";
        }

        protected string GetProfitSumSqlString()
        {
            // Aliases reuse the detail column names, so the summary row fills num, count,
            // sale_money and prof_amt on the DTO; their order does not matter because the copy
            // matches by name.
            return "sum(num) as num,SUM(count) AS count,sum(sale_money) as sale_money,SUM(prof_amt) AS prof_amt";
        }

        /// <summary>
        /// Supplies the base report's totals of quantity and money; the profit summary in this
        /// class uses GetProfitSumSqlString instead.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Each condition becomes a parameter only when its key is present and its trimmed text is
        /// not empty; absent conditions add nothing.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A token that converts to null leaves the lower bound at the start of year 1900,
                // so nothing is cut off.
                DateTime a = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) a = beginDate.Value;
                ps.Add(new SqlParameter("@beginDate", a));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();

                // Used when the end token converts to null, which keeps the range open at the top.
                DateTime a = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and a time is given, that time is the
                    // bound; otherwise end date D becomes D 23:59:59, so its whole day is
                    // included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        a = time.Value;
                    }
                    else
                    {
                        a = endDate.Value;
                        a = a.AddHours(23);
                        a = a.AddMinutes(59);
                        a = a.AddSeconds(59);
                    }
                }
                ps.Add(new SqlParameter("@endDate", a));
            }
            // The jf range uses the same begin fallback, while its end below is always closed at
            // 23:59:59 with no time cap.
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["jfbegin"].ToObject<DateTime?>();

                DateTime a = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) a = beginDate.Value;
                ps.Add(new SqlParameter("@jfbegin", a));
            }

            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["jfend"].ToObject<DateTime?>();

                DateTime a = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    a = endDate.Value;
                    a = a.AddHours(23);
                    a = a.AddMinutes(59);
                    a = a.AddSeconds(59);
                }
                ps.Add(new SqlParameter("@jfend", a));
            }

            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                // Read from the key sex but bound under the name @vip_sex.
                ps.Add(new SqlParameter("@vip_sex", conditions["sex"].ToObject<string>()));
            }

            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // Age and amount bounds convert with ToObject<decimal>, which throws on
                // non-numeric text and stops the call before any query runs.
                ps.Add(new SqlParameter("@agebegin", conditions["agebegin"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@ageend", conditions["ageend"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@amtbegin", conditions["amtbegin"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@amtend", conditions["amtend"].ToObject<decimal>()));
            }
            return ps;
        }

        /// <summary>
        /// Matches GetProfitDefaultSort and serves as the base report's default order.
        /// </summary>
        protected override string GetDefaultSort() {
            return "sale_money desc";
        }
        #endregion
    }

    /// <summary>
    /// 收益分析数据传输DTO
    /// </summary>
    public class RptVipPolicySupportMarriageStatusProfitDTO : BaseReportDTO
    {

        /// <summary>
        /// 婚姻状况
        /// </summary>
        public string marriage_status { get; set; }
        /// <summary>
        /// 消费次数
        /// </summary>
        public int num { get; set; }
        /// <summary>
        /// 消费人数
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? prof_amt { get; set; }
    }

    /// <summary>
    /// Row type the base report service is declared over; it includes sale_qnty and sale_money, the
    /// two columns GetSumSqlString totals.
    /// </summary>
    public class RptVipPolicySupportMarriageStatusAmtDTO : BaseReportDTO
    {
        /// <summary>
        /// 婚姻状况
        /// </summary>
        public string marriage_status { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 单位编号
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 零售数量
        /// </summary>
        public decimal? sale_qnty { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string main_supcust { get; set; }
    }
}
