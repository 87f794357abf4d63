/*
 * Produces a VIP consumption report broken down by section, drawing rows from a stored procedure
 * and a global temporary table. Query and QuerySum each send one batch that first executes
 * pr_vip_stru_cons_analysis and then selects from ##RptVipStructuralCousume_Analysiss through the
 * SQL in GetSqlString. GetParams turns the request conditions into the four parameters named in
 * that batch, so the names in GetProcSqlString and GetParams must stay in step. Query returns rows
 * for one page, or every row when both bounds are null. QuerySum returns a row count plus column
 * totals. The two Export methods fetch every row, recompute the totals in memory, append them as a
 * last row and write an Excel file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Newtonsoft.Json.Linq;
using System.Web;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 总部-门店VIP消费构成分析应用服务
    /// 菜单地址: Vip/Report/RptVipStructuralAnalysisQueryCousume/Index
    /// </summary>
    public class RptVipStructuralAnalysisQueryCousumeAppService : BaseReportAppService<RptVipStructuralAnalysisQueryCousumeDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptVipStructuralAnalysisQueryCousumeAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// 获取SP proc
        /// </summary>
        protected virtual string GetProcSqlString()
        {
            StringBuilder procSql = new StringBuilder();
            // The parameter names here must match exactly those GetParams creates. The exec goes
            // in the same batch, ahead of the select that reads the global temp table.
            procSql.Append("execute pr_vip_stru_cons_analysis @from=@from,@to=@to,@baby_age=@baby_age,@baby_endage=@baby_endage;");
            return procSql.ToString();
        }

        /// <summary>
        /// 查询
        /// </summary>
        public override List<RptVipStructuralAnalysisQueryCousumeDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The row source must be non-empty. The check below throws before any SQL runs if it
            // is not.
            string sql = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procSql = this.GetProcSqlString();
            // time is passed on so GetParams can cap @to at that moment when the end date is today
            // or later.
            List<SqlParameter> parameters = this.GetParams(conditions, time);
            string defaultSort = this.GetDefaultSort();
            string filter = string.Empty;
            // The grid filter is optional. When present it is appended as an extra AND clause
            // inside the numbered CTE.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);

            int position = beginPosition != null && endPosition != null ? (int)beginPosition : -1;
            int records = beginPosition != null && endPosition != null ? (int)endPosition - (int)beginPosition + 1 : -1;
            string querySort = defaultSort;
            // A caller's sort is only used if every character is a letter, digit or underscore,
            // because it is pasted straight into ORDER BY. "vip_consume_amt" is accepted, while
            // anything containing a space, comma or semicolon falls back to the default
            // "section_id asc".
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                querySort = sort;

            // One batch turns ARITHABORT on, runs the proc, wraps the temp-table select as det,
            // and numbers the filtered rows as rn in ret. It then keeps rn within the inclusive
            // bounds. The filter is applied before numbering, so rn counts only matching rows. For
            // example, bounds 21 and 40 return the 21st to 40th matching rows. Null bounds add no
            // condition and return everything, which is how Export uses it. With an empty sort no
            // ASC/DESC is added, since the default already carries its direction.
            string querySql = string.Format(@"set ARITHABORT ON; {0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ",
                procSql,
                sql,
                querySort,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition != null ? string.Format(" AND rn >= {0}", (int)beginPosition) : "",
                endPosition != null ? string.Format(" AND rn <= {0}", (int)endPosition) : ""
                );

            // The query runs inside a read-uncommitted transaction on the context's own
            // connection. The proc call and the select therefore share that connection and
            // isolation level.
            DbContextTransaction tran = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                DbRawSqlQuery<RptVipStructuralAnalysisQueryCousumeDTO> query = this.Repository.Database.SqlQuery<RptVipStructuralAnalysisQueryCousumeDTO>(querySql, parameters.ToArray());
                // ToList forces the query to run and materialise while the transaction is still
                // open. Columns are mapped to DTO properties by name.
                List<RptVipStructuralAnalysisQueryCousumeDTO> resultList = query.ToList<RptVipStructuralAnalysisQueryCousumeDTO>();
                tran.Commit();
                return resultList;
            }
            catch (Exception e)
            {
                // On any failure the transaction is rolled back and the exception passes to the
                // caller. Export catches it and turns it into an error message.
                tran.Rollback();
                throw e;
            }
            finally
            {
                // Disposal runs on every path, after Commit or Rollback has already been called.
                if (tran != null)
                    tran.Dispose();
            }
        }

        /// <summary>
        /// 创建计算合计项对象
        /// </summary>
        public override ReportSumDTO<RptVipStructuralAnalysisQueryCousumeDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only a timestamp is set here. Export later passes this time back into Query and
            // GetParams, so an end date of today or later is cut off at this moment rather than at
            // the current time of the export.
            return new ReportSumDTO<RptVipStructuralAnalysisQueryCousumeDTO> { time = DateTime.Now };
        }

        /// <summary>
        /// 计算合计项对象
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Builds the same row source and proc call as Query. Because @to comes from GetParams
            // with a null time, an end date of today always extends to 23:59:59.
            string sql = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procSql = this.GetProcSqlString();
            string sumSql = this.GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            List<SqlParameter> parameters = this.GetParams(conditions, null);
            if (string.IsNullOrEmpty(sql))
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);

            // Returns a single row: the count of rows passing the filter, named total, followed by
            // the aggregates from GetSumSqlString. Those aggregates refer to the aliased column
            // names inside det.
            string querySql = string.Format(@"set ARITHABORT ON; {0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ",
                procSql,
                sql,
                !string.IsNullOrEmpty(sumSql) ? ("," + sumSql) : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""
                );

            // A plain ADO.NET connection is opened from the context's connection string rather
            // than reusing the context's connection. The proc therefore runs again in this
            // separate session before the totals are read.
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            SqlTransaction tran = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand command = new SqlCommand(querySql, conn, tran);
                // The timeout is 360 seconds. The batch includes the proc run as well as the
                // aggregation.
                command.CommandTimeout = 360;//设置超时时间
                command.Parameters.AddRange(parameters.ToArray());
                DataTable resultTable = new DataTable();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                // Fill executes the batch and loads the result set into the table before the
                // commit.
                adapter.Fill(resultTable);
                tran.Commit();
                return resultTable;
            }
            catch (Exception e)
            {
                tran.Rollback();
                throw e;
            }
            finally
            {
                if (tran != null)
                    tran.Dispose();
            }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The aliases rename the temp-table columns to the DTO property names. SqlQuery maps
            // by these names, and GetSumSqlString and the sort both use them, so renaming an alias
            // breaks all three.
            string sql = @"select 
                            cond_id as section_id,
                            cond_name as section_name,
                            vip_num as vip_count,
                            sale_cust_num as vip_consume_count,
                            sale_amt as vip_consume_amt,
                            cust_sheet_num as consume_count,
                            ret_sale_amt as ret_amt,
                            ret_sale_num as ret_count,
                            cust_sheet_price as price,
                            cust_avg_price as avg_price,
                            branch_num as branch_count
                        from ##RptVipStructuralCousume_Analysiss";
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Only the six additive measures are summed; price, avg_price and branch_count get no
            // total. Each SUM names a det alias, so it must match GetSqlString.
            string sql = @"SUM(vip_count) AS vip_count,
                    SUM(vip_consume_count) AS vip_consume_count,
                    SUM(vip_consume_amt) AS vip_consume_amt,
                    SUM(consume_count) AS consume_count,
                    SUM(ret_amt) AS ret_amt,
                    SUM(ret_count) AS ret_count";

            return sql;
        }
        protected override string GetDefaultSort()
        {
            // This is used whenever the requested sort is empty or fails the character check in
            // Query.
            return "section_id asc";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Always returns exactly four parameters, @from, @to, @baby_age and @baby_endage,
            // whatever conditions arrive.
            List<SqlParameter> sps = new List<SqlParameter>();
            DateTime? date;
            // A missing or blank beginDate, or one that converts to null, becomes 1900-01-01
            // 00:00:00, so the range is open at the start.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                    from = (DateTime)date;
                sps.Add(new SqlParameter("@from", from));
            }
            else
            {
                sps.Add(new SqlParameter("@from", new DateTime(1900, 1, 1, 0, 0, 0)));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                date = conditions["endDate"].ToObject<DateTime?>();
                DateTime to = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    // An end date of today or later, when a time is supplied, uses that exact time
                    // as the end. Any other end date is stretched to 23:59:59 of the same day, so
                    // the whole day is included. Without a time, even today runs to 23:59:59.
                    if (DateTime.Compare((DateTime)date, DateTime.Now.Date) >= 0 && time != null)
                        to = (DateTime)time;
                    else
                        to = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sps.Add(new SqlParameter("@to", to));
            }
            else
            {
                // A missing or blank endDate becomes 1 January 9999, leaving the range open at the
                // end.
                sps.Add(new SqlParameter("@to", new DateTime(9999, 1, 1, 0, 0, 0)));
            }

            if (conditions.ContainsKey("sectionBegin") && !string.IsNullOrEmpty(conditions["sectionBegin"].ToObject<string>().Trim()))
            {
                // sectionBegin is passed as a trimmed string, not a number. A missing or blank
                // value is sent as an empty string rather than DBNull.
                sps.Add(new SqlParameter("@baby_age", conditions["sectionBegin"].ToObject<string>().Trim()));
            }
            else
            {
                sps.Add(new SqlParameter("@baby_age", string.Empty));
            }

            if (conditions.ContainsKey("sectionEnd") && !string.IsNullOrEmpty(conditions["sectionEnd"].ToObject<string>().Trim()))
            {
                // sectionEnd follows the same rule as sectionBegin, feeding @baby_endage.
                sps.Add(new SqlParameter("@baby_endage", conditions["sectionEnd"].ToObject<string>().Trim()));
            }
            else
            {
                sps.Add(new SqlParameter("@baby_endage", string.Empty));
            }
          
            return sps;
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        public override bool Export(string sort, bool asc
            , ReportSumDTO<RptVipStructuralAnalysisQueryCousumeDTO> sum, List<ExcelColumn> columns
            , Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo
            , ref string filePath, ref string error)
        {
            try
            {
                // The time stamped by CreateReportSum is reused so the export uses the same @to
                // cutoff. With no sum, time stays null and today's end date runs to 23:59:59.
                DateTime? time = null;
                if (sum != null)
                    time = sum.time;
                // Both bounds are null, so Query skips paging and returns every row in the
                // requested order.
                List<RptVipStructuralAnalysisQueryCousumeDTO> datas = this.Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                // An empty result is reported through error and false rather than producing an
                // empty file.
                if (datas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                //处理导出数据
                HandleExportDatas(datas);
                //处理导出的合计项数据
                if (sum != null && sum.row != null)
                {
                    // Totals are rebuilt from the fetched rows. The incoming sum.row only decides
                    // whether a totals row is exported, and its values are replaced. The three
                    // ratio fields keep their default of zero in the totals row.
                    RptVipStructuralAnalysisQueryCousumeDTO sums = new RptVipStructuralAnalysisQueryCousumeDTO();
                    foreach (var data in datas)
                    {
                        sums.vip_count += data.vip_count;
                        sums.vip_consume_count += data.vip_consume_count;
                        sums.vip_consume_amt += data.vip_consume_amt;
                        sums.consume_count += data.consume_count;
                        sums.ret_amt += data.ret_amt;
                        sums.ret_count += data.ret_count;
                    }
                    // The caller's sum object is changed in place, so after the call it holds the
                    // recomputed totals.
                    sum.row = sums;
                    //导出excel处理
                    HandleExportSumDatas(sum.row);
                    //合计项添加到导出集中
                    datas.Add(sum.row);
                }
                //字段格式化器
                var columnFormatterDic = CreateExcelColumnFormatterDic();
                //字段样式
                var columnStyleDic = CreateExcelColumnStyleDic();
                //字段
                var t_columns = columns.OrderBy(e => e.orderIndex).ToList();

                // Columns are written in orderIndex order, with the totals row, if any, as the
                // last data row.
                filePath = this.createExcel(datas, t_columns, columnFormatterDic, columnStyleDic, conditions);
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including one rethrown by Query, is reported as a message with
                // false rather than propagated.
                error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        public override bool Export(ReportSumDTO<RptVipStructuralAnalysisQueryCousumeDTO> sum, List<ExcelColumn> columns
            , Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo
            , ref string filePath, ref string error)
        {
            try
            {
                // This overload takes no sort and works like the sorted one. The same time stamp
                // sets the @to cutoff.
                DateTime? time = null;
                if (sum != null)
                    time = sum.time;
                // With a null sort, Query uses the default "section_id asc" and ignores the asc
                // flag passed here.
                List<RptVipStructuralAnalysisQueryCousumeDTO> datas = this.Query(null, null, null, true, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                // An empty result gives the same error message and false, and no file is written.
                if (datas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                //处理导出数据
                HandleExportDatas(datas);
                //处理导出的合计项数据
                if (sum != null && sum.row != null)
                {
                    // As in the sorted overload, totals are summed from the exported rows over the
                    // six additive fields only. The incoming row's values are discarded.
                    RptVipStructuralAnalysisQueryCousumeDTO sums = new RptVipStructuralAnalysisQueryCousumeDTO();
                    foreach (var data in datas)
                    {
                        sums.vip_count += data.vip_count;
                        sums.vip_consume_count += data.vip_consume_count;
                        sums.vip_consume_amt += data.vip_consume_amt;
                        sums.consume_count += data.consume_count;
                        sums.ret_amt += data.ret_amt;
                        sums.ret_count += data.ret_count;
                    }
                    sum.row = sums;
                    //导出excel处理
                    HandleExportSumDatas(sum.row);
                    //合计项添加到导出集中
                    datas.Add(sum.row);
                }
                //字段格式化器
                var columnFormatterDic = CreateExcelColumnFormatterDic();
                //字段样式
                var columnStyleDic = CreateExcelColumnStyleDic();
                //字段
                var t_columns = columns.OrderBy(e => e.orderIndex).ToList();

                // filePath is set only on success. On failure it keeps whatever value the caller
                // passed in.
                filePath = this.createExcel(datas, t_columns, columnFormatterDic, columnStyleDic, conditions);
                return true;
            }
            catch (Exception e)
            {
                // The exception message goes to the caller through error, and false is returned
                // instead of throwing.
                error = e.Message;
                return false;
            }
        }

    }

    /// <summary>
    /// 总部-门店VIP消费构成分析DTO
    /// </summary>
    public class RptVipStructuralAnalysisQueryCousumeDTO:BaseReportDTO
    {
        /// <summary>
        /// 区间id
        /// </summary>
        public string section_id { get; set; }

        /// <summary>
        /// 区间dscp
        /// </summary>
        public string section_name { get; set; }

        /// <summary>
        /// 会员数
        /// </summary>
        public decimal vip_count { get; set; }

        /// <summary>
        /// 消费会员数
        /// </summary>
        public decimal vip_consume_count { get; set; }

        /// <summary>
        /// 会员消费金额
        /// </summary>
        public decimal vip_consume_amt { get; set; }

        /// <summary>
        /// 消费单数
        /// </summary>
        public decimal consume_count { get; set; }

        /// <summary>
        /// 退货消费金额
        /// </summary>
        public decimal ret_amt { get; set; }

        /// <summary>
        /// 退货单数
        /// </summary>
        public decimal ret_count { get; set; }

        /// <summary>
        /// 客单价
        /// </summary>
        public decimal price { get; set; }

        /// <summary>
        /// 会员消费均价
        /// </summary>
        public decimal avg_price { get; set; }

        /// <summary>
        /// 有消费门店数
        /// </summary>
        public decimal branch_count { get; set; }
       
    }
}
