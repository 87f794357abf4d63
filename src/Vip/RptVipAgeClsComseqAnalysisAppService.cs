/*
 * Builds a paged member report and its totals row from one of five stored procedures, chosen by
 * the "flag" condition. QueryDynamic and QueryDynamicSum read the login context from
 * whereCondition the same way. Each then sends one SQL batch: the procedure call from
 * GetSPSqlString with parameters from GetSPParams, then a CTE over the select that GetSqlString
 * builds on the global temporary table ##RptVipAgeClsComseqAnalysis. The list query numbers the
 * rows and cuts out a page. The sum query counts the rows and adds the column sums from
 * GetDynamicSumSqlString. Both build their column lists from the same section list, so grid rows
 * and totals share column names.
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
    public class RptVipAgeClsComseqAnalysisAppService : BaseReportAppService<RptVipAgeClsComseqAnalysisDTO>
    {
        #region 查询

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="beginPosition">开始行</param>
        /// <param name="endPosition">结束行</param>
        /// <param name="sort">排序</param>
        /// <param name="asc">升序</param>
        /// <param name="conditions">查询条件</param>
        /// <param name="whereCondition">特殊处理条件</param>
        /// <param name="time">接口调用时间</param>
        /// <returns>DataTable格式数据</returns>
        public override System.Data.DataTable QueryDynamic(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition, DateTime? time)
        {
            // Each login value starts empty or false and only changes when its key is present with
            // a non-null value, so a missing key never throws here.
            string currentOperId = string.Empty;
            string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty;
            bool isAreaLogin = false;
            string currentAreaNo = string.Empty;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null)
                    currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null)
                    currentBranchTradeType = whereCondition["loginTradeType"].ToString(); ;
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null)
                    isAreaLogin = whereCondition["isArea"].TryBool();
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null)
                    currentAreaNo = whereCondition["areaNo"].ToString();

                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null)
                    currentOperId = whereCondition["currentOperId"].ToString();
            }

            // An unknown or missing "flag" gives an empty string here, which makes the check below
            // throw before any SQL is sent.
            string spPath = GetSPSqlString(conditions);

            // The time argument is passed as null, so GetSPParams always turns a given end date
            // into 23:59:59 of that day, never the call time.
            var spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spPath))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // A null position is sent as "0"; the row range itself is applied by the rn bounds in
            // the batch text below, not by these parameters.
            spParams.Add(new SqlParameter("@beginPosition", beginPosition.HasValue ? beginPosition.Value.ToString() : "0"));
            spParams.Add(new SqlParameter("@endPosition", endPosition.HasValue ? endPosition.Value.ToString() : "0"));
            // A DBNull @sumFlag marks this as the detail query; QueryDynamicSum sends 1 instead.
            spParams.Add(new SqlParameter("@sumFlag", DBNull.Value));

            var condition = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var defaultSort = GetDefaultSort();

            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(condition))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // The requested sort is used only if every character is a letter, digit or underscore.
            // It is then bracketed as a column name, for example "branch_no" becomes [branch_no];
            // otherwise the default "cond_id asc" stays.
            string usableSort = defaultSort;
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                usableSort = "[" + sort.Replace("]", "]]") + "]";

            // One batch runs the procedure first and then reads its results. ROW_NUMBER numbers
            // the filtered rows in sort order, and the inclusive bounds take the page; for example
            // begin 11 and end 20 return rows 11 through 20, ten rows. A null bound drops that
            // side of the limit.
            string sqlstring = string.Format(
              @"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                 spPath,
                 condition,
                 usableSort,
                 string.IsNullOrEmpty(sort) ? "" : (asc ? "ASC" : "DESC"),
                 string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter),
                 beginPosition == null ? "" : string.Format(" AND rn >= {0}", beginPosition.Value),
                 endPosition == null ? "" : string.Format(" AND rn <= {0}", endPosition.Value));

            // The connection is not opened here; SqlDataAdapter.Fill opens a closed connection for
            // the fill and closes it afterwards.
            SqlCommand cmd = new SqlCommand(sqlstring, new SqlConnection(this.Repository.Database.Connection.ConnectionString));
            // The timeout is in seconds, so the whole batch, procedure included, has six minutes.
            cmd.CommandTimeout = 360;
            cmd.Parameters.AddRange(spParams.ToArray());
            DataSet ds = new DataSet();
            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            sda.Fill(ds);

            // Only the first result table is returned, which in this batch is the paged SELECT.
            return ds.Tables[0];
        }

        /// <summary>
        /// 创建动态合计
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="whereCondition"></param>
        /// <returns></returns>
        public override ReportDynamicSumDTO CreateReportDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            // The time stamp is set even when the query returns no rows, so callers always get a
            // result object with a time.
            ReportDynamicSumDTO result = new ReportDynamicSumDTO();
            DataTable dt = QueryDynamicSum(conditions, whereCondition);
            if (dt != null && dt.Rows.Count > 0)
            {
                result.dt = dt;
                DataRow dr = dt.Rows[0];
                List<string> dynamicPropNames = new List<string>();
                foreach (DataColumn item in dt.Columns)
                {
                    // Every column of the totals row is collected, including total, so
                    // SyncDynamicPropertyValue can copy each sum to the result by its column name.
                    dynamicPropNames.Add(item.ColumnName.ToString());
                }

                // "total" is the COUNT(1) column from QueryDynamicSum, the number of filtered rows
                // across all pages.
                result.total = dr["total"].TryInt();
                base.SyncDynamicPropertyValue(result, dr, dynamicPropNames);
            }
            result.time = DateTime.Now;
            return result;
        }

        /// <summary>
        /// 查询动态合计
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="whereCondition"></param>
        /// <returns></returns>
        private DataTable QueryDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            // Same login parsing as QueryDynamic, so the totals see the same branch, area and
            // operator scope as the grid.
            string currentOperId = string.Empty;
            string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty;
            bool isAreaLogin = false;
            string currentAreaNo = string.Empty;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null)
                    currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null)
                    currentBranchTradeType = whereCondition["loginTradeType"].ToString(); ;
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null)
                    isAreaLogin = whereCondition["isArea"].TryBool();
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null)
                    currentAreaNo = whereCondition["areaNo"].ToString();

                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null)
                    currentOperId = whereCondition["currentOperId"].ToString();
            }

            string spPath = GetSPSqlString(conditions);

            var spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spPath))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // Both positions are DBNull here because the totals cover every filtered row, not one
            // page.
            spParams.Add(new SqlParameter("@beginPosition", DBNull.Value));
            spParams.Add(new SqlParameter("@endPosition", DBNull.Value));
            spParams.Add(new SqlParameter("@sumFlag", 1));

            var condition = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // With no sections this is empty, and the comma is left out below, so the result holds
            // only total.
            var sumSql = GetDynamicSumSqlString(conditions, whereCondition);

            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(condition))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // The filter is applied exactly as in QueryDynamic, so the count and sums match the
            // rows the grid can page through.
            string sqlstring = string.Format(
             @"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                spPath,
                condition,
                (string.IsNullOrEmpty(sumSql) ? "" : ("," + sumSql)),
                string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter));

            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            // The batch runs inside a ReadUncommitted transaction. It commits after the fill,
            // rolls back if the fill throws, and disposes both the transaction and the connection
            // in every case.
            SqlTransaction sqlTrans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(sqlstring, conn, sqlTrans);
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(spParams.ToArray());
                DataTable dt = new DataTable();
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);
                sqlTrans.Commit();
                return dt;
            }
            catch (Exception e)
            {
                sqlTrans.Rollback();
                throw e;
            }
            finally
            {
                if (sqlTrans != null)
                    sqlTrans.Dispose();
                conn.Dispose();
            }
        }
        #endregion

        #region 构建相关参数

        /// <summary>
        /// Each parameter is added only when its key is present, but GetSPSqlString names all six
        /// of them in the exec. So the conditions must carry beginDate, endDate, beginDate2,
        /// endDate2, branchNo and clsNo for the batch to declare every variable.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var spParams = new List<SqlParameter>();
            // ToObject<string>() is trimmed before the check, so a blank value leaves @from out
            // instead of sending a default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // The 1900 start only applies if the non-blank value still converts to a null
                // DateTime.
                DateTime from = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate != null)
                    from = beginDate.Value;
                spParams.Add(new SqlParameter("@from", from));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime to = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate != null)
                {
                    // If the end date is today or later and a call time is given, the range ends
                    // at that time. Otherwise a midnight end date is moved to 23:59:59 of the same
                    // day, so the whole last day counts.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                        to = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }

                spParams.Add(new SqlParameter("@to", to));
            }
            // beginDate2 and endDate2 form the comparison period, sent as @from_last and @to_last
            // with the same defaults and end-of-day rule as the current period.
            if (conditions.ContainsKey("beginDate2") && !string.IsNullOrEmpty(conditions["beginDate2"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate2"].ToObject<DateTime?>();
                DateTime from = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate != null)
                    from = beginDate.Value;
                spParams.Add(new SqlParameter("@from_last", from));
            }
            if (conditions.ContainsKey("endDate2") && !string.IsNullOrEmpty(conditions["endDate2"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate2"].ToObject<DateTime?>();
                DateTime to = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate != null)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                        to = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }

                spParams.Add(new SqlParameter("@to_last", to));
            }
            if (conditions.ContainsKey("branchNo"))
            {
                // The trimmed value is sent with % appended, so a branch number such as 01 becomes
                // 01%, and an empty value becomes just %.
                spParams.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("clsNo"))
            {
                // The class number gets the same trailing %, so an empty value becomes just %.
                spParams.Add(new SqlParameter("@cls_no", conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            return spParams;
        }


        #endregion

        #region 构建sql字符串

        protected string GetSPSqlString(Dictionary<string, JToken> conditions)
        {
            // Flags "0" to "4" each pick one procedure. All five take the same six named
            // parameters, so only the name changes in the exec text.
            if (conditions.ContainsKey("flag"))
            {
                string spName = string.Empty;
                string spValue = conditions["flag"].ToObject<string>();
                switch (spValue)
                {
                    case "0":
                        spName = "pr_vip_agecls_comseq_analyze";
                        break;
                    case "1":
                        spName = "pr_vip_agecls_comseq_note";
                        break;
                    case "2":
                        spName = "pr_vip_agecls_comseq_saleamount";
                        break;
                    case "3":
                        spName = "pr_vip_agecls_comseq_saleqty";
                        break;
                    case "4":
                        spName = "pr_vip_agecls_comseq_profit";
                        break;
                    default:
                        return string.Empty;
                }
                // The statement ends in a semicolon because the calling batch puts a WITH clause
                // right after it.
                return string.Format("exec {0} @from=@from,@to=@to,@from_last=@from_last,@to_last=@to_last,@branch_no=@branch_no,@cls_no=@cls_no;", spName);
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 拼装SqlString
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员编码</param>
        /// <param name="currentBranchNo">当前仓库</param>
        /// <param name="currentBranchTradeType">当前仓库商品经营类别</param>
        /// <param name="isAreaLogin">是否是区域经理登录</param>
        /// <param name="currentAreaNo">当前区域</param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // Sections are fetched again on every call, and GetDynamicSumSqlString fetches them
            // too. The detail and totals column lists stay aligned only if both calls see the same
            // sections.
            var sections = new CommonAppService().GetAllBabySections();
            sb.Append("select cond_id,branch_no,branch_name");
            if (sections != null && sections.Count > 0)
            {
                foreach (var item in sections)
                {
                    // For every section id the select adds qty_, last_ and rate_ columns, for
                    // example qty_5, last_5 and rate_5 for id 5.
                    sb.Append(string.Format(",qty_{0}", item.section_id));
                    sb.Append(string.Format(",last_{0}", item.section_id));
                    // The rate is the change against the comparison period, (qty - last) / last,
                    // rounded to 4 places. For example qty 120 and last 100 give 0.2 when the
                    // columns hold decimals, and a last of 0 gives 0.0 so no division by zero
                    // runs.
                    sb.Append(string.Format(",case when last_{0}=0 then 0.0 else ROUND((qty_{0}-last_{0})/last_{0},4) end as rate_{0}", item.section_id));
                }
                // The OTHE columns come after the section columns and are added only when at least
                // one section exists. With no sections the select returns only cond_id, branch_no
                // and branch_name.
                sb.Append(",qty_OTHE");
                sb.Append(",last_OTHE");
                sb.Append(",case when last_OTHE=0 then 0.0 else ROUND((qty_OTHE-last_OTHE)/last_OTHE,4) end as rate_OTHE");
            }
            // The table is a global temporary table. The select reads it after the exec in the
            // same batch, so it only works in that order.
            sb.Append(" from ##RptVipAgeClsComseqAnalysis");

            return sb.ToString();
        }

        /// <summary>
        /// 动态合计sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="whereCondition"></param>
        /// <returns></returns>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            StringBuilder sb = new StringBuilder();
            var sections = new CommonAppService().GetAllBabySections();
            if (sections != null && sections.Count > 0)
            {
                foreach (var item in sections)
                {
                    // Every sum is wrapped in isnull(..., 0), so a section with no rows totals 0
                    // instead of NULL.
                    sb.Append(string.Format("isnull(sum(qty_{0}),0) as qty_{0},", item.section_id));
                    sb.Append(string.Format("isnull(sum(last_{0}),0) as last_{0},", item.section_id));
                    // The total rate is worked out from the summed qty and last, not by adding up
                    // row rates. For example rows of 10/5 and 30/15 give (40 - 20) / 20.
                    sb.Append(string.Format("case when isnull(sum(last_{0}),0)=0 then 0.0 else ROUND((isnull(sum(qty_{0}),0)-isnull(sum(last_{0}),0))/isnull(sum(last_{0}),0),4) end as rate_{0},", item.section_id));
                }
                sb.Append("isnull(sum(qty_OTHE),0) as qty_OTHE,");
                sb.Append("isnull(sum(last_OTHE),0) as last_OTHE,");
                // The OTHE rate is the last item and has no trailing comma, which closes the list
                // that follows "COUNT(1) AS total," in the sum query.
                sb.Append("case when isnull(sum(last_OTHE),0)=0 then 0.0 else ROUND((isnull(sum(qty_OTHE),0)-isnull(sum(last_OTHE),0))/isnull(sum(last_OTHE),0),4) end as rate_OTHE");
            }
            return sb.ToString();
        }

        protected override string GetSumSqlString()
        {
            // This report sends its totals through GetDynamicSumSqlString, so the fixed sum SQL is
            // empty.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            // Used as the ORDER BY when the caller gives no sort, or one with characters other
            // than letters, digits and underscores.
            return "cond_id asc";
        }

        #endregion

        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            // Both columns get the system amount format for Excel export. Dictionary.Add throws if
            // the caller has already put either key in the dictionary.
            dic.Add("M_amount", base.SysSettingSrv.GetAmountFormat());
            dic.Add("N_amount", base.SysSettingSrv.GetAmountFormat());
        }
    }
}
