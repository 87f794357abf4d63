/*
 * Produces a VIP branch summary report in which each query sends one SQL batch: a call to the
 * pr_vip_newmake_num_report stored procedure, then a CTE that reads the global temp table
 * ##RptVipBranchSummary. QueryDynamic returns one page of rows numbered with ROW_NUMBER.
 * CreateReportDynamicSum goes through QueryDynamicSum, which returns a single row holding the row
 * count and the per-column sums. Both query paths read the login context from whereCondition in
 * the same way and build the same procedure parameters. Only @beginPosition, @endPosition and
 * @sumFlag differ between them. The per-section qty_ columns come from the baby-section list in
 * both GetSqlString and GetDynamicSumSqlString, so the two column lists stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipBranchSummaryAppService : BaseReportAppService<RptVipBranchSummaryDTO>
    {

        /// <summary>
        /// Returns one page of report rows. beginPosition and endPosition are 1-based, inclusive
        /// bounds on the row number. When either is null, that side of the range is left open.
        /// </summary>
        public override DataTable QueryDynamic(int? beginPosition, int? endPosition, String sort, bool asc, Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition, DateTime? time)
        {
            string currentOperId = string.Empty;
            string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty;
            bool isAreaLogin = false;
            string currentAreaNo = string.Empty;
            // When whereCondition is null or empty, every login value keeps its default: empty
            // strings and isAreaLogin false.
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null)
                    currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null)
                    currentBranchTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null)
                    isAreaLogin = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null)
                    currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null)
                    currentOperId = whereCondition["currentOperId"].ToString();
            }

            string procedureSqlString = GetSPSqlString();
            // time is passed as null, so GetSPParams always stretches a supplied end date to
            // 23:59:59 of that day.
            var parameters = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(procedureSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // Positions go to the procedure as strings, with "0" when absent. The summary path
            // sends DBNull here instead.
            parameters.Add(new SqlParameter("@beginPosition", beginPosition.HasValue ? beginPosition.Value.ToString() : "0"));
            parameters.Add(new SqlParameter("@endPosition", endPosition.HasValue ? endPosition.Value.ToString() : "0"));
            // DBNull marks this as the paged call. QueryDynamicSum sends 1 in this slot.
            parameters.Add(new SqlParameter("@sumFlag", DBNull.Value));//生成临时汇总表临时使用的掩饰计数字段

            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var defaultSort = GetDefaultSort();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }


            string orderSort = defaultSort;
            // The caller's sort is used only when it is made entirely of letters, digits and
            // underscores. An empty sort, or one holding a space or a comma, falls back to
            // GetDefaultSort.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                orderSort = sort;
            // With beginPosition 11 and endPosition 20, the tail reads " AND rn >= 11 AND rn <=
            // 20", which keeps rows 11 through 20 of the sorted, filtered set. The direction word
            // is added only when sort is non-empty.
            string SQL = string.Format("{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                procedureSqlString,
                sqlString,
                orderSort,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                (endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "")
                );

            // The connection is not opened here; SqlDataAdapter.Fill opens a closed connection and
            // closes it again afterwards. CommandTimeout is in seconds.
            SqlCommand cmd = new SqlCommand(SQL, new SqlConnection(this.Repository.Database.Connection.ConnectionString));
            cmd.CommandTimeout = 360;
            cmd.Parameters.AddRange(parameters.ToArray());
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(ds);
            return ds.Tables[0];
        }

        /// <summary>
        /// 创建动态报表统计
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>报表统计</returns>
        public override ReportDynamicSumDTO CreateReportDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            // A DTO is returned even when the query yields no rows. In that case only time is set.
            ReportDynamicSumDTO reportDynamicSumDTO = new ReportDynamicSumDTO();

            DataTable dtTemp = QueryDynamicSum(conditions, whereCondition);
            if (dtTemp != null && dtTemp.Rows.Count > 0)
            {
                reportDynamicSumDTO.dt = dtTemp;
                // The summary query has no GROUP BY, so it yields a single aggregate row and row 0
                // holds all the totals.
                DataRow dr = dtTemp.Rows[0];
                List<string> columns = new List<string>();
                foreach (DataColumn c in dtTemp.Columns)
                    columns.Add(c.ColumnName.ToString());
                // total is the COUNT(1) column built in QueryDynamicSum.
                reportDynamicSumDTO.total = SIConverter.TryInt(dr["total"]);
                // The column names are passed along so every returned sum column, including each
                // qty_ section column, can be copied onto the DTO.
                this.SyncDynamicPropertyValue(reportDynamicSumDTO, dr, columns);

            }
            reportDynamicSumDTO.time = DateTime.Now;
            return reportDynamicSumDTO;
        }

        /// <summary>
        /// Builds the same procedure call and CTE as QueryDynamic. Instead of paging, it counts the
        /// filtered rows and adds the sum expressions from GetDynamicSumSqlString. The same filter
        /// is applied, so the totals match the rows the grid shows.
        /// </summary>
        private DataTable QueryDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            string currentOperId = string.Empty;
            string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty;
            bool isAreaLogin = false;
            string currentAreaNo = string.Empty;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null)
                    currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null)
                    currentBranchTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null)
                    isAreaLogin = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null)
                    currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null)
                    currentOperId = whereCondition["currentOperId"].ToString();
            }

            string procedureSqlString = GetSPSqlString();
            var parameters = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(procedureSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // No paging for totals: both positions are DBNull.
            parameters.Add(new SqlParameter("@beginPosition", DBNull.Value));
            parameters.Add(new SqlParameter("@endPosition", DBNull.Value));
            // sumFlag 1 tells the procedure this is the totals call.
            parameters.Add(new SqlParameter("@sumFlag", 1));//生成临时汇总表临时使用的掩饰计数字段

            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var specSumSql = this.GetDynamicSumSqlString(conditions, whereCondition);
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // With sections A and B, the select becomes "SELECT COUNT(1) AS total
            // ,isnull(sum(qty_A),0) as qty_A,isnull(sum(qty_B),0) as qty_B,isnull(sum(qty_OTHE),0)
            // as qty_OTHE,isnull(sum(qty_all),0) as qty_all FROM det". With no sections, only
            // total is selected.
            string SQL = string.Format("{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                procedureSqlString,
                sqlString,
                !string.IsNullOrEmpty(specSumSql) ? "," + specSumSql : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""
                );
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
                conn.Open();
            // The read runs under ReadUncommitted inside an explicit transaction. That transaction
            // is committed only after Fill has finished.
            SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(SQL, conn, trans);
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(parameters.ToArray());
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
                trans.Commit();
                return dt;
            }
            catch (Exception ex)
            {
                // The transaction is rolled back before the exception is thrown again.
                trans.Rollback();
                throw ex;
            }
            finally
            {
                // The transaction and the connection are disposed on both the success path and the
                // failure path.
                if (trans != null)
                    trans.Dispose();
                conn.Dispose();
            }
        }

        /**
         * 获取存储过程参数
         * @param conditions 查询条件
         * @param time 当查询日和系统日一样时起作用，时间取操作时间，否则取结束日的23.59.59结束
         * @return 存储过程参数
         */
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time,string currentOperId,string currentBranchNo,bool isAreaLogin,string currentAreaNo)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A date parameter is added only when its key is present and its text is non-blank
            // after trimming.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value does not convert to a date, the lower bound falls back to
                // 1900-01-01 00:00.
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempDate != null)
                    begin = tempDate.Value;
                parameters.Add(new SqlParameter("@from", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["endDate"].ToObject<DateTime?>();
                // The upper bound falls back to 9999-01-01 when the end value does not convert.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDate != null)
                {
                    // The operation time replaces the end date only when the end date is today or
                    // later and a time is supplied. Both callers in this class pass null, so they
                    // always take the else branch.
                    if (DateTime.Compare(tempDate.Value, DateTime.Now.Date) >= 0 && time != null)//结束日期是系统日
                    {
                        end = time.Value;
                    }
                    else
                    {
                        // Stretches the end date to the last second of that day. A midnight end
                        // date therefore covers the whole day, up to 23:59:59.
                        end = tempDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@to", end));
            }

            if (conditions.ContainsKey("branch_no"))
            {
                // A trailing % is appended to branch_no, as it is to sale_id and card_type, while
                // baby_sex is sent exactly as given. A branch value "01" is therefore sent as
                // "01%".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("saleId"))
            {
                parameters.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("babySex"))
            {
                parameters.Add(new SqlParameter("@baby_sex", conditions["babySex"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("card_type"))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()+"%"));
            }

            return parameters;
        }

        /// 获取存储过程语句
        protected override String GetSPSqlString()
        {
            StringBuilder sqlString = new StringBuilder();
            // Every parameter is bound by name to a same-named SQL variable. These variables must
            // exist in the command's parameter list for the batch to compile.
            sqlString.Append("execute pr_vip_newmake_num_report @from=@from,@to=@to,@branch_no=@branch_no,@sale_id=@sale_id,@baby_sex=@baby_sex,@card_type=@card_type;");
            return sqlString.ToString();
        }

        /// 获取SQL查询语句
        protected override String GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //根据所有的婴儿分段生成查询字段
            StringBuilder sqlString = new StringBuilder();
            // The baby-section list is fetched fresh on every call. Its order sets the column
            // order of the report.
            List<t_vip_baby_section_set> allBabySections = new Common.CommonAppService().GetAllBabySections();
            sqlString.Append("select cond_id,branch_no,branch_name");

            if (allBabySections != null && allBabySections.Count > 0)
            {
                foreach (t_vip_baby_section_set babySection in allBabySections)
                {
                    // A section_id of "S1" adds ",qty_S1". The id is spliced into the SQL as a
                    // column name, so it must match a column of the temp table.
                    sqlString.Append(string.Format(",qty_{0}", babySection.section_id));
                }
                // qty_OTHE and qty_all are selected only when at least one section exists. The sum
                // query follows the same rule.
                sqlString.Append(",qty_OTHE,qty_all");
            }
            sqlString.Append(" from ##RptVipBranchSummary");
            return sqlString.ToString();
        }

        /// 获取特殊统计查询语句
        /// <returns>特殊统计查询语句</returns>
        protected override String GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            StringBuilder sqlString = new StringBuilder();
            List<t_vip_baby_section_set> allBabySections = new Common.CommonAppService().GetAllBabySections();
            if (allBabySections != null && allBabySections.Count > 0)
            {
                foreach (t_vip_baby_section_set babySection in allBabySections)
                {
                    // Each section expression ends with a comma. The final qty_all expression has
                    // none, so the whole string can follow the single comma that QueryDynamicSum
                    // puts in front of it.
                    sqlString.Append(string.Format("isnull(sum(qty_{0}),0) as qty_{0},", babySection.section_id));
                }
                sqlString.Append("isnull(sum(qty_OTHE),0) as qty_OTHE,");
                sqlString.Append("isnull(sum(qty_all),0) as qty_all");
            }
            // Returns an empty string when there are no sections. QueryDynamicSum then selects
            // only total.
            return sqlString.ToString();
        }

        /// 获取统计查询语句
        protected override String GetSumSqlString()
        {
            // No fixed summary SQL is needed, because the column sums are built dynamically in
            // GetDynamicSumSqlString.
            return string.Empty;
        }

        /// 获取默认排序参数
        protected override String GetDefaultSort()
        {
            // Used when the sort argument is empty or contains any character other than letters,
            // digits and underscores.
            return "cond_id asc";
        }
    }
}
