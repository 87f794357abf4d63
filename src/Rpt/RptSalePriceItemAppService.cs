/*
 * Builds and runs a price-band sales report on SQL Server by filling in the hooks of the base
 * report service. Query and CreateReportSum both start the same way: they get the EXEC text from
 * GetSPSqlString and its parameters from GetSPParams, then add the paging and @sumFlag parameters
 * themselves. Each then puts that EXEC in front of a CTE over ##RptSalePriceAnalysis, so the
 * procedure runs before the read in one batch. Query sorts and pages the rows and maps them to
 * DTOs through the repository context. CreateReportSum counts and sums the same rows on its own
 * connection inside a read-uncommitted transaction.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品价格带
    /// </summary>
    public class RptSalePriceItemAppService : BaseReportAppService<RptSalePriceItemDTO>
    {
        /// <summary>
        /// Supplies the body of the det CTE. The ## prefix marks a SQL Server global temporary
        /// table. The condition and login arguments are ignored here, because filtering reaches the
        /// procedure through its parameters instead.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string field = @"
                select col_split, sale_amt, sale_qty, avg_profit_amt, sale_amt_rate, sale_qty_rate, avg_profit_amt_rate, profit_rate, flow_id , kb_sale_amt ,item_count from ##RptSalePriceAnalysis  
                ";
            return field;
        }

        /// <summary>
        /// 默认排序字段、前端未指定排序方式
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Query also falls back to this column when the requested sort fails its identifier
            // check.
            return "flow_id";
        }

        /// <summary>
        /// 定义合计字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // CreateReportSum inserts this after COUNT(1) with a leading comma. Only the amount,
            // quantity and count columns are summed; the rate columns and profit_rate are left
            // out.
            string field = " sum(sale_amt)sale_amt, sum(sale_qty)sale_qty, sum(avg_profit_amt)avg_profit_amt, sum(kb_sale_amt)kb_sale_amt,sum(item_count)item_count ";
            return field;
        }

        /// <summary>
        /// 定义计算报表存储过程
        /// </summary>
        /// <returns></returns>
        protected override string GetSPSqlString()
        {
            // This text holds twelve @ placeholders. GetSPParams supplies nine of them, and each
            // caller adds @sumFlag, @beginPosition and @endPosition. A name missing from either
            // side makes the batch fail.
            string field = " Exec pr_rpt_item_prcspt_analyse 'rpt_item',@branch_area,@branch_no,@oper_id,@dt_begin,@dt_end,@split_saleprice,@item_clsno,@item_brand,@item_no,@sumFlag,@beginPosition,@endPosition ";
            return field;
        }

        /// <summary>
        /// 定义执行sp参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // These defaults stand in for an absent or blank date, so the range stays open at that
            // end.
            DateTime BeginDate = new DateTime(1900, 01, 01, 0, 0, 0);
            DateTime EndDate = new DateTime(9999, 01, 01, 0, 0, 0);

            DateTime? dt = null;
            //起始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    BeginDate = dt.Value;
            }
            parameters.Add(new SqlParameter("@dt_begin", BeginDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // An end date of today or later, with time given, uses that moment; any other
                    // end date becomes 23:59:59 of that day. Both callers pass null for time, so
                    // they always get the second branch. The value is formatted as yyyy-MM-dd, so
                    // only the date part is sent.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        EndDate = time.Value;
                    else
                        EndDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            parameters.Add(new SqlParameter("@dt_end", EndDate.ToString("yyyy-MM-dd")));

            // Each text filter is trimmed and gets a trailing %, the LIKE wildcard; for example, "
            // 01 " becomes "01%". An absent or blank filter is sent as DBNull.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))  //门店查询
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_no", DBNull.Value));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_clsno", DBNull.Value));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_brand", DBNull.Value));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_no", DBNull.Value));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_area", DBNull.Value));
            }
            parameters.Add(new SqlParameter("@oper_id", currentOperId));
            // This key is read without a ContainsKey check, so a request that lacks
            // split_saleprice throws KeyNotFoundException.
            parameters.Add(new SqlParameter("@split_saleprice", conditions["split_saleprice"].ToObject<decimal?>()));

            return parameters;
        }


        /// <summary>
        /// 统计报表
        /// </summary>
        /// <param name="conditions">查询参数</param>
        /// <param name="currentOperId">当前操作人</param>
        /// <param name="currentBranchNo">当前门店编号</param>
        /// <param name="currentBranchTradeType">当前门店类型 0:直营 1:加盟</param>
        /// <param name="isAreaLogin">是否根据区域查询：'RPTForCompany'</param>
        /// <param name="currentAreaNo">当前区域：'banchAreaBelongTo'</param> 
        /// <param name="time">当前时间</param>
        /// <returns></returns>
        public override List<RptSalePriceItemDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The time argument is not passed on; GetSPParams receives null here.
            string spSql = GetSPSqlString();
            List<SqlParameter> spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            if (string.IsNullOrEmpty(spSql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            // Positions are sent as strings, and a missing one becomes "0". A DBNull @sumFlag
            // marks a detail run, while CreateReportSum sends 1.
            spParams.Add(new SqlParameter("@beginPosition", beginPosition.HasValue ? beginPosition.Value.ToString() : "0"));
            spParams.Add(new SqlParameter("@endPosition", endPosition.HasValue ? endPosition.Value.ToString() : "0"));
            spParams.Add(new SqlParameter("@sumFlag", DBNull.Value));

            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> parameters = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();

            string filter = string.Empty;
            // The raw filter text goes through GridFilter.Checked, and its result is later
            // appended as an AND clause.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string _sort = defaultSort;
            // The sort name is placed straight into ORDER BY, so it is used only if every
            // character is a letter, digit or underscore. Otherwise flow_id is used. A direction
            // is written only when sort is non-empty, even if the default column replaced it.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                _sort = sort;
            // With beginPosition 1 and endPosition 20 the outer filter reads " AND rn >= 1 AND rn
            // <= 20", which returns rows 1 to 20 of the ordering. The procedure also receives
            // those same positions.
            string str_sql = string.Format(@"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                spSql,
                sql,
                _sort,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
            // Only spParams are bound to this batch. Result columns map onto DTO properties by
            // name, and ToList runs the query.
            var dbRaw = Repository.Database.SqlQuery<RptSalePriceItemDTO>(str_sql, spParams.ToArray());
            var list = dbRaw.ToList();
            return list;
        }

        public override ReportSumDTO<RptSalePriceItemDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var reportSum = new ReportSumDTO<RptSalePriceItemDTO>();
            string spSql = GetSPSqlString();
            List<SqlParameter> spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            if (string.IsNullOrEmpty(spSql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            // Null positions plus @sumFlag 1 ask the procedure for the whole set, with no paging.
            spParams.Add(new SqlParameter("@beginPosition", DBNull.Value));
            spParams.Add(new SqlParameter("@endPosition", DBNull.Value));
            spParams.Add(new SqlParameter("@sumFlag", 1));

            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumField = GetSumSqlString();

            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // With no filter, this produces "EXEC ...; WITH det AS(select ...) SELECT COUNT(1) AS
            // total , sum(sale_amt)sale_amt, ... FROM det WHERE 1=1".
            string script = string.Format(@"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}"
                , spSql
                , sql
                , !string.IsNullOrEmpty(sumField) ? "," + sumField : ""
                , !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            // This opens a separate connection from the context's connection string, so this
            // command runs outside the repository's own connection.
            SqlConnection cn = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (cn.State != ConnectionState.Open)
            {
                cn.Open();
            }

            // Read-uncommitted lets the read avoid waiting on locks held by other transactions, at
            // the cost of possibly seeing uncommitted rows.
            SqlTransaction trans = cn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand command = new SqlCommand(script, cn, trans);
                // The timeout is 600 seconds, because the procedure runs inside this same command.
                command.CommandTimeout = 600;
                command.Parameters.AddRange(spParams.ToArray());
                DataTable dt = new DataTable();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dt);

                // The aggregate select yields one row, and only that row is read. If no row comes
                // back, total and row keep their default values.
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    //数据总数
                    reportSum.total = dt.Rows[0]["total"].TryInt();
                    // Copies the row's columns into reportSum.row, and level 0 marks that row as
                    // the grand total.
                    base.SyncPropertyValue(reportSum.row, dr);
                    reportSum.row.level = 0;
                }

                // The time stamp is set only after a successful commit.
                trans.Commit();
                reportSum.time = DateTime.Now;
            }
            catch (Exception e)
            {
                // Rolls back, then rethrows so the caller sees the failure.
                trans.Rollback();
                throw e;
            }
            finally
            {
                // Runs on both success and failure, so the transaction and the connection are
                // released either way.
                if (trans != null)
                    trans.Dispose();
                cn.Dispose();
            }
            return reportSum;
        }

    }
}
