/*
 * Builds a daily new-membership-card count report from one SQL batch that first executes the
 * stored procedure pr_vip_newmake_numall_date and then reads the global temporary table
 * ##RptVipNewCardSummaryForDate. QueryDynamic returns one page of rows, and CreateReportDynamicSum
 * returns a single totals row through QueryDynamicSum. Both paths read the same login values from
 * whereCondition, build the procedure parameters with GetSPParams, and wrap GetSqlString's column
 * list in a CTE. The per-stage quantity columns are not fixed: GetSqlString and
 * GetDynamicSumSqlString both generate them from the baby section list, so the two must keep the
 * same column names.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using Newtonsoft.Json.Linq;
using System.Data;



namespace EVMETOR.ESHOP5.Application.Vip
{   

    /// <summary>
    /// 按日统计新建卡数
    /// </summary>
    public class RptVipNewCardSummaryForDateAppService : BaseReportAppService<RptVipNewCardSummaryForDateDTO>
    {

        /// <summary>
        /// Returns one page of report rows; beginPosition and endPosition are 1-based row numbers
        /// that bound the ROW_NUMBER value rn, and a null bound adds no limit on that side.
        /// </summary>
        public override DataTable QueryDynamic(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition = null, DateTime? time = null)
        {
            string currentOperId = string.Empty;
            string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty;
            bool isAreaLogin = false;
            string currentAreaNo = string.Empty;
            // Missing keys or null values leave the defaults above, so with no whereCondition the
            // procedure runs with empty login values.
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) currentBranchTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isAreaLogin = whereCondition["isArea"].TryBool();
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) currentOperId = whereCondition["currentOperId"].ToString();
            }
            string spSql = GetSPSqlString();
            List<SqlParameter> spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSql))
            {

                throw new ArgumentNullException("没有存储过程", EVMETOR.ESHOP5.Common.Message.ArgNull);
            }

            // The paging and sumFlag values are sent only as extra command parameters; the page
            // itself is cut by the rn bounds placed in the SQL text below.
            spParams.Add(new SqlParameter("@beginPosition", beginPosition.HasValue ? beginPosition.Value.ToString() : "0"));
            spParams.Add(new SqlParameter("@endPosition", endPosition.HasValue ? endPosition.Value.ToString() : "0"));
            spParams.Add(new SqlParameter("@sumFlag", DBNull.Value));
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            string defaultSort = GetDefaultSort();

            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", EVMETOR.ESHOP5.Common.Message.ArgNull);
            }

            string realSort = defaultSort;
            // Only a sort made of letters, digits and underscores replaces the default, since it
            // is pasted into ORDER BY as text; anything else, such as "name desc", falls back to
            // GetDefaultSort.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                realSort = sort;



            //处理临时表数据
            string pagesql = string.Format(
            "{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
            spSql, sql, realSort, string.IsNullOrEmpty(sort) ? "" : asc ? "ASC" : "DESC",
            string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter),
            beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
            endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
            );

            // Fill opens and closes the connection itself when it is closed, so this path does not
            // open it explicitly.
            SqlCommand sqlQuery = new SqlCommand(pagesql, new SqlConnection(this.Repository.Database.Connection.ConnectionString));
            sqlQuery.CommandTimeout = 360;
            sqlQuery.Parameters.AddRange(spParams.ToArray());

            DataSet ds = new DataSet();
            SqlDataAdapter myDataAdapter = new SqlDataAdapter(sqlQuery);
            myDataAdapter.Fill(ds);
            // The procedure call comes first in the batch, so the final SELECT is the table taken
            // here; whether the procedure also returns rows decides which table lands at index 0.
            return ds.Tables[0];
        }

        /// <summary>
        /// Wraps the one-row totals query in a ReportDynamicSumDTO and stamps it with the current
        /// time, even when no row came back.
        /// </summary>
        public override ReportDynamicSumDTO CreateReportDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            ReportDynamicSumDTO resultObj = new ReportDynamicSumDTO();

            DataTable dt = QueryDynamicSum(conditions, whereCondition);

            if (dt != null && dt.Rows.Count > 0)
            {
                resultObj.dt = dt;
                DataRow row = dt.Rows[0];
                List<string> columns = new List<string>();
                foreach (DataColumn clmn in dt.Columns)
                    columns.Add(clmn.ColumnName.ToString());

                // "total" is the COUNT(1) column from QueryDynamicSum; the per-stage sums are
                // copied separately by SyncDynamicPropertyValue using the row's column names.
                resultObj.total = row["total"].TryInt();

                SyncDynamicPropertyValue(resultObj, row, columns);
            }

            resultObj.time = DateTime.Now;
            return resultObj;
        }

        /// <summary>
        /// Runs the same procedure and CTE as QueryDynamic, but counts and sums all filtered rows
        /// instead of paging them.
        /// </summary>
        private DataTable QueryDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition = null)
        {
            string currentOperId = string.Empty;
            string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty;
            bool isAreaLogin = false;
            string currentAreaNo = string.Empty;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) currentBranchTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isAreaLogin = whereCondition["isArea"].TryBool();
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) currentOperId = whereCondition["currentOperId"].ToString();
            }
            string spSql = GetSPSqlString();
            List<SqlParameter> spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSql))
            {
                throw new ArgumentNullException("没有存储过程", EVMETOR.ESHOP5.Common.Message.ArgNull);
            }

            spParams.Add(new SqlParameter("@beginPosition", DBNull.Value));
            spParams.Add(new SqlParameter("@endPosition", DBNull.Value));
            // Paging bounds go as NULL and @sumFlag as 1 here, the reverse of the paged query,
            // which sends position strings and a NULL flag.
            spParams.Add(new SqlParameter("@sumFlag", 1));
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            string totalSql = GetDynamicSumSqlString(conditions, whereCondition);

            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", EVMETOR.ESHOP5.Common.Message.ArgNull);
            }

            //处理临时表数据
            string pagesql = string.Format(
            "{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
            spSql, sql,  string.IsNullOrEmpty(totalSql) ? "" : "," + totalSql,
            string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter)
            );
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            // A newly created connection is closed, so this always opens it here.
            if (!(conn.State == ConnectionState.Open))
            {
                conn.Open();
            }
            // The read runs at READ UNCOMMITTED in an explicit transaction that is committed after
            // the fill, or rolled back before the error is thrown again.
            SqlTransaction sqlTran = conn.BeginTransaction(IsolationLevel.ReadUncommitted); //设置隔离级别
            try
            {
                SqlCommand sqlQuery = new SqlCommand(pagesql, conn, sqlTran);
                sqlQuery.CommandTimeout = 360;
                sqlQuery.Parameters.AddRange(spParams.ToArray());

                DataTable dt = new DataTable();
                SqlDataAdapter myDataAdapter = new SqlDataAdapter(sqlQuery);
                myDataAdapter.Fill(dt);

                sqlTran.Commit();
                return dt;
            }
            catch (Exception ex)
            {
                sqlTran.Rollback();
                throw ex;
            }
            finally
            {
                // The transaction and connection are disposed whether the query succeeds or fails.
                if (sqlTran != null)
                    sqlTran.Dispose();
                conn.Dispose();
            }
        }


        /// <summary>
        /// Maps filter values from conditions to the six parameters named in GetSPSqlString; a key
        /// that is present but holds an empty or blank date string adds no date parameter.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {

            List<SqlParameter> spParams = new List<SqlParameter>();          

            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                // If the value does not yield a date, the lower bound falls back to 1900-01-01.
                DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    from = beginDate.Value;

                spParams.Add(new SqlParameter("@from", from));

            }


            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();

                DateTime to = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // Only when a time is supplied and the end date is today or later does the
                    // bound become that exact time; otherwise the end date is pushed to 23:59:59
                    // of its own day so the whole day is included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        //当天
                        to = time.Value;
                    }
                    else
                    {
                        to = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                spParams.Add(new SqlParameter("@to", to));

            }

            //发卡门店
            if (conditions.ContainsKey("branch_no"))
            {
                // A trailing % is appended, so "0012" becomes "0012%"; sale_id and card_type get
                // the same treatment, but baby_sex is passed as given.
                spParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            //导购员
            if (conditions.ContainsKey("saleId"))
            {
                spParams.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }

            //宝宝性别
            if (conditions.ContainsKey("babySex"))
            {
                spParams.Add(new SqlParameter("@baby_sex", conditions["babySex"].ToObject<string>().Trim()));
            }
            //会员卡类型
            if (conditions.ContainsKey("card_type"))
            {
                spParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            // The EXEC text always names all six parameters, so any that no condition supplied is
            // added as NULL; without this the command would fail on an undeclared variable.
            foreach (string name in new[] { "@from", "@to", "@branch_no", "@sale_id", "@baby_sex", "@card_type" })
                if (!spParams.Any(p => p.ParameterName == name)) spParams.Add(new SqlParameter(name, DBNull.Value));

            return spParams;
        }


        protected override string GetSPSqlString()
        {
           StringBuilder  strSql=new StringBuilder();
            // Parameter names here must match the names GetSPParams adds, since the values are
            // bound by name.
            strSql.Append("execute pr_vip_newmake_numall_date @from=@from,@to=@to,@branch_no=@branch_no,@sale_id=@sale_id,@baby_sex=@baby_sex,@card_type=@card_type;");
            return strSql.ToString();
        }


        /// <summary>
        /// 该方法用于获取查询sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId">当前登录操作员</param>
        /// <param name="currentBranchNo">当前登录门店</param>
        /// <param name="currentBranchTradeType">当前登录门店行业</param>
        /// <param name="isAreaLogin">是否区域经理登录</param>
        /// <param name="currentAreaNo">区域经理管辖门店</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlText = new StringBuilder();

            #region sqlText.append ========================  报表的各项统计
            


            #region 经理日卡量汇总

            // Each section's section_id becomes part of a column name, qty_{section_id}, and the
            // global temp table is expected to hold a column for each.
            List<t_vip_baby_section_set> sectionList = new CommonAppService().GetAllBabySections();

            sqlText.Append("select cond_id,oper_date_gi");


            if (sectionList != null && sectionList.Count > 0)
            {

                #region 追加宝宝阶段--列

                foreach (t_vip_baby_section_set section in sectionList)
                {
                    sqlText.Append(string.Format(",qty_{0}", section.section_id));

                }
                // qty_OTHE and qty_all are added only when at least one section exists; with none,
                // the query selects just cond_id and oper_date_gi.
                sqlText.Append(",qty_OTHE,qty_all");
                #endregion

            }

            #endregion

            // The double # marks a global temporary table in SQL Server, visible to other sessions
            // while it exists; this SELECT relies on it being present when the batch reaches it.
            sqlText.Append(" from ##RptVipNewCardSummaryForDate");
            #endregion


            return sqlText.ToString();

        }

        /// <summary>
        /// 报表根据该方法获取自定义动态统计字段的Sql
        /// 即CreateReportDynamicSum方法里面动态统计出来的返回对象DTO里面的自定义字段
        /// 请与DTO中的统计自定义字段,GetSqlString自定义字段保持对应一致
        /// </summary>
        /// <returns></returns>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition = null)
        {
            StringBuilder sumdt = new StringBuilder();
            #region 获取自定义动态统计Sql
            List<t_vip_baby_section_set> sectionList = new CommonAppService().GetAllBabySections();
            if (sectionList != null && sectionList.Count > 0)
            {
                foreach (t_vip_baby_section_set section in sectionList)
                {
                    // Produces one "isnull(sum(qty_X),0) as qty_X," item per section, so a stage
                    // with no rows totals 0 rather than NULL; the list ends with qty_all and no
                    // trailing comma, because QueryDynamicSum adds the leading comma.
                    sumdt.Append(string.Format("isnull(sum(qty_{0}),0) as qty_{0},", section.section_id));
                }
                sumdt.Append("isnull(sum(qty_OTHE),0) as qty_OTHE,");
                sumdt.Append("isnull(sum(qty_all),0) as qty_all");
            }
            #endregion
            return sumdt.ToString();
        }

        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        protected override string GetSumSqlString()
        {
            StringBuilder sumdt = new StringBuilder();
            return sumdt.ToString();
        }

        /// <summary>
        /// Used whenever no usable sort column was passed to QueryDynamic; it already includes its
        /// direction.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "cond_id asc";
        }

    }

    /// <summary>
    /// Declares only the date column; the dynamic qty_ columns reach callers through the DataTable,
    /// not through typed properties.
    /// </summary>
    public class RptVipNewCardSummaryForDateDTO : BaseReportDTO
    {
        public DateTime? oper_date_gi { get; set; }
    }
}
