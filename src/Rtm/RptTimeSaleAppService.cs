/*
 * Builds the sales-by-hour report from the stored procedure pr_get_sale_forhour and exports it to
 * Excel. QueryProc fills in the SQL template from GetSqlString and the parameters from GetParams
 * plus a branch grant string, then runs it in one transaction and returns a DataSet of three
 * tables: the paged rows, a single totals row and a row count. Export calls QueryProc with no
 * paging, appends the totals row to the data rows and writes the Excel file.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptTimeSaleAppService : BaseReportAppService<RptTimeSaleDTO>
    {
        /// <summary>
        /// Allow-list for the sort column; sort is formatted straight into the SQL text, so only
        /// these temp-table column names are accepted.
        /// </summary>
        private static readonly string[] SortableColumns = { "ahour", "count", "sale_amt", "kl_rate", "saleamt_rate", "kd_amt", "passenger_num", "conversion" };

        protected override bool ReportUseHisdb { get { return true; } }

        /// <summary>
        /// Returns false with error set when there are no rows or when anything throws; on success
        /// filePath holds the file produced by createExcel.
        /// </summary>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptTimeSaleDTO> sum, List<ExcelColumn> columns, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                // The totals object's time, when present, becomes the time argument, which
                // GetParams may use as the upper bound of the end date.
                DateTime? MaxSaleTime = null;
                if (sum != null)
                    MaxSaleTime = sum.time;
                // Null begin and end positions drop both rn bounds, so every row is exported
                // rather than one page.
                var firstPage = QueryProc(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, MaxSaleTime);
                var datas = SIConverter.ConvertToModel<RptTimeSaleDTO>(firstPage.Tables[0]).ToList();
                var sumData = SIConverter.ConvertToModel<RptTimeSaleDTO>(firstPage.Tables[1]).FirstOrDefault();
                if (datas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(datas);
                if (sumData != null)
                {
                    HandleExportSumDatas(sumData);
                    // The totals row is added after the handlers run, so it becomes the last line
                    // of the sheet.
                    datas.Add(sumData);
                }
                var excelFormatters = CreateExcelColumnFormatterDic();
                var excelColumnStyleDic = CreateExcelColumnStyleDic();
                // Columns are written in orderIndex order, whatever order the caller passed them
                // in.
                var exportColumns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(datas, exportColumns, excelFormatters, excelColumnStyleDic, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }


        }
        /// <summary>
        /// Positions are inclusive row numbers over the sorted, filtered rows: beginPosition 21 and
        /// endPosition 40 keep rows with rn 21 to 40.
        /// </summary>
        public DataSet QueryProc(int? beginPosition,
            int? endPosition,
            string sort,
            bool asc,
            Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo,
            DateTime? time)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> parameters = GetParams(conditions, time);
            var grantStr = GrantByBranch("t_rm_saleflow", "branch_no", conditions, currentOperId,
                currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            parameters.Add(new SqlParameter("@grant_str", grantStr));
            var defaultSort = GetDefaultSort();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            // The check comes after the parameters and grant string have already been built.
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // An unknown or empty sort falls back to ahour; a non-empty sort that is not on the
            // list still passes its ASC or DESC direction to ahour.
            string _sort = defaultSort;//输入为空时要有默认排序方式
            if (!string.IsNullOrEmpty(sort) && SortableColumns.Contains(sort))
                _sort = sort;
            // The "N" format gives 32 hex digits without hyphens, so the temp table name stays a
            // plain identifier and is unique to this call.
            var returnCount = Guid.NewGuid().ToString("N");
            string queryString = string.Format(sql,
                _sort,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "",
                returnCount);
            DataSet ds = new DataSet();
            //如果查询年月份不是当前年月份，则使用历史数据库
            UseHisDb(conditions,currentOperId);

            // This runs after UseHisDb, so the connection string is read only once UseHisDb has
            // returned.
            using (SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString))
            {
                try
                {

                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    // All statements in the batch, from creating the temp table to dropping it,
                    // run on this one connection and transaction, at ReadUncommitted.
                    using (SqlTransaction tran = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                    {
                        try
                        {
                            var cmd = new SqlCommand(queryString, conn, tran);
                            
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            // The timeout is 360 seconds, enough time for the procedure and the
                            // three result sets.
                            cmd.CommandTimeout = 360;
                            cmd.Parameters.AddRange(parameters.ToArray());
                            // Fill adds one table per SELECT in the batch: Tables[0] holds the
                            // rows, Tables[1] the totals and Tables[2] the count.
                            da.Fill(ds);
                            tran.Commit();
                            return ds;
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            throw ex;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // The connection is closed in finally as well as at the end of the using
                    // block, on both success and failure.
                    conn.Close();
                    conn.Dispose();
                }
            }
        }


        /// <summary>
        /// Placeholders: {0} sort column, {1} direction, {2} extra filter (also applied to the
        /// count), {3} and {4} rn bounds, {5} temp table suffix. The totals SELECT ignores {2}, so
        /// the totals cover all rows even when a filter is set.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            string sql = @"set ARITHABORT ON;
                            CREATE TABLE #RptTimeSaleTemp_{5}(ahour VARCHAR(20), count int, sale_amt decimal(16,4), kl_rate DECIMAL(5,4), saleamt_rate DECIMAL(5,4), kd_amt DECIMAL(16,4),passenger_num INT,conversion DECIMAL(16,4))
                            INSERT #RptTimeSaleTemp_{5} EXEC pr_get_sale_forhour @beginDate,@endDate,@branch_no,@item_no,@item_clsno,@brand_no,@grant_str;
                            with ret as (SELECT ROW_NUMBER() OVER(ORDER BY {0} {1}) AS rn,* FROM #RptTimeSaleTemp_{5} where 1=1 {2}) select * from ret where 1=1 {3} {4}
                            SELECT  SUM(count) AS count,SUM(sale_amt) AS sale_amt,SUM(passenger_num) AS passenger_num,1.00 as saleamt_rate,1.00 as kl_rate,(case SUM(count) when 0 then 0 else SUM(sale_amt) / SUM(count) end)  as kd_amt  FROM #RptTimeSaleTemp_{5};
                            select count(1) as total from #RptTimeSaleTemp_{5} where 1=1 {2}; 
                            DROP TABLE #RptTimeSaleTemp_{5}
                            set ARITHABORT OFF";
            return sql;

        }


        /// <summary>
        /// 获取查询汇总的sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Matches the totals SELECT in GetSqlString. The two rate columns are fixed at 1.00,
            // and kd_amt is sale_amt divided by count, for example 1000 over 50 gives 20, or 0
            // when count is 0.
            return @"SUM(count) AS count,SUM(sale_amt) AS sale_amt,SUM(passenger_num) AS passenger_num,
                     1.00 as saleamt_rate,
                     1.00 as kl_rate,
                     (case SUM(count) when 0 then 0 else SUM(sale_amt) / SUM(count) end)  as kd_amt ";
        }


        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {

            // Must be a column of the temp table because it is placed in ORDER BY as it stands.
            return "ahour";

        }

        /// <summary>
        /// 获取查询sql参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time = default(DateTime?))
        {
            // Only beginDate and endDate are optional here; the branch, class, item and brand
            // parameters are always added, with an empty string when no value is given.
            List<SqlParameter> parameters = new List<SqlParameter>();

            #region 获取查询汇总中的 where 条件部分
            // 查询开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback is used only when the condition is non-blank text but converts to
                // null.
                DateTime _beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    _beginDate = beginDate.Value;
                parameters.Add(new SqlParameter("@beginDate", _beginDate));
            }

            // 查询结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime _endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // The time cap applies only when endDate falls on today or later and a time
                    // was passed. If endDate is already past, it is used as given. So an end of
                    // today at 00:00 is kept, while an end of tomorrow is cut back to time.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0
                       && time.HasValue)
                    {
                        _endDate = time.Value;
                        if (DateTime.Compare(endDate.Value, DateTime.Now) < 0)
                        {
                            _endDate = endDate.Value;
                        }
                    }
                    else
                    {
                        _endDate = endDate.Value;
                    }

                }
                parameters.Add(new SqlParameter("@endDate", _endDate));
            }
            //门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing %, so "01" becomes "01%"; the same applies to
                // item_clsno and item_no below.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_no", ""));
            }
            // 类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_clsno", ""));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_no", ""));
            }
            //品牌
            parameters.Add(new SqlParameter("@brand_no", ""));
            #endregion
            return parameters;

        }

    }

}
