/*
 * Produces a per-branch VIP report over a date range by sending one SQL batch that first executes
 * the stored procedure pr_vip_newmake_num_date and then selects from the global temporary table
 * ##RptVipBranchSummaryForDate. QueryDynamic returns one page of rows, numbered with ROW_NUMBER.
 * CreateReportDynamicSum calls QueryDynamicSum to get a row count and per-column sums over the
 * same rows. Both query methods read the login values from whereCondition, build the procedure
 * arguments with GetSPParams and build the inner select with GetSqlString, whose qty_ columns
 * follow the baby sections loaded through CommonAppService. The procedure call and the select must
 * stay in one command text so that the select runs right after the call on the same connection.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
	/// <summary>
	/// Report service whose overrides supply the procedure text, its parameters, the select list,
	/// the sum columns and the default sort, which the two query methods combine into one batch.
	/// </summary>
	public class RptVipBranchSummaryForDateAppService:BaseReportAppService<RptVipBranchSummaryForDateDTO>
	{
        /// <summary>
        /// 动态获取列表
        /// </summary>
        /// <param name="beginPosition"></param>
        /// <param name="endPosition"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="conditions"></param>
        /// <param name="whereCondition"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public override DataTable QueryDynamic(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition, DateTime? time)
        {
            // Login values default to empty strings and false when whereCondition is null or
            // empty, or when a key is missing or holds null.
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
                    currentBranchTradeType = whereCondition["loginTradeType"].ToString();

                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null)
                    isAreaLogin = SIConverter.TryBool(whereCondition["isArea"]);

                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null)
                    currentAreaNo = whereCondition["areaNo"].ToString();

                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null)
                    currentOperId = whereCondition["currentOperId"].ToString();

            }

            string spSqlString = GetSPSqlString();
            // Time is passed as null, so GetSPParams always takes its 23:59:59 branch for an end
            // date, even when that date is today or later.
            List<SqlParameter> spOperParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (String.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // A missing position is sent to the procedure as "0", and the outer WHERE on rn is
            // then left out entirely.
            spOperParams.Add(new SqlParameter("@beginPosition", beginPosition.HasValue ? beginPosition.Value.ToString() : "0"));
            spOperParams.Add(new SqlParameter("@endPosition", endPosition.HasValue ? endPosition.Value.ToString() : "0"));

            // A null @sumFlag together with the positions marks a page query. QueryDynamicSum
            // instead sends 1 and null positions.
            spOperParams.Add(new SqlParameter("@sumFlag", DBNull.Value));


            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo,currentBranchTradeType, isAreaLogin, currentAreaNo);

            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            // The checked filter text goes into the ret CTE as an AND clause, so ROW_NUMBER
            // numbers only the rows that pass the filter.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (String.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string orderby = defaultSort;
            // A caller's sort is used only if every character is a letter, digit or underscore.
            // For example, "branch_no" is accepted, while "branch_no desc" contains a space and
            // falls back to "cond_id asc".
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) orderby = sort;


            // For example, sort "branch_no", asc false, begin 1 and end 20 give "... ORDER BY
            // branch_no DESC ... SELECT * FROM ret WHERE 1=1 AND rn >= 1 AND rn <= 20".
            string execSql = string.Format(@"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}", spSqlString, sqlStr, orderby, (!string.IsNullOrEmpty(sort)) ? (asc ? "ASC" : "DESC") : "",
                   !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                   beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                   endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // The connection is left closed here. SqlDataAdapter.Fill opens a closed connection
            // itself and closes it again when it is done.
            SqlCommand sqlCommand = new SqlCommand(execSql, new SqlConnection(Repository.Database.Connection.ConnectionString));
            // Allows up to 360 seconds, because the procedure and the select run as one command.
            sqlCommand.CommandTimeout = 360;
            sqlCommand.Parameters.AddRange(spOperParams.ToArray());
            DataSet dataSet = new DataSet();
            SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
            sqlAdapter.Fill(dataSet);


            // Only the first result set of the batch is returned.
            return dataSet.Tables[0];
        }
        /// <summary>
        /// 创建报表动态统计信息
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public override ReportDynamicSumDTO CreateReportDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            ReportDynamicSumDTO dto = new ReportDynamicSumDTO();

            // When no row comes back, dto keeps its default dt and total, and only time is set.
            DataTable dt = QueryDynamicSum(conditions, whereCondition);
            if (dt != null && dt.Rows.Count > 0)
            {
                dto.dt = dt;
                DataRow dr = dt.Rows[0];
                List<string> columns = new List<string>();
                foreach (DataColumn dc in dt.Columns)
                    columns.Add(dc.ColumnName.ToString());
                // total is the COUNT(1) alias produced by QueryDynamicSum. The remaining columns
                // are the qty_ sums, whose names depend on the baby sections.
                dto.total = SIConverter.TryInt(dr["total"]);

                SyncDynamicPropertyValue(dto, dr, columns);
            }
            dto.time = DateTime.Now;
            return dto;
        }

        /// <summary>
        /// Parses the login values in the same way as QueryDynamic, but builds an aggregate over
        /// det using the same filter. It runs on a connection it opens itself, inside a
        /// ReadUncommitted transaction that it commits after the fill.
        /// </summary>
        private DataTable QueryDynamicSum(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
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
                    currentBranchTradeType = whereCondition["loginTradeType"].ToString();

                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null)
                    isAreaLogin = SIConverter.TryBool(whereCondition["isArea"]);

                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null)
                    currentAreaNo = whereCondition["areaNo"].ToString();

                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null)
                    currentOperId = whereCondition["currentOperId"].ToString();
            }
            string spSqlString = GetSPSqlString();
            List<SqlParameter> spOperParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            spOperParams.Add(new SqlParameter("@beginPosition", DBNull.Value));
            spOperParams.Add(new SqlParameter("@endPosition", DBNull.Value));
            spOperParams.Add(new SqlParameter("@sumFlag", 1));

            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string dynamicSumStr = GetDynamicSumSqlString(conditions, whereCondition);

            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // For example, with sections S1 and S2 this gives "SELECT COUNT(1) AS total
            // ,isnull(sum(qty_S1),0) as qty_S1,... FROM det WHERE 1=1 AND <filter>". With no
            // sections, only total is selected.
            string execSql = string.Format(@"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}", spSqlString, sqlStr, !string.IsNullOrEmpty(dynamicSumStr) ? "," + dynamicSumStr : "",
                   !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");


            SqlConnection connection = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            // ReadUncommitted lets the reads go ahead without waiting for shared locks, and they
            // may see rows that other sessions have not yet committed.
            SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand sqlCommand = new SqlCommand(execSql, connection, transaction);
                sqlCommand.CommandTimeout = 360;
                sqlCommand.Parameters.AddRange(spOperParams.ToArray());
                DataTable dataTable = new DataTable();
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
                sqlAdapter.Fill(dataTable);
                transaction.Commit();
                return dataTable;
            }
            catch (Exception ex)
            {
                // On any failure the transaction is rolled back and the exception is raised again.
                // The finally block disposes the transaction and the connection on both paths.
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
                connection.Dispose();
            }
        }

        #region 覆写方法
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
		{
			 List<SqlParameter> param = new List<SqlParameter>();
			// @from is added only when the key exists and its trimmed text is not empty. If the
			// value then converts to a null date, @from becomes 1900-01-01 00:00:00.
			if(conditions.ContainsKey("beginDate")&& !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
				DateTime from = new DateTime(1900, 01, 01,00,00,00);
				if (beginDate.HasValue) from = beginDate.Value;

				param.Add(new SqlParameter("@from", from));
			}
			if(conditions.ContainsKey("endDate")&& !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
				DateTime to = new DateTime(9999, 01, 01,00,00,00);
				if (endDate.HasValue)
				{
					// For example, an end date of today or later together with a time value sends
					// that exact time as @to. Otherwise a date at midnight becomes that same day
					// at 23:59:59. An unparsed value keeps 9999-01-01.
					if (DateTime.Compare(endDate.Value,DateTime.Now.Date)>=0 && time.HasValue)//如果结束日期等于当前日期或者大于当前日期并且传过来的时间不为空 则赋值时间类型参数为该时间
					{
						to = time.Value;
					}
					else  //如果结束日期小于当前日期 则赋初始值时间参数，时分秒为23:59:59
					{
						DateTime itime = endDate.Value;
						itime = itime.AddHours(23);
						itime = itime.AddMinutes(59);
						to = itime.AddSeconds(59);
					}
				}
				
				
				param.Add(new SqlParameter("@to", to));
			}
			
			if(conditions.ContainsKey("branch_no"))
			{
				// branch_no, saleId and card_type get a trailing "%" after trimming, so "001"
				// becomes "001%". babySex is sent trimmed with no "%". A key that holds null makes
				// Trim throw.
				param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
			}        
			if(conditions.ContainsKey("saleId"))
			{
				param.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim()+"%"));
			}        
			if(conditions.ContainsKey("babySex"))
			{
				param.Add(new SqlParameter("@baby_sex", conditions["babySex"].ToObject<string>().Trim()));
			}        
			if(conditions.ContainsKey("card_type"))
			{
				param.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()+"%"));
			}
			
			return param;
		}
		
		protected override string GetSPSqlString()
		{
			// Arguments are bound by name, so their order here does not have to follow the
			// procedure's own declaration order.
			return "execute pr_vip_newmake_num_date @from=@from,@to=@to,@branch_no=@branch_no,@sale_id=@sale_id,@baby_sex=@baby_sex,@card_type=@card_type;";
		}

		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			StringBuilder sb = new StringBuilder();

            // The sections are loaded on each call, and GetDynamicSumSqlString loads them again.
            // The select and sum column lists match only if both calls see the same sections.
            List<t_vip_baby_section_set> babySections = new CommonAppService().GetAllBabySections();
            sb.Append("select cond_id,branch_no,branch_name,oper_date_gi");
            if (babySections != null && babySections.Count > 0)
            {
                foreach (t_vip_baby_section_set sd in babySections)
                {
                    // For example, sections S1 and S2 give "select
                    // cond_id,branch_no,branch_name,oper_date_gi,qty_S1,qty_S2,qty_OTHE,qty_all
                    // from ##RptVipBranchSummaryForDate". With no sections, qty_OTHE and qty_all
                    // are left out as well.
                    sb.Append(string.Format(",qty_{0}", sd.section_id));
                }
                sb.Append(",qty_OTHE,qty_all");
            }
            sb.Append(" from ##RptVipBranchSummaryForDate");

            return sb.ToString();
		}

        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            StringBuilder sbDynamic = new StringBuilder();
            List<t_vip_baby_section_set> babySections = new CommonAppService().GetAllBabySections();
            if (babySections != null && babySections.Count > 0)
            {
                foreach (t_vip_baby_section_set sd in babySections)
                {
                    // isnull makes a sum over no rows come back as 0 instead of NULL. Each section
                    // entry ends with a comma, and qty_all comes last without one, so the list is
                    // well formed. With no sections the string is empty.
                    sbDynamic.Append(string.Format("isnull(sum(qty_{0}),0) as qty_{0},", sd.section_id));
                }
                sbDynamic.Append("isnull(sum(qty_OTHE),0) as qty_OTHE,");
                sbDynamic.Append("isnull(sum(qty_all),0) as qty_all");
            }
            return sbDynamic.ToString();
        }


		protected override string GetSumSqlString()
		{
			// Returns no text. QueryDynamicSum builds its sums from GetDynamicSumSqlString and
			// never calls this method.
			return string.Empty;
		}

		protected override string GetDefaultSort()
		{
			// Already contains its direction. QueryDynamic uses it when sort is empty or is
			// rejected by the character check.
			return "cond_id asc";
		}
        #endregion
    }
}
