/*
 * Builds the new-card summary report, broken down by baby age section, by running the procedure
 * pr_vip_newmake_num_reportall and then reading the global temporary table ##RptVipNewCardSummary
 * in the same SQL batch. QueryDynamic returns one sorted, filtered page of rows.
 * CreateReportDynamicSum uses QueryDynamicSum to get a row count plus per-column sums and copies
 * them into a ReportDynamicSumDTO. Both paths read the login context from whereCondition, bind the
 * procedure parameters from GetSPParams and wrap the column list from GetSqlString in a common
 * table expression named det. Column lists are rebuilt from the baby section settings on every
 * call, so page and totals match only while those settings stay the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data;


namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 新卡生成汇总表
    /// </summary>
    public class RptVipNewCardSummaryAppService : BaseReportAppService<RptVipNewCardSummaryDTO>
    {
        /// <summary>
        /// Returns one page of report rows by sending a single batch: the procedure call, then a
        /// ROW_NUMBER query over det that applies the grid filter, sort and row range.
        /// </summary>
        public override DataTable QueryDynamic(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, Dictionary<string, object> whereCondition = null, DateTime? time = null)
        {
            //初始化查询参数
            string currentOperId = string.Empty; string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty; bool isAreaLogin = false; string currentAreaNo = string.Empty;
            // Any missing or null key keeps its default, so a null or empty whereCondition leaves
            // the ids empty and isAreaLogin false.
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

            string spsql = GetSPSqlString();
            // conditions must not be null, because GetSPParams calls ContainsKey on it before any
            // check here.
            List<SqlParameter> ps = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);


            if (string.IsNullOrEmpty(spsql))
            {
                throw new ArgumentNullException("没有存储过程", EVMETOR.ESHOP5.Common.Message.ArgNull);
            }
            // 分页参数
            ps.Add(new SqlParameter("@beginPosition", beginPosition.HasValue ? beginPosition.Value.ToString() : "0"));
            // Absent bounds go to the procedure as the string "0", while the rn range below is
            // simply left out, which returns every row.
            ps.Add(new SqlParameter("@endPosition", endPosition.HasValue ? endPosition.Value.ToString() : "0"));
            // A null sumFlag marks this as the page query; QueryDynamicSum sends 1 for the totals
            // query.
            ps.Add(new SqlParameter("@sumFlag", System.DBNull.Value));

            string orsql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string defaultSort = GetDefaultSort();
            string filter = string.Empty;

            // The filter text is passed through GridFilter.Checked and later appended as an AND
            // clause inside the ret expression, so it filters before rows are numbered.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(orsql))
            {
                throw new ArgumentNullException("sql查询语句", EVMETOR.ESHOP5.Common.Message.ArgNull);
            }
            // 最终排序使用的列
            string dealSort = defaultSort;
            // A client sort column is used only if every character is a letter, digit or
            // underscore, because it is pasted into ORDER BY as text; "qty_all" passes, while
            // "qty_all;drop" falls back to the default sort.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) dealSort = sort;

            // Example: sort "qty_all", asc false, rows 1 to 20 gives ORDER BY qty_all DESC and
            // WHERE 1=1 AND rn >= 1 AND rn <= 20. With no sort, the direction is empty and the
            // default "cond_id asc" supplies it.
            string sql = string.Format(@"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                                        spsql, orsql,
                                       dealSort, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter),
                                       beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                                       endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
            // The connection is not opened here; SqlDataAdapter.Fill opens a closed connection
            // itself and closes it again afterwards.
            SqlCommand cmd = new SqlCommand(sql, new SqlConnection(Repository.Database.Connection.ConnectionString));
            // The timeout is in seconds, giving the procedure and query six minutes together.
            cmd.CommandTimeout = 360;
            cmd.Parameters.AddRange(ps.ToArray());
            DataSet dataSet = new DataSet();
            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            sda.Fill(dataSet);
            // Only the first result set the batch produces is returned.
            return dataSet.Tables[0];

        }

        /// <summary>
        /// Builds the totals for the grid footer. When the sum query returns no row, the DTO
        /// carries only its timestamp.
        /// </summary>
        public override ReportDynamicSumDTO CreateReportDynamicSum(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, Dictionary<string, object> whereCondition = null)
        {
            // 汇总数据集合
            ReportDynamicSumDTO dynamicSumDTO = new ReportDynamicSumDTO();
            // 获取汇总结果
            DataTable dtReportDynamic = QueryDynamicSum(conditions, whereCondition);
            // 存在汇总结果
            if (dtReportDynamic != null && dtReportDynamic.Rows.Count > 0)
            {
                dynamicSumDTO.dt = dtReportDynamic;
                // The sum query aggregates without GROUP BY, so it yields a single row and only
                // that row is read.
                DataRow drValue = dtReportDynamic.Rows[0];

                // Every column name of the result, including total and each qty_ column, is handed
                // to SyncDynamicPropertyValue so it can copy matching values.
                List<string> svProperty = new List<string>();
                foreach (DataColumn item in dtReportDynamic.Columns)
                    svProperty.Add(item.ColumnName.ToString());
                // total comes from COUNT(1) over det after the filter, i.e. the number of rows the
                // page query can return.
                dynamicSumDTO.total = SIConverter.TryInt(drValue["total"]);
                //同步属性值
                SyncDynamicPropertyValue(dynamicSumDTO, drValue, svProperty);
            }
            dynamicSumDTO.time = DateTime.Now;
            return dynamicSumDTO;

        }

        /// <summary>
        /// Runs the same procedure and det expression as QueryDynamic, but returns one aggregate
        /// row instead of a page.
        /// </summary>
        private DataTable QueryDynamicSum(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, Dictionary<string, object> whereCondition = null)
        {
            //初始化查询参数
            string currentOperId = string.Empty; string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty; bool isAreaLogin = false; string currentAreaNo = string.Empty;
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
            string spsql = GetSPSqlString();
            List<SqlParameter> ps = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            if (string.IsNullOrEmpty(spsql))
            {
                throw new ArgumentNullException("没有存储过程", EVMETOR.ESHOP5.Common.Message.ArgNull);
            }
            ps.Add(new SqlParameter("@beginPosition", DBNull.Value));
            ps.Add(new SqlParameter("@endPosition", DBNull.Value));
            // sumFlag 1 with null positions marks this call as the totals query.
            ps.Add(new SqlParameter("@sumFlag", 1));

            string orsql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Empty when no baby sections are configured, in which case only the row count is
            // selected.
            string ssumsql = GetDynamicSumSqlString(conditions, whereCondition);
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());// 特殊过滤条件
            if (string.IsNullOrEmpty(orsql))
            {
                throw new ArgumentNullException("sql查询语句", EVMETOR.ESHOP5.Common.Message.ArgNull);
            }
            // Example with sections A and B: SELECT COUNT(1) AS total ,isnull(sum(qty_A),0) as
            // qty_A,isnull(sum(qty_B),0) as qty_B,isnull(sum(qty_OTHE),0) as
            // qty_OTHE,isnull(sum(qty_all),0) as qty_all FROM det WHERE 1=1.
            string sql = string.Format(@"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                               spsql, orsql, string.IsNullOrEmpty(ssumsql) ? "" : "," + ssumsql,
                               string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter));

            #region 获取总条数

            // Unlike the page query, this path opens its own connection, because BeginTransaction
            // needs an open connection.
            SqlConnection sysconnection = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (sysconnection.State != ConnectionState.Open)
            {
                sysconnection.Open();
            }
            // Read-uncommitted lets the count and sums read rows without waiting for locks held by
            // other transactions, at the cost of possibly seeing uncommitted data.
            SqlTransaction transaction = sysconnection.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(sql, sysconnection, transaction);
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(ps.ToArray());
                DataTable dataTable = new DataTable();
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dataTable);

                transaction.Commit();
                return dataTable;
            }
            catch (Exception ex)
            {
                // On any failure the transaction is rolled back and the exception is passed on to
                // the caller.
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                // The transaction and connection are disposed on both success and failure, so no
                // connection stays open.
                if (transaction != null) transaction.Dispose();
                sysconnection.Dispose();
            }
            #endregion

        }

        /// <summary>
        /// Turns the report conditions into the six parameters the procedure call names. Branch,
        /// sale id and card type become prefix patterns, and any condition not given is sent as
        /// DBNull.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            // A date key counts only when its trimmed text is non-empty; a value that still
            // converts to null falls back to a far-past lower bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDt = beginDate.Value;
                ps.Add(new SqlParameter("@from", beginDt));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDt = new DateTime(9999, 1, 1, 0, 0, 0);
                // Both callers in this class pass a null time, so an end date here always takes
                // the end-of-day branch.
                if (endDate.HasValue)
                {
                    // 如果参数结束日期 >= 服务器系统日期
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        //设置时间为服务器时间 
                        endDt = time.Value;
                    }
                    else
                    {
                        // Widens a midnight end date to 23:59:59 of that day, so records made
                        // during the last day are included.
                        endDt = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                ps.Add(new SqlParameter("@to", endDt));

            }

            if (conditions.ContainsKey("branch_no"))
            {
                // The trailing % turns the branch number into a prefix pattern, e.g. "01" becomes
                // "01%".
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("saleId"))
            {
                ps.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("babySex"))
            {
                // Baby sex is passed without a wildcard, unlike the other text conditions.
                ps.Add(new SqlParameter("@baby_sex", conditions["babySex"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_type"))
            {
                ps.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // The procedure call names all six parameters, so each one not set above is added as
            // DBNull; without this the command would fail on an undeclared variable.
            foreach (string name in new[] { "@from", "@to", "@branch_no", "@sale_id", "@baby_sex", "@card_type" })
                if (!ps.Exists(p => p.ParameterName == name)) ps.Add(new SqlParameter(name, DBNull.Value));
            return ps;
        }

        protected override string GetSPSqlString()
        {
            StringBuilder sql = new StringBuilder();
            // The parameter names here must stay in step with the six names GetSPParams
            // guarantees.
            sql.Append("execute pr_vip_newmake_num_reportall @from=@from,@to=@to,@branch_no=@branch_no,@sale_id=@sale_id,@baby_sex=@baby_sex,@card_type=@card_type;");
            return sql.ToString();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            // Baby sections are loaded afresh on each call, and each one adds a qty_ column named
            // after its section_id.
            List<t_vip_baby_section_set> sections = new EVMETOR.ESHOP5.Application.Common.CommonAppService().GetAllBabySections();
            sql.Append("select cond_id");
            if (sections != null && sections.Count > 0)
            {
                foreach (var qtem in sections)
                {
                    sql.Append(string.Format(",qty_{0}", qtem.section_id));
                }
                // qty_OTHE and qty_all are added only when at least one section exists. Example
                // with sections A and B: select cond_id,qty_A,qty_B,qty_OTHE,qty_all from
                // ##RptVipNewCardSummary.
                sql.Append(",qty_OTHE,qty_all");
            }
            // This query reads the global temporary table, so it depends on the procedure call
            // running before it in the same batch.
            sql.Append(" from ##RptVipNewCardSummary");
            return sql.ToString();
        }

        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition = null)
        {
            StringBuilder sql = new StringBuilder();
            // Sections are reloaded here, independently of GetSqlString, so both column lists
            // follow the same settings only if they do not change between calls.
            List<t_vip_baby_section_set> sections = new EVMETOR.ESHOP5.Application.Common.CommonAppService().GetAllBabySections();
            if (sections != null && sections.Count > 0)
            {
                foreach (var qtem in sections)
                {
                    // isnull turns the sum over an empty set into 0, so a filter that matches
                    // nothing still yields zeros rather than nulls.
                    sql.Append(string.Format("isnull(sum(qty_{0}),0) as qty_{0},", qtem.section_id));
                }
                sql.Append("isnull(sum(qty_OTHE),0) as qty_OTHE,");
                sql.Append("isnull(sum(qty_all),0) as qty_all");
            }
            // With no sections configured the result is empty, and QueryDynamicSum then selects
            // only the row count.
            return sql.ToString();
        }

        protected override string GetSumSqlString()
        {
            // Returns an empty string; totals for this report are built by GetDynamicSumSqlString.
            return string.Empty;
        }

        /// <summary>
        /// 获取系统默认排序列（用于ExtGrid中开启数据本地排序功能，防止列标题重名）
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The direction is part of the string, so with no client sort the ORDER BY reads
            // cond_id asc.
            return "cond_id asc";
        }
    }
}
