/*
 * Builds a paged staff report and its totals from one SQL Server batch per query. Each batch is
 * the stored procedure call from GetSPSqlString followed by a SELECT over the global temporary
 * table ##RptVipSalemanSummary. That table's quantity columns are one per baby section from
 * GetAllBabySections, plus qty_OTHE and qty_all. QueryDynamic and QueryDynamicSum both read the
 * login context from whereCondition, build the procedure parameters with GetSPParams and prepend
 * the procedure call to the GetSqlString SELECT, so both run on one command and connection.
 * QueryDynamic adds sorting and ROW_NUMBER paging, while QueryDynamicSum, reached through
 * CreateReportDynamicSum, counts the filtered rows and sums each quantity column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 员工宝贝数统计应用服务类
    /// </summary>
    public class RptVipSalemanSummaryAppService : BaseReportAppService<RptVipSalemanSummaryDTO>
    {
        /// <summary>
        /// Returns one page of rows. beginPosition and endPosition are inclusive row numbers in the
        /// sorted, filtered result. A null bound is left out of the SQL, while the procedure side
        /// still receives "0" for it.
        /// </summary>
        public override DataTable QueryDynamic(int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition, DateTime? time)
        {
            //当前操作员
            string currentOperId = string.Empty;
            //门店标识
            string currentBranchNo = string.Empty;
            //门店类型
            string loginBranchTradeType = string.Empty;
            //区域标识
            bool isAreaLogin = false;
            //所在区域标识
            string currentAreaNo = string.Empty;
            // Missing or null keys keep the defaults above. isArea goes through TryBool, and the
            // other values become strings.
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null)
                    currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null)
                    loginBranchTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null)
                    isAreaLogin = whereCondition["isArea"].TryBool();
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null)
                    currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null)
                    currentOperId = whereCondition["currentOperId"].ToString();
            }
            // An empty procedure text throws before any SQL runs. The GetSPSqlString override
            // below always returns its execute statement.
            string spSqlString = GetSPSqlString();//存储过程
            List<SqlParameter> spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo,
               isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            // The paging values and @sumFlag are appended after GetSPParams, which does not create
            // them. The positions are sent as text, so 21 becomes "21".
            spParams.Add(new SqlParameter("@beginPosition", beginPosition.HasValue ? beginPosition.Value.ToString() : "0"));
            spParams.Add(new SqlParameter("@endPosition", endPosition.HasValue ? endPosition.Value.ToString() : "0"));
            spParams.Add(new SqlParameter("@sumFlag", DBNull.Value));
            string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, loginBranchTradeType, isAreaLogin, currentAreaNo);//主查询语句
            string defaultSortString = GetDefaultSort();//默认排序
            string filter = string.Empty;
            // The grid filter passes through GridFilter.Checked. When it is non-empty it becomes
            // an AND clause on the det rows, so it applies before numbering.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string finalSortingString = defaultSortString;//最终排序
            // A caller's sort is used only when it is non-empty and made up solely of letters,
            // digits and underscores. A single column name such as qty_all is taken, but "qty_all
            // desc" or "a,b" fall back to the default.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                finalSortingString = sort;

            // The batch runs the procedure, wraps the GetSqlString SELECT as det and numbers the
            // filtered rows as rn in the chosen order. It then keeps rn within the bounds, so
            // beginPosition 11 and endPosition 20 add AND rn >= 11 AND rn <= 20 and give at most
            // ten rows. ASC or DESC is added only when sort is non-empty.
            string sqlString4Data = string.Format(@"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                spSqlString, sqlString, finalSortingString, (string.IsNullOrEmpty(sort) ? "" : (asc ? "ASC" : "DESC")), string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter),
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");//主查询语句
            // SqlDataAdapter.Fill opens the closed connection for the call and closes it
            // afterwards. The 360-second timeout covers the procedure and the read together.
            SqlCommand command4Data = new SqlCommand(sqlString4Data, new SqlConnection(Repository.Database.Connection.ConnectionString));
            command4Data.CommandTimeout = 360;
            command4Data.Parameters.AddRange(spParams.ToArray());
            DataSet ds4Data = new DataSet();
            SqlDataAdapter adpt4Data = new SqlDataAdapter(command4Data);
            adpt4Data.Fill(ds4Data);
            return ds4Data.Tables[0];
        }

        /// <summary>
        /// 动态报表-动态合计
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public override ReportDynamicSumDTO CreateReportDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            // The DTO is filled only when the sum query returns a row. It then keeps the whole
            // table, takes total from the first row, and hands that row and every column name to
            // SyncDynamicPropertyValue.
            ReportDynamicSumDTO dto = new ReportDynamicSumDTO();
            DataTable dt = QueryDynamicSum(conditions, whereCondition);
            if (dt != null && dt.Rows.Count > 0)
            {
                dto.dt = dt;
                
                DataRow dr = dt.Rows[0];
                List<string> dynamicColumnList = new List<string>();
                foreach (DataColumn dc in dt.Columns)
                {
                    dynamicColumnList.Add(dc.ColumnName.ToString());
                }
                // total is the COUNT(1) column produced by QueryDynamicSum, converted with TryInt.
                dto.total = dr["total"].TryInt();
                SyncDynamicPropertyValue(dto, dr, dynamicColumnList);//同步动态属性值

            }
            // time is stamped on every call, including when no row came back and the other fields
            // keep their defaults.
            dto.time = DateTime.Now;
            return dto;
        }

        /// <summary>
        /// 动态报表-动态合计
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        private DataTable QueryDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            //当前操作员
            string currentOperId = string.Empty;
            //门店标识
            string currentBranchNo = string.Empty;
            //门店类型
            string loginBranchTradeType = string.Empty;
            //区域标识
            bool isAreaLogin = false;
            //所在区域标识
            string currentAreaNo = string.Empty;
            // Uses the same login-context extraction as QueryDynamic. loginBranchTradeType is only
            // passed on to GetSqlString.
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null)
                    currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null)
                    loginBranchTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null)
                    isAreaLogin = whereCondition["isArea"].TryBool();
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null)
                    currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null)
                    currentOperId = whereCondition["currentOperId"].ToString();
            }
            string spSqlString = GetSPSqlString();//存储过程
            List<SqlParameter> spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo,
                isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            // For totals both paging values are DBNull and @sumFlag is 1. No row numbering or
            // bounds are applied, so the count and sums cover every filtered row.
            spParams.Add(new SqlParameter("@beginPosition", DBNull.Value));
            spParams.Add(new SqlParameter("@endPosition", DBNull.Value));
            spParams.Add(new SqlParameter("@sumFlag", 1));
            string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, loginBranchTradeType, isAreaLogin, currentAreaNo);//主查询语句
            string dynamicSumSqlString = GetDynamicSumSqlString(conditions, whereCondition);//动态合计语句
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // Selects COUNT(1) AS total plus the section sums over the same det rows and filter as
            // the page query. With section ids 1 and 2 the list continues ,isnull(sum(qty_1),0) as
            // qty_1 and so on through qty_all. With no sections the sum text is empty, the comma
            // is dropped and only total is returned.
            string sqlString4CountSum = string.Format("{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                spSqlString, sqlString, string.IsNullOrEmpty(dynamicSumSqlString) ? "" : "," + dynamicSumSqlString,
                string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter));//主查询语句，获取统计分页总记录数、金额合计

            // Unlike QueryDynamic, this opens its own connection and reads under a READ
            // UNCOMMITTED transaction. The read therefore does not wait on other sessions' locks
            // and can see their uncommitted rows.
            SqlConnection connection4CountSum = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (connection4CountSum.State != ConnectionState.Open)
            {
                connection4CountSum.Open();
            }
            SqlTransaction transaction4CountSum = connection4CountSum.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand command4CountSum = new SqlCommand(sqlString4CountSum, connection4CountSum, transaction4CountSum);
                command4CountSum.CommandTimeout = 360;
                command4CountSum.Parameters.AddRange(spParams.ToArray());
                DataTable dt4CountSum = new DataTable();
                SqlDataAdapter adpt4CountSum = new SqlDataAdapter(command4CountSum);
                adpt4CountSum.Fill(dt4CountSum);
                // The commit after Fill ends the transaction before the table is returned. The
                // finally block disposes the transaction and the connection on both success and
                // failure.
                transaction4CountSum.Commit();
                return dt4CountSum;
            }
            catch (Exception ex)
            {
                // On any failure the transaction is rolled back and the exception is thrown again
                // to the caller.
                transaction4CountSum.Rollback();
                throw ex;
            }
            finally
            {
                if (transaction4CountSum != null)
                    transaction4CountSum.Dispose();
                connection4CountSum.Dispose();
            }
        }

        /// <summary>
        /// 获取SqlServer参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo,
            bool isAreaLogin, string currentAreaNo)
        {
            // Builds the procedure's six filter parameters from the conditions. time matters only
            // for an end date of today or later.
            List<SqlParameter> spParams = new List<SqlParameter>();
            // A present but blank beginDate adds nothing here and is later sent as DBNull. A value
            // that converts to a null date takes the fixed early default below.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginTime = beginDate.Value;
                }

                spParams.Add(new SqlParameter("@from", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                // Both callers in this class pass null for time, so a non-null end date always
                // takes the 23:59:59 branch. An end date that converts to null keeps the
                // far-future default.
                if (endDate != null)
                {
                    //如果是当天则用time参数值，因为time参数是统一在开始前获取到的时间，可以保证取的时间值基本相同
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        //时间值取当天的23:59:59
                        endDate = endDate.Value;
                        // The input is assumed to be at midnight. An end date that already carries
                        // a time of day is shifted by the same 23 hours, 59 minutes and 59
                        // seconds.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                spParams.Add(new SqlParameter("@to", endTime));
            }
            if (conditions.ContainsKey("branch_no"))
            {
                // branch_no, saleId and card_type are trimmed and get a trailing SQL LIKE
                // wildcard, so "01" becomes "01%" and an empty value becomes "%" alone. babySex is
                // passed trimmed with no wildcard.
                spParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("saleId"))
            {
                spParams.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("babySex"))
            {
                spParams.Add(new SqlParameter("@baby_sex", conditions["babySex"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_type"))
            {
                spParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // Every argument named in the procedure call must exist as a parameter, or SQL Server
            // rejects the batch with an undeclared variable. Each name not set above is therefore
            // added as DBNull, while names already present keep their values.
            foreach (string name in new[] { "@from", "@to", "@branch_no", "@sale_id", "@baby_sex", "@card_type" })
                if (!spParams.Exists(p => p.ParameterName == name)) spParams.Add(new SqlParameter(name, DBNull.Value));
            return spParams;
        }

        #region 抽象方法

        /// <summary>
        /// 获取动态分页存储过程拼接
        /// </summary>
        /// <returns></returns>
        protected override string GetSPSqlString()
        {
            StringBuilder sqlSb = new StringBuilder();
            // The six argument names match one to one the parameters GetSPParams always supplies.
            sqlSb.Append("execute pr_vip_newmake_num_sex " +
	"@from=@from,@to=@to,@branch_no=@branch_no,@sale_id=@sale_id,@baby_sex=@baby_sex,@card_type=@card_type;");
            return sqlSb.ToString();
        }

        /// <summary>
        /// 获取动态分页语句拼接
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlSb = new StringBuilder();
            // The section list is fetched on each call, and each section adds a qty_ column named
            // by its section_id. qty_OTHE and qty_all are added only when at least one section
            // exists, so with none the SELECT ends at baby_sex.
            List<t_vip_baby_section_set> sections = new CommonAppService().GetAllBabySections();
            sqlSb.Append("select cond_id,branch_no,branch_name,sale_id,baby_sex");
            if (sections != null && sections.Count > 0)
            {
                foreach (var sec in sections)
                {
                    sqlSb.Append(string.Format(",qty_{0}", sec.section_id));
                }
                sqlSb.Append(",qty_OTHE,qty_all");
            }
            // Rows come from the global temporary table ##RptVipSalemanSummary, which is read
            // after the procedure call in the same batch.
            sqlSb.Append(" from ##RptVipSalemanSummary");
            return sqlSb.ToString();
        }

        /// <summary>
        /// 获取动态合计字段部分语句拼接
        /// </summary>
        /// <returns></returns>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            StringBuilder dynamicSumSqlStringSb = new StringBuilder();
            // Emits one summed column per section, in the same order as GetSqlString, and isnull
            // turns a sum over no rows into 0. With section ids 1 and 2 the text is
            // isnull(sum(qty_1),0) as qty_1,isnull(sum(qty_2),0) as qty_2,isnull(sum(qty_OTHE),0)
            // as qty_OTHE,isnull(sum(qty_all),0) as qty_all.
            List<t_vip_baby_section_set> sections = new CommonAppService().GetAllBabySections();
            if (sections != null && sections.Count > 0)
            {
                foreach (var sec in sections)
                {
                    dynamicSumSqlStringSb.Append(string.Format("isnull(sum(qty_{0}),0) as qty_{0},", sec.section_id));
                }
                dynamicSumSqlStringSb.Append("isnull(sum(qty_OTHE),0) as qty_OTHE,");
                dynamicSumSqlStringSb.Append("isnull(sum(qty_all),0) as qty_all");
            }
            return dynamicSumSqlStringSb.ToString();
        }

        /// <summary>
        /// 获取合计字段部分语句拼接
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // There are no fixed sum columns here; the totals for this report come from
            // GetDynamicSumSqlString instead.
            return string.Empty;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Used by QueryDynamic whenever the caller's sort is empty or rejected. cond_id is
            // always among the GetSqlString columns.
            return "cond_id asc";
        }

        #endregion
    }
}
