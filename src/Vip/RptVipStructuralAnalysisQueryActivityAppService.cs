/*
 * Builds a membership-structure report by running the stored procedure
 * pr_vip_structure_report_active and then reading sort_id, card type and two counts from the
 * global temporary table ##RptVipStructural_Analysiss in the same SQL batch. GetParams turns the
 * request conditions into the four procedure parameters, and GetSqlString, GetDefaultSort and
 * GetSumSqlString supply the pieces that Query and QuerySum wrap into larger batches. Query adds
 * sorting, an optional grid filter and paging through ROW_NUMBER, then fills in a per-row
 * percentage. Both Export overloads call Query with no paging, can append a totals row, and hand
 * everything to createExcel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipStructuralAnalysisQueryActivityAppService : BaseReportAppService<RptVipStructuralAnalysisQueryActivityDTO>
    {
        IVipSettingService _sysVipSet;
        public RptVipStructuralAnalysisQueryActivityAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        //执行预处理的储存过程
        protected virtual string GetProcSqlString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("execute pr_vip_structure_report_active @branch_no=@branch_no,@sale_id=@sale_id,@baby_age=@baby_age,@baby_endage=@baby_endage;");
            return sb.ToString();
        }
        /// <summary>
        /// Pages are inclusive ranges of row numbers. For example, beginPosition 21 and endPosition
        /// 40 add "AND rn &gt;= 21 AND rn &lt;= 40" and return rows 21 to 40. When either bound is
        /// null, that side of the range is left open, which is how the exports fetch every row.
        /// </summary>
        public override System.Collections.Generic.List<RptVipStructuralAnalysisQueryActivityDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var procSql = GetProcSqlString();
            var paras = GetParams(conditions, time);
            var defaultSort = GetDefaultSort();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            var top = beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1;
            var topN = beginPosition.HasValue && endPosition.HasValue ? (endPosition.Value - beginPosition.Value + 1) : -1;
            var s = defaultSort;
            // A caller's sort is used only if every character is a letter, digit or underscore, so
            // it can be placed straight into ORDER BY. Otherwise the default "sort_id asc" is
            // used. When sort is empty, no direction keyword is added, because the default already
            // carries one.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) s = sort;
            // The procedure call comes first in the batch, ahead of the CTE that reads the
            // temporary table. The filter is applied inside ret before numbering, so rn counts
            // only the rows that pass the filter and the page bounds apply to those rows.
            var nsql = string.Format("set ARITHABORT ON; {0}; " +
                "WITH det AS({1}), " +
                "ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) " +
                "SELECT * FROM ret WHERE 1=1 {5} {6} ; " +
                "set ARITHABORT OFF ",
                   procSql, sql,
                    s, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                    !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                    beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                    endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
            // The query runs inside a read-uncommitted transaction on the repository's own
            // connection. AfterQuery runs only after the commit, so it works on rows that are
            // already materialised.
            var transaction = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                var ret = this.Repository.Database.SqlQuery<RptVipStructuralAnalysisQueryActivityDTO>(nsql, paras.ToArray()).ToList();
                transaction.Commit();
                AfterQuery(ret);
                return ret;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
            }
        }

        /// <summary>
        /// Sets vip_percent to vip_count divided by vip_total, rounded to four decimals. For
        /// example, 25 members out of a total of 200 gives 0.125, stored as 0.1250. Rows whose
        /// vip_count is zero keep whatever values they were read with.
        /// </summary>
        private void AfterQuery(List<RptVipStructuralAnalysisQueryActivityDTO> ret)
        {
            if(ret!=null&&ret.Count>0)
            {
                foreach (var item in ret)
                {
                    if (item.vip_count!=0)
                    {
                        item.vip_percent = Math.Round(item.vip_count / (decimal)item.vip_total, 4);
                        item.vip_health_percent = 0;
                    }
                }
            }
        }
        /// <summary>
        /// The summary carries only the current time and no totals. That time is later passed back
        /// into Query as the time argument by the Export methods.
        /// </summary>
        public override ReportSumDTO<RptVipStructuralAnalysisQueryActivityDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return new ReportSumDTO<RptVipStructuralAnalysisQueryActivityDTO>()
            {
                time = DateTime.Now
            }; 
        }
        /// <summary>
        /// Produces one row with COUNT(1) AS total, plus the columns from GetSumSqlString when that
        /// string isn't empty. The comma is added here so the sum expression follows total. It uses
        /// a new SqlConnection built from the repository's connection string and allows the command
        /// 360 seconds to run.
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var procSql =GetProcSqlString();
            var sumSql = GetSumSqlString();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            var paras = GetParams(conditions, null);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            var nsql = string.Format("set ARITHABORT ON; {0}; " +
                    "WITH det AS({1}) " +
                    "SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ",
                    procSql,sql, !string.IsNullOrEmpty(sumSql) ? "," + sumSql : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            var transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(nsql, conn, transaction);
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(paras.ToArray());
                DataTable dt = new DataTable();
                SqlDataAdapter ada = new SqlDataAdapter(cmd);
                ada.Fill(dt);
                transaction.Commit();
                return dt;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
            }
        }
        //sql查询语句
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Renames the columns to match the DTO: vip_num becomes vip_count, the table's
            // vip_count becomes vip_total, and card_type becomes vip_type. The conditions and
            // login arguments do not change this text.
            var sql = @"select 
                        sort_id,
	                    card_type as vip_type,
	                    vip_num as vip_count,
	                    vip_count as vip_total
                    from ##RptVipStructural_Analysiss";
            return sql;
        }
        //显示总合sql语句基于sql查询语句
        protected override string GetSumSqlString()
        {
            // This expression refers to vip_count, the alias created in GetSqlString, because it
            // is evaluated over the det CTE.
            return "SUM(vip_count) as vip_count";
        }
        protected override string GetDefaultSort()
        {
            return "sort_id asc";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no"))
            {
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else ret.Add(new SqlParameter("@branch_no", "%"));
            if (conditions.ContainsKey("saleId"))
            {
                ret.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            else ret.Add(new SqlParameter("@sale_id", "%"));
            // The age bounds are passed through as trimmed strings. A missing or blank value is
            // sent as an empty string, not NULL, so the procedure receives a non-null parameter
            // either way.
            if (conditions.ContainsKey("sectionBegin") && !string.IsNullOrEmpty(conditions["sectionBegin"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@baby_age", conditions["sectionBegin"].ToObject<string>().Trim()));
            }
            else ret.Add(new SqlParameter("@baby_age", string.Empty));
            if (conditions.ContainsKey("sectionEnd") && !string.IsNullOrEmpty(conditions["sectionEnd"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@baby_endage", conditions["sectionEnd"].ToObject<string>().Trim()));
            }
            else ret.Add(new SqlParameter("@baby_endage", string.Empty));
            return ret;
        }
        /// <summary>
        /// Exports every row in the requested order. It returns false with a message when Query
        /// finds nothing, and any exception is reported through error instead of being thrown.
        /// </summary>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptVipStructuralAnalysisQueryActivityDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                DateTime? time = null;
                if (sum != null) time = sum.time;
                List<RptVipStructuralAnalysisQueryActivityDTO> datas = this.Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                if (datas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                //处理需要特殊格式化显示的数据
                HandleExportDatas(datas);
                //总合信息
                if (sum != null && sum.row != null)
                {
                    var sumRow = new RptVipStructuralAnalysisQueryActivityDTO();
                    foreach (var item in datas)
                    {
                        sumRow.vip_count += item.vip_count;
                    }
                    sum.row = sumRow;
                    HandleExportSumDatas(sum.row);
                    datas.Add(sum.row);
                }
                Dictionary<string, ExcelColumnFormatter> columnFormatterDic = CreateExcelColumnFormatterDic();
                Dictionary<string, string> styleDic = CreateExcelColumnStyleDic();
                // Columns are written in ascending orderIndex, whatever order the caller listed
                // them in.
                var cols = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(datas, cols, columnFormatterDic, styleDic, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Works the same way as the overload above, but passes a null sort, so rows come out in
        /// the default sort_id ascending order.
        /// </summary>
        public override bool Export(ReportSumDTO<RptVipStructuralAnalysisQueryActivityDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                DateTime? time = null;
                if (sum != null) time = sum.time;
                List<RptVipStructuralAnalysisQueryActivityDTO> datas = this.Query(null, null, null, true, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                if (datas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                //处理需要特殊格式化显示的数据
                HandleExportDatas(datas);
                //总合信息
                if (sum != null && sum.row != null)
                {
                    var sumRow = new RptVipStructuralAnalysisQueryActivityDTO();
                    foreach (var item in datas)
                    {
                        sumRow.vip_count += item.vip_count;
                    }
                    sum.row = sumRow;
                    HandleExportSumDatas(sum.row);
                    datas.Add(sum.row);
                }
                Dictionary<string, ExcelColumnFormatter> columnFormatterDic = CreateExcelColumnFormatterDic();
                Dictionary<string, string> styleDic = CreateExcelColumnStyleDic();
                var cols = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(datas, cols, columnFormatterDic, styleDic, conditions);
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
