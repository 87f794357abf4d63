/*
 * Builds the profit version of a member report next to the amount version that the base report
 * runs. It supplies SQL fragments, default sorts and parameters, plus a one-row total query and a
 * paged detail query. Both profit queries wrap the statement from GetProfitSqlString in a CTE
 * named det, add the grid filter and bind the parameters from GetParams. SQL Server rejects an
 * undeclared variable, so every @name that statement uses must come out of GetParams for the same
 * conditions. Both queries read under ReadUncommitted and commit once the rows are read.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Project;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipPolicySupportVipTypeAppService : BaseReportAppService<RptVipPolicySupportVipTypeAmtDTO>
    {
        public RptVipPolicySupportVipTypeAppService() : base()
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }
        IVipSettingService _sysVipSet;
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }
        /// <summary>
        /// Aggregates for the profit total row. QueryProfitSum puts them after COUNT(1) AS total
        /// and sums over det, so count, total_amt, prof_amt and num must be columns of the profit
        /// statement.
        /// </summary>
        protected string GetProfitSumSqlString()
        {
            return "sum(count) as count,SUM(total_amt) AS total_amt,SUM(prof_amt) AS prof_amt,sum(num) as num";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used only if the token converts to a null date.
                var sBeginDate = new DateTime(1900, 01, 01);
                if (beginDate != null)
                    sBeginDate = (DateTime)beginDate;
                lstParam.Add(new SqlParameter("@beginDate", sBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var eEndDate = new DateTime(9999, 01, 01);
                if (endDate != null)
                {
                    // True when the end date is today or later. Only then, and only when a time is
                    // given, does the query stop at that moment instead of the end of the day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        eEndDate = (DateTime)time;
                    }
                    else
                    {
                        // Makes the end day inclusive. A date given as midnight becomes 23:59:59
                        // of the same day, so a sale at 23:59:59.5 still falls outside the range.
                        eEndDate = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }


                lstParam.Add(new SqlParameter("@endDate", eEndDate));
            }
            //积分时间

            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["jfbegin"].ToObject<DateTime?>();
                var jfBeginDate = new DateTime(1900, 01, 01);
                if (beginDate != null)
                    jfBeginDate = (DateTime)beginDate;
                lstParam.Add(new SqlParameter("@jfbegin", jfBeginDate));
            }
            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                var endDate = conditions["jfend"].ToObject<DateTime?>();
                var jfEndDate = new DateTime(9999, 01, 01);
                if (endDate != null)
                {
                    // The points end date always gets end-of-day and is never capped by time.
                    jfEndDate = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                lstParam.Add(new SqlParameter("@jfend", jfEndDate));
            }


            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                // The condition key is sex but the parameter is @vip_sex, and the value is bound
                // untrimmed.
                lstParam.Add(new SqlParameter("@vip_sex", conditions["sex"].ToObject<string>())); //性别 
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // The text must convert to a number; a non-numeric value throws here rather than
                // being skipped.
                lstParam.Add(new SqlParameter("@agebegin", conditions["agebegin"].ToObject<decimal>())); //年龄起
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@ageend", conditions["ageend"].ToObject<decimal>())); //年龄止
            }
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@amtbegin", conditions["amtbegin"].ToObject<decimal>())); //金额起
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@amtend", conditions["amtend"].ToObject<decimal>())); //金额止
            }
            return lstParam;
        }

        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
        protected string GetProfitDefaultSort()
        {
            // Carries its own direction. QueryProfit adds no ASC or DESC when it falls back to
            // this sort.
            return "total_amt desc";
        }
        /// <summary>
        /// 创建合计
        /// </summary>
        public ReportSumDTO<RptVipPolicySupportVipTypeProfitDTO> CreateProfitReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A result is returned even when no row comes back; total and row then keep their
            // defaults and only time is set.
            ReportSumDTO<RptVipPolicySupportVipTypeProfitDTO> result = new ReportSumDTO<RptVipPolicySupportVipTypeProfitDTO>();
            DataTable dt = QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                var row = dt.Rows[0];
                result.total = SIConverter.TryInt(row["total"]);
                SyncPropertyValue(result.row, row);
                result.row.level = 0;
            }
            result.time = DateTime.Now;
            return result;
        }
        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlStr = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSqlStr = GetProfitSumSqlString();
            string strFilter = string.Empty;
            if (conditions.ContainsKey("filter"))
                strFilter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            // A null time means the end date is not capped at the report moment (see GetParams).
            List<SqlParameter> cmdParams = GetParams(conditions, null);

            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException(
                      "sql查询语句",
                      Message.ArgNull);
            }
            // With a filter such as x > 1, this becomes WITH det AS(...) SELECT COUNT(1) AS total
            // ,sum(count) as count,... FROM det WHERE 1=1 AND x > 1. WHERE 1=1 lets an optional
            // clause always start with AND.
            string strSql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  "
                                         , sqlStr
                                         , (string.IsNullOrEmpty(sumSqlStr) ? "" : ("," + sumSqlStr))
                                         , (string.IsNullOrEmpty(strFilter) ? "" : string.Format("AND {0}", strFilter)));//strFilter集成了dto属性

            // Opens a separate ADO.NET connection from the context's connection string; the using
            // below disposes it after the read.
            SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            using (conn)
            using (SqlTransaction tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    SqlCommand cmd = new SqlCommand(strSql, conn, tran);
                    // In seconds, which allows up to six minutes for the aggregate.
                    cmd.CommandTimeout = 360;
                    // The SqlParameter objects come from a fresh GetParams call. This matters
                    // because ADO.NET refuses to add one parameter object to two commands.
                    cmd.Parameters.AddRange(cmdParams.ToArray());
                    DataTable dt = new DataTable();
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(dt);
                    tran.Commit();

                    return dt;
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    throw e;
                }
            }
        }
        /// <summary>
        /// Returns one page of the profit detail. The beginPosition and endPosition bounds are
        /// inclusive row numbers, so 21 and 40 yield rows 21 to 40, and a null bound leaves that
        /// side open. Unlike the total query, it passes time to GetParams.
        /// </summary>
        public List<RptVipPolicySupportVipTypeProfitDTO> QueryProfit(Nullable<Int32> beginPosition, Nullable<Int32> endPosition, String sort, Boolean asc
            , Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sqlStr = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> cmdParams = GetParams(conditions, time);
            string defaultSort = GetProfitDefaultSort();
            string strFilter = string.Empty;
            if (conditions.ContainsKey("filter"))
                strFilter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException(
                      "sql查询语句",
                      Message.ArgNull);
            }

            //动态SQL
            string strSort = defaultSort;
            // Accepts only a sort name that matches a RptVipPolicySupportVipTypeProfitDTO
            // property, ignoring case. For example, prof_amt with asc gives ORDER BY prof_amt ASC,
            // while an unknown name falls back to ORDER BY total_amt desc.
            if (!string.IsNullOrEmpty(sort) && !typeof(RptVipPolicySupportVipTypeProfitDTO).GetProperties().Any(p => string.Equals(p.Name, sort, StringComparison.OrdinalIgnoreCase)))
                sort = null;
            if (!string.IsNullOrEmpty(sort))
                strSort = sort;

            // The filter sits inside ret, before the numbering, so rn counts only rows that pass
            // it; the page bounds are applied after that.
            string strSql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                                            new object[] {
                                            sqlStr,
                                            strSort, (!string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : ""),
                                            (!string.IsNullOrEmpty(strFilter) ? string.Format("AND {0}", strFilter) : ""),
                                            (beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition) : ""),
                                            (endPosition != null ? string.Format(" AND rn <= {0}", endPosition) : "")});//strFilter集成了dto属性

            using (DbContextTransaction tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    DbRawSqlQuery<RptVipPolicySupportVipTypeProfitDTO> result = Repository.Database.SqlQuery<RptVipPolicySupportVipTypeProfitDTO>(strSql, cmdParams.ToArray());
                    // DbRawSqlQuery runs only when enumerated, so ToList runs the query inside the
                    // transaction before the commit.
                    List<RptVipPolicySupportVipTypeProfitDTO> list = result.ToList();
                    tran.Commit();
                    return list;
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    throw e;
                }
            }
        }
    }
}
