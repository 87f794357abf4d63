/*
 * Builds a sales-staff report of member purchase conversion by running a stored procedure and then
 * selecting its rows from a global temp table in the same SQL batch. Query assembles that batch
 * from GetProcSqlString, GetSqlString and GetParams, pages and sorts it with ROW_NUMBER, reads it
 * under a read-uncommitted transaction, and then fills the ratio columns in AfterQuery.
 * CreateReportSum only stamps a time. Export passes that time back into Query as the end-date
 * cutoff, so an export sees the same cutoff the summary was created with. Export also appends a
 * totals row whose ratios are recomputed from the summed counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员下单转化统计表 应用服务
    /// </summary>
    public class RptVipPurchaseConversionForSalemanAppService : BaseReportAppService<RptVipPurchaseConversionForSalemanDTO>
    {
        /// <summary>
        /// Returns one page of report rows, or all rows when both positions are null. The positions
        /// are inclusive ROW_NUMBER bounds, so 1 and 20 give rows 1 to 20. time is forwarded to
        /// GetParams and replaces the end-of-day bound when the end date is today or later.
        /// </summary>
        public override List<RptVipPurchaseConversionForSalemanDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procSqlString = GetProcSqlString();
            List<SqlParameter> parameters = this.GetParams(conditions,time);

            

            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            // An optional grid filter is passed through GridFilter.Checked and then appended as an
            // extra AND condition on the det rows.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            int start = beginPosition != null && endPosition != null ? beginPosition.Value : -1;
            int count = beginPosition != null && endPosition != null ? endPosition.Value - beginPosition.Value + 1 : -1;

            // The sort text is inserted directly into the SQL, so anything other than word
            // characters, dots, whitespace and commas is dropped and the default sort is used
            // instead.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\.\s,]+$"))
                sort = null;

            string sortStr = defaultSort;
            if (!string.IsNullOrEmpty(sort))
                sortStr = sort;

            // The procedure call runs first so the temp table read by GetSqlString is filled in
            // the same batch. A direction is appended only for a caller-supplied sort, because the
            // default already carries "asc". Paging is applied on rn after the filter, so row
            // numbers count only filtered rows.
            string sqlQuery = string.Format(
                "set ARITHABORT ON; {0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF "
                , procSqlString
                , sqlString,
                sortStr,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                );

            // Read-uncommitted lets the report read rows that other transactions have not
            // committed. Because the query only reads, commit and rollback just end the
            // transaction.
            var trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                var result = Repository.Database.SqlQuery<RptVipPurchaseConversionForSalemanDTO>(sqlQuery, parameters.ToArray());
                List<RptVipPurchaseConversionForSalemanDTO> ret = result.ToList();

                trans.Commit();
                // Ratios are computed after the commit, in memory, because the SQL select returns
                // only raw counts.
                AfterQuery(ret);
                return ret;
            }
            catch (Exception e)
            {
                trans.Rollback();
                throw e;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }
        }

        /// <summary>
        /// Fills two kinds of ratio, rounded to four places. A percent is a stage count over
        /// n_vip_num. A conversion is a stage count over the previous stage. For example, n_vip_num
        /// 200, saledate_one_num 50 and saledate_two_num 10 give a one percent of 0.25, a two
        /// percent of 0.05 and a two conversion of 0.2. Each ratio is set only when its divisor is
        /// above zero, so a zero stage leaves the ratios that depend on it untouched.
        /// </summary>
        private void AfterQuery(List<RptVipPurchaseConversionForSalemanDTO> ret)
        {
            if (ret != null && ret.Count > 0)
            {
                foreach (var r in ret)
                {
                    if (r.n_vip_num > 0)
                    {
                        r.saledate_one_num_percent = Math.Round(r.saledate_one_num / r.n_vip_num, 4);
                        r.saledate_two_num_percent = Math.Round(r.saledate_two_num / r.n_vip_num, 4);
                        r.saledate_three_num_percent = Math.Round(r.saledate_three_num / r.n_vip_num, 4);
                        r.saledate_for_num_percent = Math.Round(r.saledate_for_num / r.n_vip_num, 4);
                        r.saledate_mfor_num_percent = Math.Round(r.saledate_mfor_num / r.n_vip_num, 4);
                        r.openid_sum_percent = Math.Round(r.openid_sum / r.n_vip_num, 4);

                        // The first stage has no earlier stage to convert from, so its conversion
                        // uses the same base as its percent.
                        r.saledate_one_num_conversion = Math.Round(r.saledate_one_num / r.n_vip_num, 4);
                    }

                    if (r.saledate_one_num > 0)
                    {
                        r.saledate_two_num_conversion = Math.Round(r.saledate_two_num / r.saledate_one_num, 4);
                    }
                    if (r.saledate_two_num > 0)
                    {
                        r.saledate_three_num_conversion = Math.Round(r.saledate_three_num / r.saledate_two_num, 4);
                    }
                    if (r.saledate_three_num > 0)
                    {
                        r.saledate_for_num_conversion = Math.Round(r.saledate_for_num / r.saledate_three_num, 4);
                    }
                    if (r.saledate_for_num > 0)
                    {
                        r.saledate_mfor_num_conversion = Math.Round(r.saledate_mfor_num / r.saledate_for_num, 4);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a summary holding only the current time. Export later uses this time as the
        /// cutoff, so the query can be repeated with the same upper bound. The row stays unset
        /// here, and Export builds a totals row only when a caller has set one.
        /// </summary>
        public override ReportSumDTO<RptVipPurchaseConversionForSalemanDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptVipPurchaseConversionForSalemanDTO> ret = new ReportSumDTO<RptVipPurchaseConversionForSalemanDTO>();
            ret.time = DateTime.Now;
            return ret;
        }

        /// <summary>
        /// Returns a single row with the total row count plus the sums from GetSumSqlString, over
        /// the same filtered det rows that Query pages through. No time is passed to GetParams, so
        /// an end date of today or later always uses the end-of-day bound.
        /// </summary>
        private System.Data.DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procSqlString = GetProcSqlString();
            string sumSqlString = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            List<SqlParameter> parameters = this.GetParams(conditions, null);

            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string sqlQuery = String.Format("set ARITHABORT ON; {0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ",
                procSqlString,
                sqlString, !string.IsNullOrEmpty(sumSqlString) ? ("," + sumSqlString) : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            // Opens its own connection from the repository's connection string rather than using
            // the context's connection. This lets the command get a 360-second timeout and be read
            // into a DataTable through SqlDataAdapter.
            SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (conn.State != System.Data.ConnectionState.Open)
            {
                conn.Open();
            }
            SqlTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand sqlCommand = new SqlCommand(sqlQuery, conn, trans);
                sqlCommand.CommandTimeout = 360;
                sqlCommand.Parameters.AddRange(parameters.ToArray());
                System.Data.DataTable ret = new System.Data.DataTable();
                SqlDataAdapter myda = new SqlDataAdapter(sqlCommand);
                myda.Fill(ret);
                trans.Commit();
                return ret;
            }
            catch (Exception e)
            {
                trans.Rollback();
                throw e;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A missing or blank beginDate, or one that converts to null, uses the fixed lower
            // bound so the start of the range stays open.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))//起始时间
            {
                DateTime? from = conditions["beginDate"].ToObject<DateTime?>();
                DateTime fromParam = new DateTime(1900, 1, 1, 0, 0, 0);

                if (from.HasValue)
                    fromParam = from.Value;
                parameters.Add(new SqlParameter("@from", fromParam));/*where 时间范围为左闭右闭*/
            }
            else
            {
                parameters.Add(new SqlParameter("@from", new DateTime(1900, 1, 1, 0, 0, 0)));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))//结束时间
            {
                DateTime? to = conditions["endDate"].ToObject<DateTime?>();
                DateTime toParam = new DateTime(9999, 1, 1, 0, 0, 0);
                if (to.HasValue)
                {
                    // If the end date is today or later and a query time is given, that time
                    // becomes the bound. Otherwise the end date is pushed to 23:59:59 of the same
                    // day, so the whole day is included. An end date that converts to null keeps
                    // the far-future bound.
                    if (DateTime.Compare(to.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        toParam = time.Value;
                    }
                    else
                    {
                        DateTime input = to.Value;
                        input = input.AddHours(23);
                        input = input.AddMinutes(59);
                        toParam = input.AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@to", toParam));
            }
            else
            {
                parameters.Add(new SqlParameter("@to", new DateTime(9999, 1, 1, 0, 0, 0)));
            }
            if (conditions.ContainsKey("branch_no"))
            {
                // The trimmed value gets a trailing % wildcard. A missing key sends only %, which
                // matches every value in a LIKE comparison.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_no", "%"));
            }
            if (conditions.ContainsKey("saleId"))
            {
                parameters.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@sale_id", "%"));
            }
            return parameters;
        }

        /// <summary>
        /// The statement ends with a semicolon, and Query adds another after it. This is harmless
        /// in T-SQL because an empty statement between them is ignored.
        /// </summary>
        protected virtual string GetProcSqlString()
        {
            StringBuilder sbStr = new StringBuilder();
            sbStr.Append(string.Format("execute pr_vip_buy_conversion_saleman @from=@from,@to=@to,@branch_no=@branch_no,@sale_id=@sale_id;"));
            return sbStr.ToString();
        }

        /// <summary>
        /// Ignores every argument. It reads the global temp table filled by the procedure, so it
        /// gives rows only when placed after GetProcSqlString in the same batch.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return @"select 
                        n_vip_num,
	                    saledate_one_num,
	                    saledate_two_num,
	                    saledate_three_num,
	                    saledate_for_num,
	                    saledate_mfor_num,
	                    openid_sum,
	                    branch_no,
	                    branch_name,
	                    sale_id,
	                    sale_name
                    from ##RptVipPurchaseConversionForSaleman";
        }

        /// <summary>
        /// Gives only the count columns as sums. Ratios cannot be summed, so they must be
        /// recomputed from these totals, as Export does.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(n_vip_num) AS n_vip_num,
                    SUM(saledate_one_num) AS saledate_one_num,
                    SUM(saledate_two_num) AS saledate_two_num,
                    SUM(saledate_three_num) AS saledate_three_num,
                    SUM(saledate_for_num) AS saledate_for_num,
                    SUM(saledate_mfor_num) AS saledate_mfor_num,
                    SUM(openid_sum) AS openid_sum";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        /// <summary>
        /// Returns true with filePath set on success. It returns false with error set when there
        /// are no rows or when any exception occurs, so exceptions never reach the caller.
        /// </summary>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptVipPurchaseConversionForSalemanDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                //对于查询时间处理
                DateTime? backTime = null;
                if (sum != null)
                    backTime = sum.time;

                // Null positions remove the rn bounds, so every filtered row is exported, in the
                // requested sort.
                List<RptVipPurchaseConversionForSalemanDTO> exportDatas = this.Query(null, null, sort, asc, conditions,currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo,backTime);
                if (exportDatas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(exportDatas);
                // Totals are rebuilt from the exported rows rather than taken from the incoming
                // row. The incoming row only signals that a totals line is wanted, and it is
                // replaced by the rebuilt one.
                if (sum != null && sum.row != null)
                {
                    RptVipPurchaseConversionForSalemanDTO dto = new RptVipPurchaseConversionForSalemanDTO();
                    foreach (var e in exportDatas)
                    {
                        dto.n_vip_num += e.n_vip_num;
                        dto.saledate_one_num += e.saledate_one_num;
                        dto.saledate_two_num += e.saledate_two_num;
                        dto.saledate_three_num += e.saledate_three_num;
                        dto.saledate_for_num += e.saledate_for_num;
                        dto.saledate_mfor_num += e.saledate_mfor_num;
                        dto.openid_sum += e.openid_sum;
                    }
                    // Uses the same divisors and zero guards as AfterQuery. This keeps the totals
                    // row's ratios consistent with those of the detail rows.
                    if(dto.n_vip_num > 0)
                    {
                        dto.saledate_one_num_percent = Math.Round(dto.saledate_one_num / dto.n_vip_num, 4);
                        dto.saledate_two_num_percent = Math.Round(dto.saledate_two_num / dto.n_vip_num, 4);
                        dto.saledate_three_num_percent = Math.Round(dto.saledate_three_num / dto.n_vip_num, 4);
                        dto.saledate_for_num_percent = Math.Round(dto.saledate_for_num / dto.n_vip_num, 4);
                        dto.saledate_mfor_num_percent = Math.Round(dto.saledate_mfor_num / dto.n_vip_num, 4);
                        dto.openid_sum_percent = Math.Round(dto.openid_sum / dto.n_vip_num, 4);

                        dto.saledate_one_num_conversion = Math.Round(dto.saledate_one_num / dto.n_vip_num, 4);
                    }
                    if(dto.saledate_one_num > 0)
                    {
                        dto.saledate_two_num_conversion = Math.Round(dto.saledate_two_num / dto.saledate_one_num, 4);
                    }
                    if (dto.saledate_two_num > 0)
                    {
                        dto.saledate_three_num_conversion = Math.Round(dto.saledate_three_num / dto.saledate_two_num, 4);
                    }
                    if (dto.saledate_three_num > 0)
                    {
                        dto.saledate_for_num_conversion = Math.Round(dto.saledate_for_num / dto.saledate_three_num, 4);
                    }
                    if (dto.saledate_for_num > 0)
                    {
                        dto.saledate_mfor_num_conversion = Math.Round(dto.saledate_mfor_num / dto.saledate_for_num, 4);
                    }
                    sum.row = dto;
                    HandleExportSumDatas(sum.row);
                    // The totals row is added last, so it appears as the final line of the sheet.
                    exportDatas.Add(sum.row);
                }
                var formatter = CreateExcelColumnFormatterDic();
                var style = CreateExcelColumnStyleDic();
                // Columns are written in orderIndex order, whatever order the caller listed them
                // in.
                var cols = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(exportDatas, cols, formatter, style, conditions);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

    }
}
