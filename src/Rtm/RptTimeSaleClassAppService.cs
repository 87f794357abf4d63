/*
 * Builds an hourly sales report grouped by item class from the history database and can export it
 * to Excel. QueryProc fills a SQL template from GetSqlString with the sort column, direction,
 * filter, row range and a GUID table suffix. It binds the parameters from GetParams plus a branch
 * grant string and fills a DataSet inside a read-uncommitted transaction. The batch returns three
 * result sets: detail rows, one totals row and a filtered row count. Export calls QueryProc with
 * no range, turns the first two tables into DTOs, appends the totals row last and writes the
 * workbook.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	/// <summary>
	/// 按时段小类销售统计表
	/// </summary>
    public class RptTimeSaleClassAppService : BaseReportAppService<RptTimeSaleClassDTO>
    {
        /// <summary>
        /// Set to true for this report; QueryProc also calls UseHisDb before it reads the
        /// connection string.
        /// </summary>
        protected override bool ReportUseHisdb { get { return true; } }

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
        /// <returns></returns>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptTimeSaleClassDTO> sum, List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                // The time from the totals DTO is passed on to GetParams, where it caps an end
                // date of today or later.
                DateTime? time = null;
                if (sum != null) time = sum.time;
                // Null begin and end positions add no rn bounds, so every row in the temp table is
                // exported.
                var ds = QueryProc(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                var exportDatas = ds.Tables[0].ConvertToModel<RptTimeSaleClassDTO>().ToList();
                var sumData = ds.Tables[1].ConvertToModel<RptTimeSaleClassDTO>().FirstOrDefault();
                // This check runs before the totals row is appended, so a workbook holding only a
                // totals line is never written.
                if (exportDatas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                // Only the detail rows pass through HandleExportDatas; the totals row is handled
                // separately and then added as the last row.
                HandleExportDatas(exportDatas);
                if (sumData != null)
                {
                    HandleExportSumDatas(sumData);
                    exportDatas.Add(sumData);
                }
                var excelColumnFormatterDic = CreateExcelColumnFormatterDic();
                var excelColumnStyleDic = CreateExcelColumnStyleDic();
                // The spreadsheet column order follows orderIndex, not the order of the incoming
                // list.
                var tcolumns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(exportDatas, tcolumns, excelColumnFormatterDic, excelColumnStyleDic, conditions);
                return true;
            }
            catch (Exception e)
            {
                // Any failure is returned through error with a false result instead of being
                // thrown to the caller.
                error = e.Message;
                return false;
            }
        }


        /// <summary>
        /// The DataSet tables follow the batch order: table 0 holds detail rows within the
        /// inclusive rn range, table 1 the totals and table 2 the count of filtered rows.
        /// </summary>
        public DataSet QueryProc(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var paramsList = GetParams(conditions, time);
            // The grant string is built against t_rm_saleflow.branch_no for the current operator
            // or area and is passed to the stored procedure as @grant_str.
            var grant = GrantByBranch("t_rm_saleflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            paramsList.Add(new SqlParameter("@grant_str", grant));

            //主表的默认排序字段
            var mianSort = GetDefaultSort();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());//合并查询框查询条件
            if (string.IsNullOrEmpty(sql))
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);

            int beginPosition_1 = (beginPosition != null && endPosition != null) ? beginPosition.Value : -1;
            int pagesize = (beginPosition != null && endPosition != null) ? endPosition.Value - beginPosition.Value + 1 : -1;
            string m;
            // A sort value is used only when every character is a letter, digit or underscore, so
            // "sale_amt" is accepted and "sale_amt desc" falls back to item_clsno.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) m = sort;
            else m = mianSort;

            // The "N" format gives 32 hex digits with no hyphens, which keeps the temp table name
            // valid and different on each call.
            var tempTableName = Guid.NewGuid().ToString("N");

            // The placeholders are {0} sort column, {1} ASC or DESC (only when sort is given), {2}
            // "AND filter", {3} and {4} rn bounds, and {5} the table suffix. For example,
            // positions 1 and 20 give " AND rn >= 1" and " AND rn <= 20".
            string sql2 = string.Format(sql, m, ((!string.IsNullOrEmpty(sort)) ? ((asc) ? "ASC" : "DESC") : ""), ((!string.IsNullOrEmpty(filter)) ? string.Format("AND {0}", filter) : ""), beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition) : "", endPosition != null ? string.Format(" AND rn <= {0}", endPosition) : "", tempTableName);

            var dataset = new DataSet();
            UseHisDb(conditions, currentOperId);
            using (SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString))
            {
                try
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();

                    // Under ReadUncommitted, the report's reads are not blocked by other
                    // transactions' locks and may see uncommitted rows.
                    using (var tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted))
                    {
                        try
                        {
                            SqlCommand cmd = new SqlCommand(sql2, conn, tran);
                            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                            // The command timeout is 360 seconds.
                            cmd.CommandTimeout = 6 * 60;
                            cmd.Parameters.AddRange(paramsList.ToArray());

                            // Fill adds one DataTable for each SELECT in the batch, in batch
                            // order.
                            adapter.Fill(dataset);
                            tran.Commit();

                            return dataset;
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();

                            throw ex;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // INSERT EXEC maps the procedure output by position, so the temp table columns must
            // keep the procedure's column order. In the totals row both rates are fixed at 1.00,
            // and kd_amt is SUM(sale_amt)/SUM(count), or 0 when the count is 0; for example 1500
            // over 30 gives 50. The count query ignores the rn bounds, so it returns the full
            // filtered total for paging.
            string sql = @"set ARITHABORT ON;
                            CREATE TABLE #RptTimeSaleClassTemp_{5}(
  item_clsno VARCHAR(50),item_clsname VARCHAR(50),
ahour VARCHAR(20), count int, sale_amt decimal(16,4), kl_rate DECIMAL(5,4), saleamt_rate DECIMAL(5,4), kd_amt DECIMAL(16,4),passenger_num INT,conversion DECIMAL(16,4))
                            INSERT #RptTimeSaleClassTemp_{5} EXEC pr_get_sale_forhour_class @beginDate,@endDate,@branch_no,@item_no,@item_clsno,@brand_no,@grant_str;
                            with ret as (SELECT ROW_NUMBER() OVER(ORDER BY {0} {1}) AS rn,* FROM #RptTimeSaleClassTemp_{5} where 1=1 {2}) select * from ret where 1=1 {3} {4}
                            SELECT  SUM(count) AS count,SUM(sale_amt) AS sale_amt,SUM(passenger_num) AS passenger_num,1.00 as saleamt_rate,1.00 as kl_rate,(case SUM(count) when 0 then 0 else SUM(sale_amt) / SUM(count) end)  as kd_amt  FROM #RptTimeSaleClassTemp_{5};
                            select count(1) as total from #RptTimeSaleClassTemp_{5} where 1=1 {2}; 
                            DROP TABLE #RptTimeSaleClassTemp_{5}
                            set ARITHABORT OFF";
            return sql;
        }


        /// <summary>
        /// This holds the same totals column expressions as the totals SELECT in the batch above.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumColumns = @"SUM(count) AS count,SUM(sale_amt) AS sale_amt,SUM(passenger_num) AS passenger_num,
                     1.00 as saleamt_rate,
                     1.00 as kl_rate,
                     (case SUM(count) when 0 then 0 else SUM(sale_amt) / SUM(count) end)  as kd_amt ";
            return sumColumns;
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        /// <summary>
        /// Begin and end dates are added only when present and non-blank. Branch, class and item
        /// values are trimmed and given a trailing %, for example "01" becomes "01%", or they are
        /// sent as an empty string when absent.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to null, 1900-01-01 is used instead.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    beginTime = beginDate.Value;
                paramList.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // If endDate is at or after today's midnight and time is set, endTime becomes
                    // time, unless endDate is already before now. For example, an endDate of today
                    // at 00:00 checked at 15:00 stays 00:00, while an endDate of tomorrow becomes
                    // time. Past end dates are used unchanged.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = time.Value;
                        if (DateTime.Compare(endDate.Value, DateTime.Now) < 0)
                        {
                            endTime = endDate.Value;
                        }
                    }
                    else
                    {
                        endTime = endDate.Value;
                    }
                }
                paramList.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@branch_no", ""));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@item_clsno", ""));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {

                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@item_no", ""));
            }
            // The brand filter is always sent as an empty string.
            paramList.Add(new SqlParameter("@brand_no", ""));
            return paramList;
        }
    }
}
