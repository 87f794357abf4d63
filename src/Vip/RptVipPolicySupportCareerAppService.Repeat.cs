/*
 * Reads one report's profit data in two forms, both built by wrapping the SQL from
 * GetProfitSqlString in a common table expression named det. CreateProfitReportSum calls
 * QueryProfitSum, which counts and sums det over its own ADO.NET connection and returns a single
 * summary row. QueryProfit instead numbers det rows with ROW_NUMBER and returns one page through
 * the Entity Framework context. Both read their SqlParameters from GetParams and apply the same
 * grid filter before counting or numbering. GetSumSqlString and GetDefaultSort are overrides read
 * through the base class, not by these two queries.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员政策支持情况应用服务(职业)
    /// </summary>
    public partial class RptVipPolicySupportCareerAppService : BaseReportAppService<RptVipPolicySupportCareerAmtDTO>
    {
        IVipSettingService _sysVipSet;
        public RptVipPolicySupportCareerAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 构建销售信息汇总数据(职业)
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店交易类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前区域编号</param>
        /// <returns></returns>
        public ReportSumDTO<RptVipPolicySupportCareerProfitDTO> CreateProfitReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // A new DTO is returned even when no row comes back; then total keeps its default and
            // only time is filled in.
            ReportSumDTO<RptVipPolicySupportCareerProfitDTO> reportSum = new ReportSumDTO<RptVipPolicySupportCareerProfitDTO>();

            DataTable dt = QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The summary SQL is an aggregate with no GROUP BY, so a successful read yields
                // exactly one row, and only that row is read.
                DataRow row = dt.Rows[0];
                // total is the COUNT(1) column, which counts the det rows that passed the grid
                // filter.
                reportSum.total = SIConverter.TryInt(row["total"]);
                // The row also carries the summed columns named in GetProfitSumSqlString (count,
                // sale_money, prof_amt, num).
                SyncPropertyValue(reportSum.row, row);
                // level is set after SyncPropertyValue, so the summary row ends with level 0
                // whatever the sync left there.
                reportSum.row.level = 0;
            }
            // The timestamp is set whether or not a row was read.
            reportSum.time = DateTime.Now;
            return reportSum;
        }


        /// <summary>
        /// 查询统计汇总数据
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店交易类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前区域编号</param>
        /// <returns></returns>
        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // This SQL becomes the body of det; the sum string is placed after COUNT(1) with a
            // leading comma.
            string sql = this.GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumsql = this.GetProfitSumSqlString();
            string filter = string.Empty;
            // The result of GridFilter.Checked is appended as AND after WHERE 1=1; without a
            // filter key the WHERE stays 1=1.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            // time is null here, so GetParams runs an end date of today or later to 23:59:59 of
            // that day, while QueryProfit may stop it at its time argument.
            List<SqlParameter> pars = GetParams(conditions, null);
            // The empty-SQL check comes after GetParams, so a failing conversion there throws
            // first.
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // With filter F the text reads WITH det AS(<sql>) SELECT COUNT(1) AS total ,sum(count)
            // as count,... FROM det WHERE 1=1 AND F. ARITHABORT ON makes an overflow or
            // divide-by-zero end the query with an error; it is set back off at the end of the
            // batch.
            string strSql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ",
                sql, !string.IsNullOrEmpty(sumsql) ? ("," + sumsql) : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            // A separate connection is built from the context's connection string, so this read
            // does not use the context's own connection; it is disposed in finally.
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            // A newly built connection is closed, so this branch always opens it.
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            // Nothing is written, so Commit only ends the transaction; the totals may include rows
            // that other transactions have not yet committed.
            SqlTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);//ReadUncommitted读取，在当前事务中更改行，但尚未提交修改
            try
            {
                SqlCommand cmd = new SqlCommand(strSql, conn, trans);
                // Allows the command 360 seconds instead of the SqlCommand default of 30.
                cmd.CommandTimeout = 360;
                // Every parameter from GetParams is attached; an unreferenced one is harmless, but
                // a referenced one that GetParams skipped makes SQL Server fail with an undeclared
                // variable.
                cmd.Parameters.AddRange(pars.ToArray());
                DataTable dt = new DataTable();
                SqlDataAdapter sdap = new SqlDataAdapter(cmd);
                // The connection is already open, so Fill leaves it open and reads the summary row
                // into dt.
                sdap.Fill(dt);
                trans.Commit();
                return dt;
            }
            catch (Exception ex)
            {
                // The failed read is rolled back and the exception passes on to the caller.
                trans.Rollback();
                throw ex;
            }
            finally
            {
                // Transaction and connection are both released whether the read succeeded or
                // threw, the transaction first.
                if (trans != null)
                    trans.Dispose();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 获取客户消费数据(职业)
        /// </summary>
        /// <param name="beginPosition">起始位置</param>
        /// <param name="endPosition">结束位置</param>
        /// <param name="sort">排序字段(如"i_no DESC,i_date DESC")</param>
        /// <param name="asc">是否升序</param>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店交易类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前区域编号</param>
        /// <returns></returns>
        public List<RptVipPolicySupportCareerProfitDTO> QueryProfit(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Unlike QueryProfitSum, the caller's time reaches GetParams, so an end date of today
            // or later can stop at that moment.
            string sql = this.GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> pars = this.GetParams(conditions, time);
            // Used when sort is empty or rejected below; it carries its own desc.
            string defaultSort = this.GetProfitDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            int pagebegin = (beginPosition != null && endPosition != null) ? beginPosition.Value : -1;
            int pageend = (beginPosition != null && endPosition != null) ? (endPosition.Value - beginPosition.Value + 1) : -1;

            // sort is spliced into ORDER BY, so it is kept only when made of word characters,
            // spaces, commas, dots and square brackets; "sale_money, num" passes, "sale_money)"
            // fails on the parenthesis and falls back to the default.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\s,\.\[\]]+$"))
                sort = null;
            string mysort = defaultSort;
            if (!string.IsNullOrEmpty(sort))
                mysort = sort;
            // ASC or DESC is appended only for a caller's sort. The filter sits inside ret before
            // numbering, so rn counts filtered rows from 1; beginPosition 21 and endPosition 40
            // return rn 21 to 40, twenty rows. Either bound applies alone when the other is null.
            string strSql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
            sql, mysort, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "", beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "", endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
            // This transaction is opened on the context's own connection, which the SqlQuery below
            // runs in.
            DbContextTransaction trans = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);//ReadUncommitted读取，在当前事务中更改行，但尚未提交修改
            try
            {
                // SqlQuery maps result columns to DTO properties by name; ToList runs the query
                // inside the transaction, before Commit.
                DbRawSqlQuery<RptVipPolicySupportCareerProfitDTO> query = this.Repository.Database.SqlQuery<RptVipPolicySupportCareerProfitDTO>(strSql, pars.ToArray());
                List<RptVipPolicySupportCareerProfitDTO> dtos = query.ToList();
                trans.Commit();
                return dtos;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                // Only the transaction is disposed here; the connection belongs to the context.
                if (trans != null)
                    trans.Dispose();
            }
        }

        protected string GetProfitDefaultSort()
        {
            // Goes straight into ROW_NUMBER's ORDER BY, so it must name a column the profit SQL
            // returns.
            return "sale_money desc";
        }

        /// <summary>
        /// 获取客户消费金额统计数据sql语句
        /// </summary>
        /// <returns></returns>
        protected string GetProfitSumSqlString()
        {
            // Each column must exist in det; each alias repeats its column name, so the summary
            // row carries the same names as a detail row.
            return "sum(count) as count,SUM(sale_money) AS sale_money,SUM(prof_amt) AS prof_amt,sum(num) as num";
        }

        protected override string GetSumSqlString()
        {
            // QueryProfitSum uses GetProfitSumSqlString instead; these columns must exist in the
            // query the base class runs.
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// 构建报表参数信息
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A parameter is added only when its key holds non-blank text, so the SQL must
            // reference it under the same condition. IsNullOrWhiteSpace also treats a string from
            // a JSON null as absent.
            List<SqlParameter> pars = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                // Kept when the value converts to null.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (temp != null)
                    beginDate = temp.Value;
                pars.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (temp != null)
                {
                    DateTime now = DateTime.Now;
                    // An end date of yesterday gives yesterday 23:59:59; an end date of today
                    // gives exactly time when time is given, and today 23:59:59 when it is null.
                    if (DateTime.Compare(temp.Value, now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = temp.Value;
                        endDate = endDate.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                    
                }
                pars.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDate));
            }


            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrWhiteSpace(conditions["jfbegin"].ToObject<string>()))
            {
                DateTime? temp = conditions["jfbegin"].ToObject<DateTime?>();
                // Declared nullable, but always holds a value when added.
                DateTime? beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (temp != null)
                    beginDate = temp.Value;
                pars.Add(new System.Data.SqlClient.SqlParameter("@jfbegin", beginDate));
            }
            if (conditions.ContainsKey("jfend") && !string.IsNullOrWhiteSpace(conditions["jfend"].ToObject<string>()))
            {
                DateTime? temp = conditions["jfend"].ToObject<DateTime?>();
                // Unlike endDate, jfend ignores time and always runs to 23:59:59 of its day; a
                // null conversion keeps the far-future fallback.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (temp != null)
                {
                    endDate = temp.Value;
                    endDate = endDate.AddHours(23);
                    endDate = endDate.AddMinutes(59);
                    endDate = endDate.AddSeconds(59);
                }
                pars.Add(new System.Data.SqlClient.SqlParameter("@jfend", endDate));
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrWhiteSpace(conditions["sex"].ToObject<string>()))
            {
                // Sent untrimmed under the name @vip_sex, not @sex.
                pars.Add(new System.Data.SqlClient.SqlParameter("@vip_sex", conditions["sex"].ToObject<string>()));
            }

            if (conditions.ContainsKey("agebegin") && !string.IsNullOrWhiteSpace(conditions["agebegin"].ToObject<string>()))
            {
                // Ages and amounts are sent as decimals; text that cannot convert makes ToObject
                // throw before any SQL runs.
                pars.Add(new System.Data.SqlClient.SqlParameter("@agebegin", conditions["agebegin"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("ageend") && !string.IsNullOrWhiteSpace(conditions["ageend"].ToObject<string>()))
            {
                pars.Add(new System.Data.SqlClient.SqlParameter("@ageend", conditions["ageend"].ToObject<decimal>()));
            }


            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrWhiteSpace(conditions["amtbegin"].ToObject<string>()))
            {
                // The amount bounds are independent, so either can be sent without the other.
                pars.Add(new System.Data.SqlClient.SqlParameter("@amtbegin", conditions["amtbegin"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("amtend") && !string.IsNullOrWhiteSpace(conditions["amtend"].ToObject<string>()))
            {
                pars.Add(new System.Data.SqlClient.SqlParameter("@amtend", conditions["amtend"].ToObject<decimal>()));
            }

            return pars;
        }

        protected override string GetDefaultSort()
        {
            // Default for the base report path; it names the same column as the profit default.
            return "sale_money desc";
        }

    }
}
