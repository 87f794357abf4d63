/*
 * Builds a per-branch VIP development and conversion report. Query runs one SQL batch: it executes
 * a stored procedure with the date-range and branch parameters from GetParams, then reads the
 * procedure's global temp table through the SELECT from GetSqlString. The batch ranks rows by
 * branch and pages on that rank. ConvertToRealDTO then folds the flag rows of each branch into one
 * wide row with four groups of current, contrast and ratio fields. Export reuses Query without
 * paging, appends a total row when one was supplied, prefixes column titles by group and writes
 * the workbook.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Reads long-format rows (branch, flag, current and contrast counts, ratio) but returns the
    /// pivoted RptVipDevelopmentTransformationRealDTO to callers.
    /// </summary>
    public class RptVipDevelopmentTransformationAppService : BaseReportAppService<RptVipDevelopmentTransformationRealDTO>
    {
        #region IReportAppService实现
        /// <summary>
        /// beginPosition and endPosition are branch ranks, not row positions, because every flag
        /// row of the same branch shares one DENSE_RANK value; the returned rows are renumbered so
        /// that rn continues from beginPosition.
        /// </summary>
        public override List<RptVipDevelopmentTransformationRealDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sqlCommand = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procSqlCommand = GetProcSqlString();
            List<SqlParameter> parameters = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();
            string condition = string.Empty;
            // The filter goes into the same SELECT that computes the rank, so ranks are counted
            // only over rows that pass it.
            if (conditions.ContainsKey("filter"))
                condition = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlCommand))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string _sort = defaultSort;
            // Only the two branch columns are accepted as sort keys; anything else keeps the
            // default. Direction is appended only when the key differs from the default text, so
            // sort "branch_no" with asc false gives "ORDER BY branch_no DESC, branch_no", while
            // the default gives "branch_no asc, branch_no".
            if (sort == "branch_no" || sort == "branch_name")
                _sort = sort;
            // The procedure call runs first in the same batch, so the temp table it fills exists
            // when the CTE reads it. branch_no is the tie-breaker inside the rank, so branches
            // with equal sort values still get distinct ranks. Ordering by rn keeps each branch's
            // rows adjacent.
            string strSQL = string.Format("set ARITHABORT ON; {0}; WITH det AS({1}), ret AS (SELECT DENSE_RANK() OVER(ORDER BY {2} {3}, branch_no) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ORDER BY rn ; set ARITHABORT OFF ",
                procSqlCommand,
                sqlCommand,
                _sort,
                _sort != defaultSort ? asc ? "ASC" : "DESC" : "",
                !string.IsNullOrEmpty(condition) ? string.Format("AND {0}", condition) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
            // Reads run under READ UNCOMMITTED, and the transaction is committed only after ToList
            // has fully materialized the results.
            var dbTran = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                var query = this.Repository.Database.SqlQuery<RptVipDevelopmentTransformationDTO>(strSQL, parameters.ToArray());
                List<RptVipDevelopmentTransformationDTO> dtos = query.ToList();
                dbTran.Commit();
                // Conversion happens after the commit because it works only on the in-memory list.
                var realDtos = ConvertToRealDTO(dtos);
                // ConvertToRealDTO numbers groups from 1, so this offset restores ranks relative
                // to the page; with beginPosition 21, the first branch on the page gets rn 1 + 20
                // = 21.
                if (beginPosition.HasValue)
                    foreach (var realDto in realDtos)
                        realDto.rn += beginPosition.Value - 1;
                return realDtos;
            }
            catch (Exception err)
            {
                // Rolls back and rethrows; the finally block disposes the transaction on both the
                // success and failure paths.
                dbTran.Rollback();
                throw err;
            }
            finally
            {
                dbTran?.Dispose();
            }
        }

        /// <summary>
        /// 把数据转为RealDTO，并合并数据
        /// </summary>
        /// <param name="dtos"></param>
        /// <returns></returns>
        private List<RptVipDevelopmentTransformationRealDTO> ConvertToRealDTO(List<RptVipDevelopmentTransformationDTO> dtos)
        {
            // Null or empty input yields an empty list rather than null.
            List<RptVipDevelopmentTransformationRealDTO> result = new List<RptVipDevelopmentTransformationRealDTO>();

            if (dtos != null)
            {
                if (dtos.Count > 0)
                {
                    // Running number, one per branch group, starting at 1.
                    var r = 1L;
                    // 根据门店分组
                    var groups = from d in dtos
                                 group d by new { d.branch_no, d.branch_name } into g
                                 select g;

                    // Grouping keeps the order in which each branch first appears, so the output
                    // follows the rank order of the SQL result.
                    var list = groups.ToList();
                    foreach (var item in list)
                    {
                        var real = new RptVipDevelopmentTransformationRealDTO();
                        real.rn = r++;
                        real.branch_no = item.Key.branch_no;
                        real.branch_name = item.Key.branch_name;

                        // Each flag value selects one of the four field groups. A branch with no
                        // row for a flag keeps that group's default values, and if a flag repeats
                        // for a branch, only its first row is used.
                        var zc = item.FirstOrDefault(x => x.flag == "注册会员");
                        if (zc != null)
                        {
                            real.zc_current_num = zc.current_num;
                            real.zc_contrast_num = zc.contrast_num;
                            real.zc_ratio = zc.ratio;
                        }
                        var yx = item.FirstOrDefault(x => x.flag == "有效会员");
                        if (yx != null)
                        {
                            real.yx_current_num = yx.current_num;
                            real.yx_contrast_num = yx.contrast_num;
                            real.yx_ratio = yx.ratio;
                        }
                        var zh = item.FirstOrDefault(x => x.flag == "会员转换率");
                        if (zh != null)
                        {
                            real.zh_current_num = zh.current_num;
                            real.zh_contrast_num = zh.contrast_num;
                            real.zh_ratio = zh.ratio;
                        }
                        var yywxf = item.FirstOrDefault(x => x.flag == "一年未消费会员");
                        if (yywxf != null)
                        {
                            real.yywxf_current_num = yywxf.current_num;
                            real.yywxf_contrast_num = yywxf.contrast_num;
                            real.yywxf_ratio = yywxf.ratio;
                        }
                        // One output row per branch, however many flag rows it had.
                        result.Add(real);
                    }
                }
            }
            return result;
        }

        public override ReportSumDTO<RptVipDevelopmentTransformationRealDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Builds no totals, only the current time. Export passes that time to Query, and
            // GetParams uses it as the end bound when the chosen end date is today or later.
            return new ReportSumDTO<RptVipDevelopmentTransformationRealDTO>() { time=DateTime.Now};
        }

        #endregion

        #region 取数

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A parameter is added only when its key is present and its trimmed text is non-empty;
            // a blank date adds nothing.
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime? dt;
            //请选择时间段
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dt = conditions["beginDate"].ToObject<DateTime?>();
                // When the conversion yields no value, a fixed early lower bound is used instead.
                DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                    from = dt.Value;

                parameters.Add(new SqlParameter("@from", from));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime to = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    // An end date of today or later is capped at the supplied time instead of the
                    // end of that day; without a time, it falls through to the end-of-day case.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                    {
                        // Otherwise the bound moves to 23:59:59 on the end day, so records from
                        // that whole day are included.
                        to = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@to", to));
            }
            //对比时间段
            if (conditions.ContainsKey("beginDate2") && !string.IsNullOrEmpty(conditions["beginDate2"].ToObject<string>().Trim()))
            {
                dt = conditions["beginDate2"].ToObject<DateTime?>();
                DateTime contrast_from = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                    contrast_from = dt.Value;

                parameters.Add(new SqlParameter("@contrast_from", contrast_from));
            }
            // The comparison range follows the same rules as the main range, including the cap at
            // the supplied time.
            if (conditions.ContainsKey("endDate2") && !string.IsNullOrEmpty(conditions["endDate2"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate2"].ToObject<DateTime?>();
                DateTime contrast_to = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        contrast_to = time.Value;
                    }
                    else
                        contrast_to = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@contrast_to", contrast_to));
            }
            if (conditions.ContainsKey("branch_no"))
            {
                // The branch number is trimmed and given a trailing %, so it acts as a prefix
                // pattern; "01" becomes "01%".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        /// <summary>
        /// 设置存储过程sql
        /// </summary>
        /// <returns></returns>
        protected virtual string GetProcSqlString()
        {
            StringBuilder sb = new StringBuilder();
            // The call names all five parameters, so beginDate, endDate, beginDate2, endDate2 and
            // branch_no must each be supplied for it to bind.
            sb.Append(@"execute pr_vip_conversion_rate @from=@from,@to=@to,@contrast_from=@contrast_from,@contrast_to=@contrast_to,@branch_no=@branch_no;");
            return sb.ToString();
        }

        /// <summary>
        /// 设置取数sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Reads the global temp table that the procedure fills earlier in the same batch;
            // Query wraps this SELECT in the ranking CTE.
            string sq = @"select 
                        branch_no,
                        branch_name,
	                    flag,
	                    current_num,
	                    contrast_num,
	                    ratio
                    from ##RptVipDevelopmentTransformation";
            return sq;
        }
        /// <summary>
        /// 设置汇总sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // This report has no sum query.
            string sq = string.Empty;
            return sq;
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Query also compares the requested key against this exact text to decide whether to
            // append a direction.
            return @"branch_no asc";
        }
        #endregion

        #region 导出
        public override bool Export(string sort, bool asc, ReportSumDTO<RptVipDevelopmentTransformationRealDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                // The time from CreateReportSum is passed on, so exported end bounds match those
                // of the on-screen query.
                DateTime? time = !(sum is null) ? sum.time : null;
                // Null positions fetch every branch without paging.
                List<RptVipDevelopmentTransformationRealDTO> dtos = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                if (dtos.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                HandleExportDatas(dtos);

                // A total row is built only when the caller sent one. It sums the count fields
                // across all branches; the ratio fields and the conversion-rate group are not
                // summed and keep their defaults.
                if (sum != null && sum.row != null)
                {
                    var _sum = new RptVipDevelopmentTransformationRealDTO();
                    foreach (var dto in dtos)
                    {
                        _sum.zc_current_num += dto.zc_current_num;
                        _sum.zc_contrast_num += dto.zc_contrast_num;
                        _sum.yx_current_num += dto.yx_current_num;
                        _sum.yx_contrast_num += dto.yx_contrast_num;
                        _sum.yywxf_current_num += dto.yywxf_current_num;
                        _sum.yywxf_contrast_num += dto.yywxf_contrast_num;
                    }

                    sum.row = _sum;

                    HandleExportSumDatas(sum.row);
                    // The total is appended after HandleExportSumDatas, so it becomes the last row
                    // of the sheet.
                    dtos.Add(sum.row);
                }

                // Each prefix matches the flag text that ConvertToRealDTO uses for that field
                // group, so exported headers name their group; fields without these prefixes keep
                // their titles.
                foreach (var column in columns)
                {
                    if (column.field.StartsWith("zh_"))
                    {
                        column.title = "会员转换率_" + column.title;
                    }
                    else if (column.field.StartsWith("yywxf_"))
                    {
                        column.title = "一年未消费会员_" + column.title;
                    }
                    else if (column.field.StartsWith("yx_"))
                    {
                        column.title = "有效会员_" + column.title;
                    }
                    else if (column.field.StartsWith("zc_"))
                    {
                        column.title = "注册会员_" + column.title;
                    }
                }

                var dict_field_formatter = CreateExcelColumnFormatterDic();
                var dict_field_style = CreateExcelColumnStyleDic();

                // Columns are written in orderIndex order, not in the order received.
                var _columns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(dtos, _columns, dict_field_formatter, dict_field_style, conditions);
                return true;
            }
            catch (Exception e)
            {
                // Any failure is reported through error with a false result rather than thrown.
                error = e.Message;
                return false;
            }
        }
        #endregion
    }
}
