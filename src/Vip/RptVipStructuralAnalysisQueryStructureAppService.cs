/*
 * Runs a VIP structure report against SQL Server and exports it to Excel. Query builds one batch
 * that executes a stored procedure with the six parameters from GetParams, reads a global
 * temporary table through the column list in GetSqlString, numbers the rows by the chosen or
 * default sort, applies an optional grid filter and page bounds, and then fills per-row
 * percentages. Both Export overloads call Query without paging, rebuild a totals row from the
 * fetched rows when the caller supplied one, and pass everything to the base class's Excel writer.
 * The time stored by CreateReportSum flows back through Export into Query, where it caps the end
 * date.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.Text;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{

    /// <summary>
    /// Report service whose rows are RptVipStructuralAnalysisQueryStructureDTO; it overrides the
    /// base report hooks for SQL text, sums, default sort, parameters, query and export.
    /// </summary>
    public class RptVipStructuralAnalysisQueryStructureAppService : BaseReportAppService<RptVipStructuralAnalysisQueryStructureDTO>
    {
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// Each instance creates its own VipSettingService for the _sysVipSet field.
        /// </summary>
        public RptVipStructuralAnalysisQueryStructureAppService()
        {
            this._sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 获取过程调用sql段
        /// </summary>
        /// <returns></returns>
        protected virtual string GetProcSqlString()
        {
            StringBuilder sb = new StringBuilder();
            // The parameter names here must match the six names GetParams adds; GetParams adds
            // every one of them on every path, using a default when a condition is missing, so the
            // call never lacks an argument.
            sb.Append(@"execute pr_vip_structure_report_detail @from=@from,@to=@to,@branch_no=@branch_no,@sale_id=@sale_id,@baby_age=@baby_age,@baby_endage=@baby_endage;");
            return sb.ToString();
        }

        /// <summary>
        /// 查询增强版
        /// </summary>
        /// <param name="beginPosition"></param>
        /// <param name="endPosition"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public override List<RptVipStructuralAnalysisQueryStructureDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The SQL pieces are gathered before validation; an empty column query is rejected
            // below with ArgumentNullException before anything reaches the database.
            string strSql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procSql = GetProcSqlString();
            List<SqlParameter> sqlParams = GetParams(conditions, time);

            string defaultSort = GetDefaultSort();

            string filter = string.Empty;
            // The grid filter text goes through GridFilter.Checked and is later added verbatim as
            // an AND clause inside the numbered CTE, so row numbers count only rows that pass the
            // filter.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(strSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // A caller sort that contains anything other than letters, digits, underscore, dot,
            // square brackets, whitespace or commas is dropped, and the default sort is used in
            // its place.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[A-Za-z0-9_\.\[\]\s,]+$")) sort = null;
            int lo = (beginPosition != null && endPosition != null) ? beginPosition.Value : -1;
            int hi = (beginPosition != null && endPosition != null) ? endPosition.Value - beginPosition.Value + 1 : -1;
            // When no caller sort survives, the direction slot in the format below stays empty,
            // which is why GetDefaultSort carries its own "asc"; with a caller sort, ASC or DESC
            // is appended according to asc.
            string sortColomn = defaultSort;
            if (!string.IsNullOrEmpty(sort)) sortColomn = sort;
            // The batch runs the procedure first and then reads the temporary table, so the SELECT
            // sees whatever the procedure left there. Each page bound is applied on its own:
            // beginPosition 21 and endPosition 40 keep rows with rn 21 through 40, and two nulls
            // (as Export passes) return every row.
            string sql = string.Format("set ARITHABORT ON; {0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ",
                                       procSql, strSql, sortColomn, (!string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : ""), (!string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""),
                                       (beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : ""),
               (endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : "")
                                       );
            // The read runs inside a read-uncommitted transaction on the repository's own
            // connection; it is committed once the rows are materialised with ToList and rolled
            // back before the exception is rethrown.
            System.Data.Entity.DbContextTransaction tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try

            {
                var list = this.Repository.Database.SqlQuery<RptVipStructuralAnalysisQueryStructureDTO>(sql, sqlParams.ToArray()).ToList();
                tran.Commit();
                // Percentages are filled only after the commit, in memory, on the rows just read.
                AfterQuery(list);
                return list;

            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw ex;
            }
            finally
            {
                if (tran != null) tran.Dispose();
            }

        }

        /// <summary>
        /// Fills the six percentage fields of each row by dividing the matching count by vip_count;
        /// a null or empty list is left as is.
        /// </summary>
        private void AfterQuery(List<RptVipStructuralAnalysisQueryStructureDTO> ret)
        {
            if (ret!=null&&ret.Count>0)
            {
                foreach (var item in ret)
                {
                    // Rows with vip_count of zero are skipped, so their percentage fields keep
                    // whatever the DTO held after mapping and no division by zero occurs.
                    if (item.vip_count!=0)
                    {
                        // Each ratio uses that row's own total: for example, active, tier-one to
                        // tier-four active and new-consuming counts are all divided by the same
                        // vip_count.
                        item.vip_active_percent = item.vip_active_count / item.vip_count;
                        item.vip_active_first_percent = item.vip_active_first_count / item.vip_count;
                        item.vip_active_second_percent = item.vip_active_second_count / item.vip_count;
                        item.vip_active_third_percent = item.vip_active_third_count / item.vip_count;
                        item.vip_active_forth_percent = item.vip_active_forth_count / item.vip_count;
                        item.new_vip_consume_percent = item.new_vip_consume_count / item.vip_count;
                    }
                    
                }
            }
        }

        /// <summary>
        /// 合计
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        public override ReportSumDTO<RptVipStructuralAnalysisQueryStructureDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only the snapshot time is set here; row stays unset, so the totals block in Export
            // runs only if a caller fills row itself, and this time is what Export later passes
            // into Query to cap the end date.
            ReportSumDTO<RptVipStructuralAnalysisQueryStructureDTO> ret = new ReportSumDTO<RptVipStructuralAnalysisQueryStructureDTO>() { time = DateTime.Now, };
            return ret;
        }

        /// <summary>
        /// Builds and runs a single-row summary: COUNT(1) as total plus the sums from
        /// GetSumSqlString, over the same procedure output and the same grid filter as Query.
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string strSql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procSql = GetProcSqlString();
            string sumSqlString = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            List<SqlParameter> sqlParams = GetParams(conditions, null);
            if (string.IsNullOrEmpty(strSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // The sum expressions name the aliased columns (vip_count and the rest) produced by
            // the det CTE, not the raw table columns, so they only work while GetSqlString keeps
            // those aliases.
            string sql = string.Format("set ARITHABORT ON; {0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ",
                                      procSql, strSql, (!string.IsNullOrEmpty(sumSqlString) ? ("," + sumSqlString) : ""), (!string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "")
                                      );

            // This path opens a separate SqlConnection built from the repository's connection
            // string instead of using the repository's Database connection as Query does.
            var objConn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (objConn.State != ConnectionState.Open)
            {
                objConn.Open();
            }

            // As in Query, the read is wrapped in a read-uncommitted transaction that is committed
            // after the DataTable is filled and rolled back on failure.
            SqlTransaction tran = objConn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(sql, objConn, tran);
                // Allows the batch, including the procedure run, up to 360 seconds before the
                // command times out.
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(sqlParams.ToArray());
                DataTable dt = new DataTable();
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);
                tran.Commit();
                return dt;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw ex;
            }
            finally
            {
                if (tran != null) tran.Dispose();
            }
        }

        /// <summary>
        /// 获取查询sql语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Maps the temporary table's columns to the DTO property names; SqlQuery binds results
            // to DTO properties by these aliases, and GetSumSqlString and the default sort both
            // rely on them.
            return @"select 
                        cond_id,
	                    cond_name as section_name,
	                    vip_num as vip_count,
	                    sleep_num as vip_unconsume_count,
	                    lively_num as vip_active_count,
	                    one_lnum as vip_active_first_count,
	                    two_lnum as vip_active_second_count,
	                    three_lnum as vip_active_third_count,
	                    fourabove_lnum as vip_active_forth_count,
	                    new_num as new_vip_count,
	                    new_salenum as new_vip_consume_count
                    from ##RptVipStructuralActivity_Analysiss";
        }

        /// <summary>
        /// 获取统计sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Each line sums one aliased column from the det CTE; the list is inserted after
            // "COUNT(1) AS total," in QuerySum.
            return @"SUM(vip_count) as vip_count,
	                SUM(vip_unconsume_count) as vip_unconsume_count,
	                SUM(vip_active_count) as vip_active_count,
	                SUM(vip_active_first_count) as vip_active_first_count,
	                SUM(vip_active_second_count) as vip_active_second_count,
	                SUM(vip_active_third_count) as vip_active_third_count,
	                SUM(vip_active_forth_count) as vip_active_forth_count,
	                SUM(new_vip_count) as new_vip_count,
	                SUM(new_vip_consume_count) as new_vip_consume_count";
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Includes its own direction because Query appends no ASC or DESC when it falls back
            // to this value.
            return "cond_id asc";
        }

        /// <summary>
        /// 获取查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds the six procedure arguments in a fixed set; each condition that is missing or
            // blank gets a fixed default instead.
            var sqlParams = new List<SqlParameter>();
            // A beginDate that is present and non-blank is read as a nullable DateTime; if it
            // converts to null, the early fixed default is kept.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDateTemp = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDateTemp != null) beginDate = beginDateTemp.Value;
                sqlParams.Add(new SqlParameter("@from", beginDate));
            }
            else sqlParams.Add(new SqlParameter("@from", new DateTime(1900, 1, 1, 0, 0, 0)));
            // The end date is handled like the begin date but with a late fixed default when the
            // key is missing, blank or converts to null.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDateTemp = conditions["endDate"].ToObject<DateTime?>();
                var endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDateTemp != null)
                {
                    // An end date of today or later, together with a supplied snapshot time, is
                    // replaced by that time, so a report of the current day stops at the moment
                    // the summary was taken rather than at midnight.
                    if (DateTime.Compare(endDateTemp.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the end date is stretched to 23:59:59 of its day, so a date
                        // given as midnight still includes that whole day's records.
                        endDate = endDateTemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@to", endDate));
            }
            else sqlParams.Add(new SqlParameter("@to", new DateTime(9999, 1, 1, 0, 0, 0)));
            // The branch number is trimmed and given a trailing "%", making it a prefix pattern; a
            // missing key sends "%" alone, which matches any branch.
            if (conditions.ContainsKey("branch_no"))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else sqlParams.Add(new SqlParameter("@branch_no", "%"));
            // The sales person id follows the same prefix-pattern rule as the branch number, with
            // "%" when the key is absent.
            if (conditions.ContainsKey("saleId"))
            {
                sqlParams.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            else sqlParams.Add(new SqlParameter("@sale_id", "%"));
            // Age-section bounds are passed as trimmed text; a missing or blank bound becomes an
            // empty string rather than a null parameter.
            if (conditions.ContainsKey("sectionBegin") && !string.IsNullOrEmpty(conditions["sectionBegin"].ToObject<string>().Trim()))

            {
                sqlParams.Add(new SqlParameter("@baby_age", conditions["sectionBegin"].ToObject<string>().Trim()));
            } else {
                sqlParams.Add(new SqlParameter("@baby_age",string.Empty));
            }
            // The upper section bound follows the same rule as the lower one, so both baby-age
            // parameters are always present.
            if (conditions.ContainsKey("sectionEnd") && !string.IsNullOrEmpty(conditions["sectionEnd"].ToObject<string>().Trim())) 

            {
                sqlParams.Add(new SqlParameter("@baby_endage", conditions["sectionEnd"].ToObject<string>().Trim()));
            } else {
                sqlParams.Add(new SqlParameter("@baby_endage", string.Empty));
            }
            return sqlParams;
        }

        /// <summary>
        /// 导出EXCEL
        /// </summary>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="sum"></param>
        /// <param name="columns"></param>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptVipStructuralAnalysisQueryStructureDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                // The snapshot time from the summary, when there is one, caps today's end date
                // inside GetParams.
                DateTime? time = null;
                if (sum != null) time = sum.time;
                // Both page bounds are null, so Query returns every row that passes the filter,
                // sorted by the caller's sort or the default.
                var exportDatas = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

                // An empty result is reported through error with a false return instead of
                // producing an empty workbook.
                if (exportDatas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // The base-class hook runs on the rows before the totals loop, so the totals are
                // built from the rows as they stand after it.
                HandleExportDatas(exportDatas);

                // Totals are rebuilt only when the caller's sum already carries a row; its
                // contents are replaced, not merged.
                if (sum != null && sum.row != null)
                {
                    RptVipStructuralAnalysisQueryStructureDTO ret = new RptVipStructuralAnalysisQueryStructureDTO();
                    foreach (var item in exportDatas)
                    {
                        ret.vip_count += item.vip_count;
                        ret.vip_unconsume_count += item.vip_unconsume_count;
                        ret.vip_active_count += item.vip_active_count;
                        ret.vip_active_first_count += item.vip_active_first_count;
                        ret.vip_active_second_count += item.vip_active_second_count;
                        ret.vip_active_third_count += item.vip_active_third_count;
                        ret.vip_active_forth_count += item.vip_active_forth_count;
                        ret.new_vip_count += item.new_vip_count;
                        ret.new_vip_consume_count += item.new_vip_consume_count;                        
                    }
                    // Only the nine count fields are summed; the percentage fields of the totals
                    // row are left at their defaults before HandleExportSumDatas runs on it.
                    sum.row = ret;
                    HandleExportSumDatas(sum.row);
                    // The totals row is appended last, so it becomes the final row of the sheet.
                    exportDatas.Add(sum.row);
                }

                // Formatter and style maps come from base-class hooks, and the columns are sorted
                // by orderIndex so the sheet follows the configured column order.
                Dictionary<string, ExcelColumnFormatter> formatterDic = CreateExcelColumnFormatterDic();
                Dictionary<string, string> styleDic = CreateExcelColumnStyleDic();
                //查询按配置顺序排列
                List<ExcelColumn> orderedColumns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(exportDatas, orderedColumns, formatterDic, styleDic, conditions);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, from the query or from writing the file, is returned as the
                // exception message with false rather than thrown.
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 导出EXCEL
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="columns"></param>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Export(ReportSumDTO<RptVipStructuralAnalysisQueryStructureDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                DateTime? time = null;
                if (sum != null) time = sum.time;

                // Same flow as the overload above, except that sort is null, so rows always come
                // back in the default cond_id order.
                var exportDatas = Query(null, null, null, true, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                if (exportDatas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                HandleExportDatas(exportDatas);

                // The totals row is rebuilt from the fetched rows in the same way, and only when
                // the caller's sum already holds a row.
                if (sum != null && sum.row != null)
                {
                    RptVipStructuralAnalysisQueryStructureDTO ret = new RptVipStructuralAnalysisQueryStructureDTO();
                    foreach (var item in exportDatas)
                    {
                        ret.vip_count += item.vip_count;
                        ret.vip_unconsume_count += item.vip_unconsume_count;
                        ret.vip_active_count += item.vip_active_count;
                        ret.vip_active_first_count += item.vip_active_first_count;
                        ret.vip_active_second_count += item.vip_active_second_count;
                        ret.vip_active_third_count += item.vip_active_third_count;
                        ret.vip_active_forth_count += item.vip_active_forth_count;
                        ret.new_vip_count += item.new_vip_count;
                        ret.new_vip_consume_count += item.new_vip_consume_count;                        
                    }
                    sum.row = ret;
                    HandleExportSumDatas(sum.row);
                    exportDatas.Add(sum.row);
                }

                Dictionary<string, ExcelColumnFormatter> formatterDic = CreateExcelColumnFormatterDic();
                Dictionary<string, string> styleDic = CreateExcelColumnStyleDic();
                // Columns are placed by orderIndex before the base writer builds the file and
                // returns its path through filePath.
                List<ExcelColumn> orderedColumns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(exportDatas, orderedColumns, formatterDic, styleDic, conditions);

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

    }
    

}
