/*
 * Lists the individual VIP records behind one cell of the conversion report. Query runs a stored
 * procedure that takes branch, flag, current-or-contrast and temp table parameters, then reads the
 * global temp table it fills. Rows are numbered with ROW_NUMBER, so paging counts individual
 * records. GetParams passes the four condition values through unchanged, GetSqlString supplies the
 * column list and GetDefaultSort the fallback order. CreateReportSum gives only a timestamp and no
 * totals.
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
    public class RptVipDevelopmentTransformationInfoAppService : BaseReportAppService<RptVipDevelopmentTransformationInfoDTO>
    {
        #region IReportAppService实现
        /// <summary>
        /// Positions here count individual rows, because ROW_NUMBER gives each record its own rn.
        /// Rows are returned as read, with no regrouping or renumbering.
        /// </summary>
        public override List<RptVipDevelopmentTransformationInfoDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sqlCommand = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procSqlCommand = GetProcSqlString();
            List<SqlParameter> parameters = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();
            string condition = string.Empty;
            // The filter is applied in the same SELECT that numbers the rows, so numbering covers
            // only rows that pass it.
            if (conditions.ContainsKey("filter"))
                condition = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlCommand))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string _sort = defaultSort;
            // A requested sort key is accepted only if it consists solely of letters, digits and
            // underscores, such as "card_id"; otherwise the default is used.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                _sort = sort;
            // The procedure runs first in the same batch, so the temp table exists for the CTE.
            // Rows are numbered before the rn range is applied, so beginPosition 11 and
            // endPosition 20 return the 11th to 20th rows in sort order.
            string strSQL = string.Format("set ARITHABORT ON; {0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ",
                procSqlCommand,
                sqlCommand,
                _sort,
                !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "",
                !string.IsNullOrEmpty(condition) ? string.Format("AND {0}", condition) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
            // The query runs under READ UNCOMMITTED and commits after ToList; a failure rolls back
            // and rethrows, and finally disposes the transaction.
            var dbTran = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                var query = this.Repository.Database.SqlQuery<RptVipDevelopmentTransformationInfoDTO>(strSQL, parameters.ToArray());
                List<RptVipDevelopmentTransformationInfoDTO> dtos = query.ToList();
                dbTran.Commit();
                return dtos;
            }
            catch (Exception err)
            {
                dbTran.Rollback();
                throw err;
            }
            finally
            {
                dbTran?.Dispose();
            }
        }

        public override ReportSumDTO<RptVipDevelopmentTransformationInfoDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // No totals are built; only the current time is returned.
            return new ReportSumDTO<RptVipDevelopmentTransformationInfoDTO>() { time=DateTime.Now};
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
            // Each parameter is added only when its key is present. Values are passed as given,
            // without the trimming or trailing % that the summary report adds to branch_no.
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no"))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>()));
            }
            if (conditions.ContainsKey("flag"))
            {
                parameters.Add(new SqlParameter("@flag", conditions["flag"].ToObject<string>()));
            }
            if (conditions.ContainsKey("curr_or_cont"))
            {
                parameters.Add(new SqlParameter("@curr_or_cont", conditions["curr_or_cont"].ToObject<string>()));
            }
            if (conditions.ContainsKey("temp_table"))
            {
                parameters.Add(new SqlParameter("@temp_table", conditions["temp_table"].ToObject<string>()));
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
            // The call names all four parameters, so conditions must contain branch_no, flag,
            // curr_or_cont and temp_table for it to bind.
            sb.Append(@"execute pr_vip_conversion_rate_vipinfo @branch_no=@branch_no,@flag=@flag,@curr_or_cont=@curr_or_cont,@temp_table=@temp_table;");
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
            // Selects from the global temp table that the procedure fills earlier in the same
            // batch.
            string sq = @"select 
                        card_id,
                        vip_name,
                        vip_sex,
                        birthday,
                        mobile,
                        live_place,
                        saledate_one,
                        saledate_two,
                        saledate_three,
                        saledate_last,
                        branch_no,
                        branch_name,
                        oper_date,
                        sale_id,
                        sale_name
                    from ##RptVipDevelopmentTransformationInfo";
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
            // Fallback order when the requested sort key is empty or rejected.
            return @"card_id asc";
        }
        #endregion
    }
}
