/*
 * Builds a report of VIP members' first few purchases, the last purchase date and total spend, and
 * returns paged rows or a totals row. Both Query and QuerySum put the stored procedure call from
 * GetProcSqlString first in one SQL batch, ahead of a CTE that selects from
 * ##RptVipPurchaseConversionForVip, so the procedure runs before that table is read. GetParams
 * supplies the six parameters the procedure call names, and the same list is passed to each batch.
 * Both reads run inside a ReadUncommitted transaction. HandleExportDatas rewrites openid into a
 * bound or unbound label for export.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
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
    /// <summary>
    /// 会员消费转化统计表
    /// </summary>
    public class RptVipPurchaseConversionForVipAppService : BaseReportAppService<RptVipPurchaseConversionForVipDTO>
    {
        /// <summary>
        /// 重载列表查询方法QUERY
        /// </summary>
        public override List<RptVipPurchaseConversionForVipDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            //获得需要用来查询的SQL
            string sql = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procsql = this.GetProcSqlString();

            //获得需要用来查询的参数
            List<SqlParameter> sqlParams = this.GetParams(conditions, time);

            //获得创建新的默认排序字段
            string defaultSort = this.GetDefaultSort();

            //获得过滤条件
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            //获得需要用来查询的SQL
            if (sql == null || sql == "") { throw new System.ArgumentNullException("sql查询语句", Message.ArgNull); }
            int beginp = beginPosition != null && endPosition != null ? beginPosition.Value : -1;
            int p = beginPosition != null && endPosition != null ? endPosition.Value - beginPosition.Value + 1 : -1;

            string defstr = defaultSort;
            // The caller's sort column is used only if every character is a letter, digit or
            // underscore, so "card_id" is accepted and "card_id desc" falls back to the default
            // sort.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) defstr = sort;

            // The filter is applied inside ret, before rn is read, so row numbers count only
            // filtered rows; paging is inclusive on both ends, so begin 21 and end 40 returns rn
            // 21 through 40. ASC or DESC is added only when a sort was given, leaving the default
            // sort's own directions in place otherwise.
            var querySql = string.Format(@"set ARITHABORT ON; {0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF "
                    , procsql
                   , sql
                   , defstr
                   , !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : ""
                   , !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""
                   , beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : ""
                   , endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
            );

            // The transaction is opened before the query runs and is committed or rolled back in
            // every path below.
            DbContextTransaction trans = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);

            try
            {
                // The parameter array must hold every name the procedure call uses, because the
                // call and the CTE run as one batch.
                DbRawSqlQuery<RptVipPurchaseConversionForVipDTO> query = Repository.Database.SqlQuery<RptVipPurchaseConversionForVipDTO>(querySql, sqlParams.ToArray());
                List<RptVipPurchaseConversionForVipDTO> ret = query.ToList();
                // ToList runs the query and reads all rows before the commit, because
                // DbRawSqlQuery does not run until it is enumerated.
                trans.Commit();

                return ret;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                // Dispose runs after both the commit path and the rollback path.
                if (trans != null) trans.Dispose();
            }
        }

        /// <summary>
        /// 重载统计DTO方法
        /// </summary>
        public override ReportSumDTO<RptVipPurchaseConversionForVipDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // With an empty result, the returned object keeps its default total and row, and only
            // time is set.
            ReportSumDTO<RptVipPurchaseConversionForVipDTO> sum = new ReportSumDTO<RptVipPurchaseConversionForVipDTO>();
            DataTable dt = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the first row is read, because the totals batch returns a single aggregate
                // row.
                DataRow row = dt.Rows[0];
                //汇总行记录数
                sum.total = row["total"].TryInt();

                //基础报表DTO的汇总
                base.SyncPropertyValue(sum.row, row);

                // Level 0 marks this row as the root summary, not as a detail row.
                sum.row.level = 0;//根汇总
            }

            sum.time = DateTime.Now;
            return sum;
        }

        /// <summary>
        /// Opens its own SqlConnection from the context's connection string so it can set a
        /// 360-second command timeout and fill a DataTable with columns such as total.
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //获得需要用来查询的SQL
            string sql = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procsql = this.GetProcSqlString();
            string sumsql = this.GetSumSqlString();

            //获得过滤条件
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            //获得需要用来查询的参数
            List<SqlParameter> sqlParams = this.GetParams(conditions, null);

            //获得需要用来查询的SQL
            if (sql == null || sql == "") { throw new System.ArgumentNullException("sql查询语句", Message.ArgNull); }


            // Uses the same filter as Query but no paging, so COUNT(1) and the sums cover every
            // filtered row.
            var querySql = string.Format(@"set ARITHABORT ON; {0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  "
                   , procsql
                   , sql
                   , !string.IsNullOrEmpty(sumsql) ? "," + sumsql : ""
                   , !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""
            );

            SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            // The transaction must be created on this connection, and the command below is bound
            // to it.
            SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

            try
            {
                SqlCommand cmd = new SqlCommand(querySql, conn, trans);
                cmd.CommandTimeout = 360;//6分钟
                // The same parameters go to the procedure call at the head of the batch.
                cmd.Parameters.AddRange(sqlParams.ToArray());
                DataTable dt = new DataTable();
                SqlDataAdapter dap = new SqlDataAdapter(cmd);
                dap.Fill(dt);
                trans.Commit();

                return dt;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                if (trans != null) trans.Dispose();
                // The connection is disposed after the transaction, so the connection opened above
                // is closed in every path.
                conn.Dispose();
            }
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // A missing or blank beginDate becomes 1900-01-01 00:00, so no lower bound is applied
            // in practice.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue)
                    beginTime = beginDate.Value;
                //开始时间
                sqlParams.Add(new SqlParameter("@from", beginTime));
            }
            else sqlParams.Add(new SqlParameter("@from", new DateTime(1900, 01, 01, 00, 00, 00)));

            // A missing or blank endDate becomes 9999-01-01, so no upper bound is applied in
            // practice.
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate.HasValue)
                {
                    // An end date of today or later, when time is given, is cut to time; any other
                    // end date covers that whole day.
                    var compareValue = DateTime.Compare(endDate.Value, DateTime.Now.Date);
                    if (compareValue >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // A date parsed at 00:00 moves to 23:59:59 of the same day, so sales on
                        // the end day are included.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                //结束时间
                sqlParams.Add(new SqlParameter("@to", endTime));
            }
            else sqlParams.Add(new SqlParameter("@to", new DateTime(9999, 01, 01, 00, 00, 00)));

            // A trailing % is added to the value, so an absent branch gives just "%" and a given
            // branch gives its value followed by %.
            if (conditions.ContainsKey("branch_no"))
            {
                //门店
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else sqlParams.Add(new SqlParameter("@branch_no", "%"));

            // Gets the same trailing % as branch_no; an absent saleId gives "%".
            if (conditions.ContainsKey("saleId"))
            {
                //导购员工号
                sqlParams.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            else sqlParams.Add(new SqlParameter("@sale_id", "%"));

            // Card type also gets the trailing %, and an absent cardType gives "%".
            if (conditions.ContainsKey("cardType"))
            {
                //卡类型
                sqlParams.Add(new SqlParameter("@card_type", conditions["cardType"].ToObject<string>().Trim() + "%"));
            }
            else sqlParams.Add(new SqlParameter("@card_type", "%"));

            // buy_count is the only parameter that can be DBNull, passed when no buyCount
            // condition is given.
            if (conditions.ContainsKey("buyCount"))
            {
                //消费周期内消费次数
                sqlParams.Add(new SqlParameter("@buy_count", conditions["buyCount"].ToObject<int>()));
            }
            else sqlParams.Add(new SqlParameter("@buy_count", DBNull.Value));

            return sqlParams;
        }

        protected virtual string GetProcSqlString()
        {
            StringBuilder sb = new StringBuilder();
             // Each @name here must match a parameter built in GetParams, or the batch fails when
             // it runs.
             sb.Append("execute pr_vip_buy_conversion_detail @from=@from,@to=@to,@branch_no=@branch_no,@sale_id=@sale_id,@card_type=@card_type,@buy_count=@buy_count;");
            return sb.ToString();
        }

        /// <summary>
        /// 定义查询的SQL
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // These columns are the ones the DTO is filled from in Query, and the ones the sort,
            // filter and sum expressions refer to.
            return @"select 
                        card_id,
	                    vip_name,
	                    card_type,
	                    card_type_name,
	                    mobile,
	                    branch_no,
	                    branch_name,
	                    sale_id,
	                    sale_name,
	                    openid,
	                    saledate_one,
	                    saleone_flowno,
	                    saleone_saleamt,
	                    saledate_two,
	                    saletwo_flowno,
	                    saletwo_saleamt,
	                    saledate_three,
	                    salethree_flowno,
	                    salethree_saleamt,
	                    saledate_for,
	                    salefour_flowno,
	                    salefour_saleamt,
	                    saledate_last,
	                    consum_amt
                    from ##RptVipPurchaseConversionForVip";
        }

        //重载统计列的SQL
        protected override string GetSumSqlString()
        {
            // Each aggregate is given the same name as its detail column, so the totals row can be
            // copied onto the DTO's fields by name.
            return @"SUM(saleone_saleamt) AS saleone_saleamt,
                    SUM(saletwo_saleamt) AS saletwo_saleamt,
                    SUM(salethree_saleamt) AS salethree_saleamt,
                    SUM(salefour_saleamt) AS salefour_saleamt,
                    SUM(consum_amt) AS consum_amt";
        }

        /// <summary>
        /// 创建默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Used when no valid sort is given; it already states its own directions, so no
            // direction is added to it.
            return "branch_no asc, card_id asc";
        }

        /// <summary>
        /// Changes openid in place on each item: a null or empty value becomes the unbound label,
        /// and any other value becomes the bound label. A null or empty list is left unchanged.
        /// </summary>
        protected override void HandleExportDatas(List<RptVipPurchaseConversionForVipDTO> lst)
        {
            if (lst != null && lst.Count > 0) {
                foreach (var item in lst) {
                    if (string.IsNullOrEmpty(item.openid)) {
                        item.openid = "未绑定";
                    }
                    else {
                        item.openid = "已绑定";
                    }
                }
            }
        }
    }
}
