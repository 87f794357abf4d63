/*
 * Builds a per-branch VIP purchase conversion report by sending one SQL batch that first executes
 * the procedure call and then selects from the global temporary table
 * ##RptVipPurchaseConversionForBranch. Query assembles that batch from GetProcSqlString,
 * GetSqlString, GetParams and GetDefaultSort, adds a grid filter, ordering and row-number paging,
 * and runs it under a read-uncommitted transaction. AfterQuery then fills the ratio fields in
 * memory. Export calls Query with no paging, appends a totals row whose ratios come from summed
 * counts, and hands the rows to createExcel. The parameter names built in GetParams must match the
 * names used in the procedure call text.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    // vip门店消费转化
    public class RptVipPurchaseConversionForBranchAppService : BaseReportAppService<RptVipPurchaseConversionForBranchDTO>
    {
        public RptVipPurchaseConversionForBranchAppService()
        {
          
        }

        /// <summary>
        /// beginPosition and endPosition are 1-based inclusive row numbers over the filtered,
        /// sorted result; either may be null, and when both are null every row is returned. time is
        /// passed to GetParams, where it can become the end timestamp for queries that reach today.
        /// </summary>
        public override List<RptVipPurchaseConversionForBranchDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // 1. SQL
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The procedure call is placed ahead of the CTE in the same batch, so it runs before
            // the select that reads the temporary table.
            string procsql = GetProcSqlString();

            // 2. 参数集
            List<SqlParameter> param = GetParams(conditions, time);

            // 3. 默认排序
            string defaultSort = GetDefaultSort();

            // 4. 筛选
            string filter = string.Empty;
            // The filter text, after GridFilter.Checked, is spliced into the SQL as an extra AND
            // condition on the det rows rather than bound as a parameter.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            // GetSqlString here always returns a fixed select, so this branch can only be reached
            // through a subclass override that returns an empty string.
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // 5. 分页
            int pagestart = beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1;
            int pagesize = beginPosition.HasValue && endPosition.HasValue ? endPosition.Value - beginPosition.Value + 1 : -1;

            // 6. 排序 
            string orderjunc = defaultSort;
            // A custom sort is accepted only if every character is a letter, digit or underscore,
            // so a column name such as saledate_one_num passes but "branch_no desc" falls back to
            // the default. The filter is applied inside ret before ROW_NUMBER is read, so rn
            // counts only matching rows; with beginPosition 21 and endPosition 40 the batch ends
            // with "AND rn >= 21 AND rn <= 40" and returns up to 20 rows.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) orderjunc = sort;

            // 7. 总合成SQL
            string sqlExecute = string.Format(@"set ARITHABORT ON; {0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ", procsql, sql, orderjunc, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "", beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "", endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // 8. 数据查询
            DbContextTransaction transaction = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            // ReadUncommitted lets the report read without waiting on locks held by other writers,
            // at the cost of possibly seeing uncommitted data.
            try
            {
                // Entity Framework maps result columns to DTO properties by name; the select
                // supplies only the raw counts and branch fields, so every percent and conversion
                // property stays 0 until AfterQuery runs.
                DbRawSqlQuery<RptVipPurchaseConversionForBranchDTO> sqls = this.Repository.Database.SqlQuery<RptVipPurchaseConversionForBranchDTO>(sqlExecute, param.ToArray());
                // ToList forces the query to execute while the transaction is still open, before
                // Commit.
                List<RptVipPurchaseConversionForBranchDTO> ret = sqls.ToList<RptVipPurchaseConversionForBranchDTO>();
                transaction.Commit();

                // Ratios are computed after the commit and touch only the in-memory rows, not the
                // database.
                AfterQuery(ret);

                return ret;
            }
            catch (Exception ex)
            {
                // The transaction is rolled back and the original exception is rethrown to the
                // caller.
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                if (transaction != null)
                    ((IDisposable)transaction).Dispose();
            }
        }

        /// <summary>
        /// Each percent is a stage count divided by n_vip_num, and each conversion divides a stage
        /// by the stage before it, all rounded to 4 decimals with decimal arithmetic. For example,
        /// n_vip_num 200, saledate_one_num 50 and saledate_two_num 20 give saledate_one_num_percent
        /// 0.25 and saledate_two_num_conversion 0.4. Any zero denominator leaves its field at 0.
        /// The first-stage conversion uses the same formula as its percent.
        /// </summary>
        private void AfterQuery(List<RptVipPurchaseConversionForBranchDTO> ret)
        {
            // A null or empty list is left untouched.
            if (ret != null && ret.Count > 0)
            {
                foreach (RptVipPurchaseConversionForBranchDTO item in ret)
                {
                    if (item.n_vip_num > 0)
                    {
                        item.saledate_one_num_percent = Math.Round(item.saledate_one_num / item.n_vip_num, 4);
                        item.saledate_two_num_percent = Math.Round(item.saledate_two_num / item.n_vip_num, 4);
                        item.saledate_three_num_percent = Math.Round(item.saledate_three_num / item.n_vip_num, 4);
                        item.saledate_for_num_percent = Math.Round(item.saledate_for_num / item.n_vip_num, 4);
                        item.saledate_mfor_num_percent = Math.Round(item.saledate_mfor_num / item.n_vip_num, 4);
                        item.openid_sum_percent = Math.Round(item.openid_sum / item.n_vip_num, 4);

                        item.saledate_one_num_conversion = Math.Round(item.saledate_one_num / item.n_vip_num, 4);
                    }
                    if (item.saledate_one_num > 0)
                    {
                        item.saledate_two_num_conversion = Math.Round(item.saledate_two_num / item.saledate_one_num, 4);
                    }
                    if (item.saledate_two_num > 0)
                    {
                        item.saledate_three_num_conversion = Math.Round(item.saledate_three_num / item.saledate_two_num, 4);
                    }
                    if (item.saledate_three_num > 0)
                    {
                        item.saledate_for_num_conversion = Math.Round(item.saledate_for_num / item.saledate_three_num, 4);
                    }
                    if (item.saledate_for_num > 0)
                    {
                        item.saledate_mfor_num_conversion = Math.Round(item.saledate_mfor_num / item.saledate_for_num, 4);
                    }
                }
            }
        }

        /// <summary>
        /// Only a timestamp is returned and row is left unset. Export reads this time as the end of
        /// today's range, so a later export covers the same window that was on screen.
        /// </summary>
        public override ReportSumDTO<RptVipPurchaseConversionForBranchDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            
            return new ReportSumDTO<RptVipPurchaseConversionForBranchDTO>() { time = DateTime.Now };
        }

        /// <summary>
        /// Uses the same batch shape as Query, but returns COUNT(1) plus the sums from
        /// GetSumSqlString over the filtered det rows in a DataTable. It opens its own
        /// SqlConnection from the context's connection string instead of using the context.
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // 1. SQL
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procsql = GetProcSqlString();

            // 2. 统计SQL
            string sumsql = GetSumSqlString();

            // 3. 筛选
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            // 4. 参数集
            List<SqlParameter> param = GetParams(conditions, null);

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // 5. 总合成SQL
            string sqlExecute = string.Format(@"set ARITHABORT ON; {0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ", procsql, sql, !string.IsNullOrEmpty(sumsql) ? "," + sumsql : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            // 6. 数据查询
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            // A newly constructed SqlConnection starts closed, so this opens it before the
            // transaction is begun.
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            SqlTransaction transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(sqlExecute, conn, transaction);
                // The command timeout is 360 seconds.
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(param.ToArray());

                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // Fill runs the whole batch, and the single summary row lands in dt.
                da.Fill(dt);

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
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();

            // A missing or blank beginDate falls back to 1900-01-01 00:00:00, which leaves the
            // range unbounded at the start.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begindate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dt1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begindate.HasValue) dt1 = begindate.Value;
                param.Add(new SqlParameter("@from", dt1)); // 开始时戳
            }
            else param.Add(new SqlParameter("@from", new DateTime(1900, 1, 1, 0, 0, 0)));

            // A missing or blank endDate falls back to 9999-01-01 00:00:00.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? enddate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dt_end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (enddate.HasValue)
                {
                    // An end date on or after today's date, with time supplied, uses that exact
                    // timestamp. Any other end date D becomes D 23:59:59, so the whole of that day
                    // is included except the fraction of its last second.
                    if (DateTime.Compare(enddate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    { // 当天查询结果，令结束时戳为服务器时间
                        dt_end = time.Value;
                    }
                    else
                    { // 结束时戳为23:59:59
                        dt_end = enddate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@to", dt_end)); // 结束时戳
            }
            else param.Add(new SqlParameter("@to", new DateTime(9999, 1, 1, 0, 0, 0)));

            // The branch number becomes a prefix pattern, for example "01" becomes "01%", and a
            // missing key gives "%".
            if (conditions.ContainsKey("branch_no"))
            {
                // 门店
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else param.Add(new SqlParameter("@branch_no", "%"));

            // The saleId condition becomes a prefix pattern in the same way as branch_no, with "%"
            // when absent.
            if (conditions.ContainsKey("saleId"))
            {
                // 向导员
                param.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            else param.Add(new SqlParameter("@sale_id", "%"));

            return param;
        }

        /// <summary>
        /// The named arguments are bound to the SqlParameters of the same names from GetParams. The
        /// method is virtual, so a subclass can supply a different call.
        /// </summary>
        protected virtual string GetProcSqlString()
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("execute pr_vip_buy_conversion_branch @from=@from,@to=@to,@branch_no=@branch_no,@sale_id=@sale_id;");
            return sbSql.ToString();
        }

        #region Override
        /// <summary>
        /// All arguments are ignored. The selected column names must equal the DTO property names
        /// for Entity Framework to map them.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // 预存过程不存在，代码会出错
            string initsql = @"select 
                        n_vip_num,
	                    saledate_one_num,
	                    saledate_two_num,
	                    saledate_three_num,
	                    saledate_for_num,
	                    saledate_mfor_num,
	                    openid_sum,
	                    branch_no,
	                    branch_name
                    from ##RptVipPurchaseConversionForBranch";
            return initsql;
        }

        /// <summary>
        /// Only raw counts are summed, and this text is appended after COUNT(1) in QuerySum's
        /// select list. Ratios cannot be summed and are not produced here.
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

        /// <summary>
        /// This string already carries a direction. Query appends ASC or DESC only when a sort was
        /// requested.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        // Export
        public override bool Export(string sort, bool asc, ReportSumDTO<RptVipPurchaseConversionForBranchDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                // Reusing the timestamp from the summary keeps the exported time range equal to
                // the one used when the report was displayed.
                DateTime? time = null; if (sum != null) time = sum.time;
                // 获取数据
                List<RptVipPurchaseConversionForBranchDTO> datas = this.Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                // An empty result is reported through error instead of producing an empty file.
                if (datas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(datas);

                // 统计行
                if (sum != null && sum.row != null)
                {
                    // Totals are rebuilt from the exported rows, and ratios are recomputed from
                    // those totals rather than averaged. For example, branches with 100 and 300
                    // VIPs and first-stage counts of 40 and 60 give 100/400 = 0.25, not the mean
                    // of 0.4 and 0.2, which is 0.3.
                    RptVipPurchaseConversionForBranchDTO sumvipdto = new RptVipPurchaseConversionForBranchDTO();

                    foreach (RptVipPurchaseConversionForBranchDTO d in datas)
                    {
                        sumvipdto.n_vip_num += d.n_vip_num;
                        sumvipdto.saledate_one_num += d.saledate_one_num;
                        sumvipdto.saledate_two_num += d.saledate_two_num;
                        sumvipdto.saledate_three_num += d.saledate_three_num;
                        sumvipdto.saledate_for_num += d.saledate_for_num;
                        sumvipdto.saledate_mfor_num += d.saledate_mfor_num;
                        sumvipdto.openid_sum += d.openid_sum;
                    }
                    if (sumvipdto.n_vip_num > 0)
                    {
                        sumvipdto.saledate_one_num_percent = Math.Round(sumvipdto.saledate_one_num / sumvipdto.n_vip_num, 4);
                        sumvipdto.saledate_two_num_percent = Math.Round(sumvipdto.saledate_two_num / sumvipdto.n_vip_num, 4);
                        sumvipdto.saledate_three_num_percent = Math.Round(sumvipdto.saledate_three_num / sumvipdto.n_vip_num, 4);
                        sumvipdto.saledate_for_num_percent = Math.Round(sumvipdto.saledate_for_num / sumvipdto.n_vip_num, 4);
                        sumvipdto.saledate_mfor_num_percent = Math.Round(sumvipdto.saledate_mfor_num / sumvipdto.n_vip_num, 4);
                        sumvipdto.openid_sum_percent = Math.Round(sumvipdto.openid_sum / sumvipdto.n_vip_num, 4);

                        sumvipdto.saledate_one_num_conversion = Math.Round(sumvipdto.saledate_one_num / sumvipdto.n_vip_num, 4);
                    }
                    if (sumvipdto.saledate_one_num > 0)
                    {
                        sumvipdto.saledate_two_num_conversion = Math.Round(sumvipdto.saledate_two_num / sumvipdto.saledate_one_num, 4);
                    }
                    if (sumvipdto.saledate_two_num > 0)
                    {
                        sumvipdto.saledate_three_num_conversion = Math.Round(sumvipdto.saledate_three_num / sumvipdto.saledate_two_num, 4);
                    }
                    if (sumvipdto.saledate_three_num > 0)
                    {
                        sumvipdto.saledate_for_num_conversion = Math.Round(sumvipdto.saledate_for_num / sumvipdto.saledate_three_num, 4);
                    }
                    if (sumvipdto.saledate_for_num > 0)
                    {
                        sumvipdto.saledate_mfor_num_conversion = Math.Round(sumvipdto.saledate_mfor_num / sumvipdto.saledate_for_num, 4);
                    }
                    // The caller's sum.row is replaced by the recomputed totals, which are
                    // appended as the last data row.
                    sum.row = sumvipdto;
                    HandleExportSumDatas(sum.row);
                    datas.Add(sum.row);
                }

                Dictionary<string, ExcelColumnFormatter> dicFormatter = CreateExcelColumnFormatterDic();
                Dictionary<string, string> dicStyles = CreateExcelColumnStyleDic();
                // Columns are written in orderIndex order, whatever order the caller passed them
                // in.
                List<ExcelColumn> expCols = columns.OrderBy(e => e.orderIndex).ToList();

                filePath = createExcel(datas, expCols, dicFormatter, dicStyles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is turned into its message and a false result instead of
                // propagating.
                error = ex.Message;
                return false;
            }
        }


        #endregion

    }

    #region DTO

    /// <summary>
    /// Counts are declared as decimal, so the divisions in AfterQuery and Export give fractional
    /// ratios instead of truncating to whole numbers.
    /// </summary>
    public class RptVipPurchaseConversionForBranchDTO : BaseReportDTO
    {
        // 门店编号
        public string branch_no { get; set; }
        // 门店名称
        public string branch_name { get; set; }
        // 一月购买
        public decimal n_vip_num { get; set; }

        // 前2个月购买一次
        public decimal saledate_one_num { get; set; }
        // 占比
        public decimal saledate_one_num_percent { get; set; }
        // 购买转化率
        public decimal saledate_one_num_conversion { get; set; }

        // 前二个月购买二次
        public decimal saledate_two_num { get; set; }
        // 占比
        public decimal saledate_two_num_percent { get; set; }
        // 购买转化率
        public decimal saledate_two_num_conversion { get; set; }

        // 前3个月购买3次
        public decimal saledate_three_num { get; set; }
        // 占比
        public decimal saledate_three_num_percent { get; set; }
        // 购买转化率
        public decimal saledate_three_num_conversion { get; set; }

        // 前4个月购买4次
        public decimal saledate_for_num { get; set; }
        // 占比
        public decimal saledate_for_num_percent { get; set; }
        // 购买转化率
        public decimal saledate_for_num_conversion { get; set; }

        // 前3个月购买4次及以上
        public decimal saledate_mfor_num { get; set; }
        // 占比
        public decimal saledate_mfor_num_percent { get; set; }
        // 购买转化率
        public decimal saledate_mfor_num_conversion { get; set; }

        // 绑定openid总数
        public decimal openid_sum { get; set; }
        // openid占比
        public decimal openid_sum_percent { get; set; }
    }
    #endregion

}
