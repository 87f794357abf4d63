/*
 * Builds and runs a per-branch year-on-year sales report against SQL Server. GetSqlPreString
 * produces a batch that fills a temp table with sales, gross profit and profit rate for the
 * requested period and the same period one year earlier. GetSqlString reads that table back. Query
 * wraps the two in a sorted, filtered and paged select, while QuerySum wraps them in a
 * count-and-sum select. GetParams supplies the date and branch parameters the batch refers to, so
 * the conditions need beginDate and endDate for the batch to run, and both paths execute inside
 * read-uncommitted transactions with ARITHABORT switched on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 销售同比分析统计表查询方案
    /// </summary>
    public class RptYearOnYearBasisAnalysisAppService : BaseReportAppService<RptYearOnYearBasisAnalysisDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptYearOnYearBasisAnalysisAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 拿到查询语句头部
        /// </summary>
        /// <returns></returns>
        protected virtual string GetSqlPreString(
           Dictionary<string, JToken> conditions,
           string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The period bounds from fn_get_time are shifted back one year with dateadd to get the
            // comparison period, and all four bounds are turned into style-120 text, the first ten
            // characters yyyy-mm-dd, for comparison with oper_date. The temp table is dropped
            // first so that SELECT INTO does not fail when the session already holds one. Because
            // the text goes through String.Format, any literal brace added to this SQL must be
            // doubled.
            StringBuilder strBuildFirst = new StringBuilder();
            // Left joins from bd keep branches with no sales, and isnull turns them into 0. Profit
            // is net amount minus net quantity times cost: amt 500, returns 50, qty 10, returned
            // 1, sent 1, cost 40 gives 450 - 10*40 = 50, and a rate of 50/450 = 0.1111. Every
            // division is guarded and yields 0 on a zero denominator, so a year-on-year ratio is
            // (120-100)/100 = 0.2 when this year is 120 and last year is 100.
            strBuildFirst.Append(@"
declare @dtYearBegin datetime, @dtYearEnd datetime, @sYearBegin char(10), @sYearEnd char(10);
declare @dtLastBegin datetime, @dtLastEnd datetime, @sLastBegin char(10), @sLastEnd char(10);
select @dtYearBegin = dbo.fn_get_time(@dtYearBeginParam,0);
select @dtYearEnd = dbo.fn_get_time(@dtYearEndParam,1);
select @dtLastBegin = dateadd(year,-1,@dtYearBegin), @dtLastEnd = dateadd(year,-1,@dtYearEnd);
select @sYearBegin = convert(char(10),@dtYearBegin,120), @sYearEnd = convert(char(10),@dtYearEnd,120);
select @sLastBegin = convert(char(10),@dtLastBegin,120), @sLastEnd = convert(char(10),@dtLastEnd,120);
--select @dtYearBegin, @dtYearEnd, @dtLastBegin, @dtLastEnd ;
if object_id('tempdb..#__RptYearOnYearBasisAnalysis') is not null drop table #__RptYearOnYearBasisAnalysis; 
;with bd as 
(
	select 
		branch_no,branch_name 
	from t_bd_branch_info as a  
	where a.trade_type in ('0','3','2','8','1') 
	{0}
),
thisyear as 
(
	select a.branch_no,a.branch_name,
	convert(numeric(16,4), round(a.thisyear_salesum,4)) as thisyear_salesum,
	convert(numeric(16,4), round(a.thisyear_profit,4)) as thisyear_profit,
	--今年毛利率累计
	convert(numeric(16,4),round((CASE a.thisyear_salesum WHEN 0 THEN 0 ELSE a.thisyear_profit / a.thisyear_salesum END),4)) as thisyear_profitrate
	from (
		select 
			a.branch_no,a.branch_name,
			--今年销售额累计
			isnull(SUM(ds.pos_amt - ds.pos_ret_amt),0) as thisyear_salesum,
			--今年毛利额累计
			isnull(SUM(ds.pos_amt - ds.pos_ret_amt - ( ds.pos_qty - ds.pos_ret_qty + ds.pos_send_qty ) * ds.cost_price),0.00) as thisyear_profit 
		from bd as a left join t_da_jxc_daysum as ds on ds.branch_no = a.branch_no and ds.oper_date between @sYearBegin and @sYearEnd 
		left join t_bd_item_info as b on b.item_no = ds.item_no 
		where (1=1) {1}
		group by a.branch_no,a.branch_name 
	 ) as a 
),
lastyear as 
(
	select a.branch_no,a.branch_name,
	convert(numeric(16,4), round(a.lastyear_salesum,4)) as lastyear_salesum,
	convert(numeric(16,4), round(a.lastyear_profit,4)) as lastyear_profit,
	--今年毛利率累计
	convert(numeric(16,4),round((CASE a.lastyear_salesum WHEN 0 THEN 0 ELSE a.lastyear_profit / a.lastyear_salesum END),4)) as lastyear_profitrate
	from (
		select 
			a.branch_no,a.branch_name,
			--今年销售额累计
			isnull(SUM(ds.pos_amt - ds.pos_ret_amt),0) as lastyear_salesum,
			--今年毛利额累计
			isnull(SUM(ds.pos_amt - ds.pos_ret_amt - ( ds.pos_qty - ds.pos_ret_qty + ds.pos_send_qty ) * ds.cost_price),0.00) as lastyear_profit 
		from bd as a left join t_da_jxc_daysum as ds on ds.branch_no = a.branch_no and ds.oper_date between @sLastBegin and @sLastEnd 
		left join t_bd_item_info as b on b.item_no = ds.item_no 
		where (1=1) {1}
		group by a.branch_no,a.branch_name 
	 ) as a 
)
select a.branch_no,a.branch_name,
t.thisyear_salesum, l.lastyear_salesum, 
--销售额同比
convert(numeric(16,4), round((case when l.lastyear_salesum != 0 then (t.thisyear_salesum - l.lastyear_salesum)/ l.lastyear_salesum else 0.00 end),4)) as salesum_basis,
t.thisyear_profit,l.lastyear_profit,
--毛利额同比
convert(numeric(16,4), round((case when l.lastyear_profit != 0 then (t.thisyear_profit - l.lastyear_profit)/ l.lastyear_profit else 0.00 end),4)) as profit_basis,
t.thisyear_profitrate,l.lastyear_profitrate,
--毛利率同比 
convert(numeric(16,4), round((case when l.lastyear_profitrate != 0 then (t.thisyear_profitrate - l.lastyear_profitrate)/ l.lastyear_profitrate else 0.00 end),4)) as profitrate_basis 
into #__RptYearOnYearBasisAnalysis 
from bd as a
left join thisyear as t on a.branch_no = t.branch_no 
left join lastyear as l on a.branch_no = l.branch_no ");

            // strbranch fills placeholder {0} in the bd CTE, which narrows both periods to
            // matching branches, and item_nostrbuild fills {1} in both period queries but stays
            // empty in this method.
            StringBuilder strbranch = new StringBuilder();
            StringBuilder item_nostrbuild = new StringBuilder();
            // A whitespace-only branch_no counts as absent here, matching the same check in
            // GetParams, so the LIKE clause and its parameter are always added together.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strbranch.Append(@" AND a.branch_no LIKE @branch_no");
            }
            string strPre = String.Format(strBuildFirst.ToString(), strbranch, item_nostrbuild);
            return strPre;
        }

         /// <summary>
        /// 根据条件拿到sql查询语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>sql查询语句</returns>
         protected override string GetSqlString(Dictionary<string,JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The column list must match the properties of RptYearOnYearBasisAnalysisDTO that
            // SqlQuery maps. Query and QuerySum embed this text in a CTE named det, which is why
            // it has no terminating semicolon.
            string strText = @" 
select a.branch_no,a.branch_name,a.thisyear_salesum,a.lastyear_salesum,a.salesum_basis,a.thisyear_profit,a.lastyear_profit,a.profit_basis,a.thisyear_profitrate,a.lastyear_profitrate,a.profitrate_basis  
from #__RptYearOnYearBasisAnalysis as a ";
            return strText;
        }

        /// <summary>
        /// 拿到统计column语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Only the amount columns are summed, and the ratio columns are left out of the
            // totals. QuerySum prepends the comma that joins this list to COUNT(1).
            string ret = @"SUM(thisyear_salesum) AS thisyear_salesum,SUM(lastyear_salesum) AS lastyear_salesum,
                     SUM(thisyear_profit) AS thisyear_profit,SUM(lastyear_profit) AS lastyear_profit 
                     ";
            return ret;
        }

        /// <summary>
        /// 根据条件拿到参数对象集合
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>参数对象集合</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // Once beginDate passes the non-blank check, the 1900 fallback is used only when the
            // token does not convert to a DateTime value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? firstBeginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime qeuryfirstBeginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (firstBeginTime.HasValue) qeuryfirstBeginTime = firstBeginTime.Value;
                paramList.Add(new SqlParameter("@dtYearBeginParam", qeuryfirstBeginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? firstEndTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime qeuryfirstEndTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (firstEndTime.HasValue)
                {
                    // When the end date is today or later and a time is supplied, that time
                    // becomes the upper bound; otherwise the bound is 23:59:59 of the given day.
                    // QuerySum passes an empty time, so its totals always take the end-of-day
                    // branch.
                    if (firstEndTime.Value.Date >= DateTime.Now.Date && time.HasValue)
                    {
                        qeuryfirstEndTime = time.Value;
                    }
                    else
                    {
                        qeuryfirstEndTime = firstEndTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                 }
                paramList.Add(new SqlParameter("@dtYearEndParam", qeuryfirstEndTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE in GetSqlPreString a prefix match, so 01 matches
                // branches 01 and 012.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }

        /// <summary>
        /// 获取默认的排序方法(JS命名的字段)
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // This column is used when the caller passes no sort, or a sort that fails the pattern
            // check in Query.
            return "branch_no";
        }


        public override List<RptYearOnYearBasisAnalysisDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            //拿创建的语句
            string preSqlString = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            //拿查询语句
            string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            //拿参数集合
            var paramList = GetParams(conditions, time);
            //拿默认排序
            string defaultSort = GetDefaultSort();
            //拿过滤语句
            string filter = string.Empty;
            // The filter goes through GridFilter.Checked and then into the WHERE clause of the ret
            // CTE, so it limits the rows before they are numbered.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            //语句不能为空
            if (String.IsNullOrEmpty(sqlString))
            {
                throw new System.ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            //查询序列号
            int beginIndex = (beginPosition.HasValue && endPosition.HasValue) ? beginPosition.Value : -1;
            int size = (beginPosition.HasValue && endPosition.HasValue) ? endPosition.Value - beginPosition.Value + 1 : -1;

            //拼接指定排序条件
            string pagingSort = defaultSort;
            // A sort is accepted only if it consists of word characters, dots, commas and spaces;
            // otherwise the default is used. ASC or DESC is appended only when a sort was passed.
            // The row numbers are inclusive on both ends, so begin 21 and end 40 return rn 21
            // through 40.
            if (!String.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\., ]+$")) pagingSort = sort;


            //拼接sql语句
            string strFinalText = String.Format("set ARITHABORT ON; {0}; " +
                                                "WITH det AS({1}), " +
                                                "ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) " +

                                                "SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF "
                , preSqlString, sqlString
                , pagingSort, !String.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !String.IsNullOrEmpty(filter) ? String.Format("AND {0}", filter) : ""
                , beginPosition.HasValue ? String.Format(" AND rn >= {0}", beginPosition.Value) : ""
                , endPosition.HasValue ? String.Format(" AND rn <= {0}", endPosition.Value) : ""
                );

            //需要join其他联表的查询开启ARITHABORT会加快速度.这里使用整条语句会报错.不过由于此处join其他联表才加快速度.所以用这里开启ARITHABORT应该也是一样快.

            DbContextTransaction tran = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

            // The statement runs on the repository's own connection inside the read-uncommitted
            // transaction opened just above.
            try
            {
                var infoDto = this.Repository.Database.SqlQuery<RptYearOnYearBasisAnalysisDTO>(strFinalText, paramList.ToArray());
                // ToList runs the query before Commit, so the rows are read while the transaction
                // is still open.
                List<RptYearOnYearBasisAnalysisDTO> retDto = infoDto.ToList();
                tran.Commit();
                return retDto;
            }
            catch (Exception e)
            {
                // Any failure rolls the transaction back before the exception is rethrown, and the
                // finally block disposes it in every case.
                tran.Rollback();
                throw e;
            }
            finally
            {
                if (tran != null) tran.Dispose();
            }
        }

        /// <summary>
        /// The result always carries a timestamp, even when QuerySum returns no rows and the total
        /// and row are left at their defaults.
        /// </summary>
        public override ReportSumDTO<RptYearOnYearBasisAnalysisDTO> CreateReportSum(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var retSum = new ReportSumDTO<RptYearOnYearBasisAnalysisDTO>();
            var datasetSum = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (datasetSum != null && datasetSum.Rows.Count > 0)
            {
                // Only the first row is read, because the count query has no GROUP BY and returns
                // a single row. SyncPropertyValue receives it together with retSum.row, and the
                // level of the total row is set to 0.
                var row = datasetSum.Rows[0];
                retSum.total = SIConverter.TryInt(row["total"]);
                SyncPropertyValue(retSum.row, row);
                retSum.row.level = 0;
            }
            retSum.time = DateTime.Now;
            return retSum;
        }

        /// <summary>
        /// 查询统计数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        private DataTable QuerySum(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //拿创建的语句 query builder 执行前创建的语句
            string preSqlString = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            //拿查询语句
            string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            //拿统计数
            string sumSqlString = GetSumSqlString();
            //拿过滤语句
            string filter = string.Empty;
            // The same filter as in Query is applied here, so the count and sums cover exactly the
            // rows the grid can page through, without any sorting or paging.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            //拿参数集合
            var paramList = GetParams(conditions, new DateTime?());

            //语句不能为空
            if (String.IsNullOrEmpty(sqlString))
            {
                throw new System.ArgumentNullException("sql查询语句",  Message.ArgNull);
            }

            // The count and sums run over det in the same batch as the temp-table build, because
            // the temp table exists only within this command's session.
            string countStr = String.Format("set ARITHABORT ON; {0}; WITH det AS({1}) " +
                                            "SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ",
                preSqlString, sqlString
                , !string.IsNullOrEmpty(sumSqlString) ? "," + sumSqlString : "", !String.IsNullOrEmpty(filter) ? String.Format("AND {0}", filter) : ""
                );


            //不开启ARITHABORT就超慢
            SqlConnection connection = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            // This is a new SqlConnection built from the repository's connection string, separate
            // from the Entity Framework connection used by Query.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            SqlTransaction tran = connection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(countStr, connection, tran);
                // The timeout is 360 seconds, longer than the SqlCommand default, to allow for the
                // full-period aggregation.
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(paramList.ToArray());
                DataTable dataset = new System.Data.DataTable();
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                // Fill reads the single result row inside the transaction before Commit.
                sda.Fill(dataset);
                tran.Commit();
                return dataset;
            }
            catch (Exception e)
            {
                tran.Rollback();
                throw e;
            }
            finally
            {
                // The transaction is disposed before its connection, and both are disposed on
                // success and on failure.
                if (tran != null) tran.Dispose();
                connection.Dispose();
            }
        }
    }
}
