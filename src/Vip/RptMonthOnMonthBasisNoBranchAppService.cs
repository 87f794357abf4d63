/*
 * Builds a one-row month-on-month report that compares new members, gift certificate issue and
 * use, and sales for a chosen month against the month before it, over all branches of the listed
 * trade types. Query and QuerySum follow the same path: GetSqlPreString produces a batch that
 * fills the session temp table #__RptMonthOnMonthBasisNoBranch, GetSqlString selects from that
 * table, and GetParams binds @monthDate. Query adds sorting, filtering and row-number paging
 * around the select, while QuerySum wraps it in COUNT and the sums from GetSumSqlString. The
 * pre-string has to run in the same batch, ahead of the select, because the temp table lives only
 * in that session. CreateReportSum turns QuerySum's first row into the totals object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 不区分门店、小组、个人表
    /// </summary>
    public class RptMonthOnMonthBasisNoBranchAppService : BaseReportAppService<RptMonthOnMonthBasisNoBranchDTO>
    {
        #region 构造函数
        /// <summary>
        ///  构造函数
        /// </summary>
        public RptMonthOnMonthBasisNoBranchAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }
        #endregion

        #region 属性
        /// <summary>
        /// 会员设置服务
        /// </summary>
        private IVipSettingService _sysVipSet;
        #endregion

        #region 自定义方法

        /// <summary>
        /// 获取sql 语句
        /// </summary>
        /// <param name="conditions">查询参数</param>
        /// <param name="currentOperId">当前操作员ID</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前区域</param>
        /// <returns></returns>
        protected virtual string GetSqlPreString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Holds the whole pre-query T-SQL batch, which is later passed through string.Format,
            // so any literal brace added to the SQL text must be doubled.
            StringBuilder sb = new StringBuilder();
            // The batch first drops a leftover temp table from the same session so the SELECT INTO
            // cannot fail. It then derives month bounds from @monthDate: for day 15 of a 31-day
            // month, dateadd(day,-15+1) gives day 1, and adding a month then subtracting a day
            // gives day 31; the previous month comes from the same steps after a one-month
            // dateadd. The char(10) style-120 strings (yyyy-mm-dd) are compared against
            // t_da_jxc_daysum.oper_date. Each CTE left joins onto bd, so a branch with no rows
            // still shows 0. Daily sums are grouped by the first four characters of branch_no to
            // match bd. A change ratio is (current - previous) / previous, with * 1.00 forcing
            // decimal division, so 40 then 50 gives 0.25; when the previous sum is 0 the ratio is
            // 0. lst aggregates with no GROUP BY, so the temp table receives exactly one row of
            // totals, rounded to four decimals.
            sb.Append(@"
if object_id('tempdb..#__RptMonthOnMonthBasisNoBranch') is not null drop table #__RptMonthOnMonthBasisNoBranch;  

declare @dtCurrent datetime, @dtForward datetime;
declare @dtCurrBegin datetime, @dtCurrEnd datetime, @sCurrBegin char(10), @sCurrEnd char(10);
declare @dtForwardBegin datetime, @dtForwardEnd datetime, @sForwardBegin char(10), @sForwardEnd char(10);
select @dtCurrent = @monthDate;
select @dtForward = dateadd(month,-1,@dtCurrent);
select @dtCurrBegin = dbo.fn_get_time( dateadd(day,-datepart(dd, @dtCurrent)+1,@dtCurrent) ,0);
select @dtCurrEnd = dbo.fn_get_time(dateadd(day,-1, dateadd(month,1, dateadd(day,-datepart(dd, @dtCurrent)+1,@dtCurrent))),1);
select @dtForwardBegin = dbo.fn_get_time( dateadd(day,-datepart(dd, @dtForward)+1,@dtForward) ,0);
select @dtForwardEnd = dbo.fn_get_time(dateadd(day,-1, dateadd(month,1, dateadd(day,-datepart(dd, @dtForward)+1,@dtForward))),1);
select @sCurrBegin = convert(char(10),@dtCurrBegin,120), @sCurrEnd = convert(char(10),@dtCurrEnd,120), @sForwardBegin = convert(char(10),@dtForwardBegin,120), @sForwardEnd = convert(char(10),@dtForwardEnd,120);
-- select @dtCurrBegin, @dtCurrEnd, @dtForwardBegin, @dtForwardEnd, @sCurrBegin, @sCurrEnd, @sForwardBegin, @sForwardEnd ;
;with bd as 
(
	select branch_no,branch_name from t_bd_branch_info as a where a.trade_type in ('0','3','2','8','1') {0}
)
,new_vips as 
(
	--新会员数
	select a.branch_no,isnull(v_forw.cnt,0.00) as new_vips_forward,isnull(v_curr.cnt,0.00) as new_vips_curr 
	from bd as a 
	left join (select branch_no, count(1) cnt from t_rm_vip_info where oper_date between @dtForwardBegin and @dtForwardEnd  group by branch_no) as v_forw on v_forw.branch_no = a.branch_no 
	left join (select branch_no, count(1) cnt from t_rm_vip_info where oper_date between @dtCurrBegin and @dtCurrEnd  group by branch_no) as v_curr on v_curr.branch_no = a.branch_no 
)
,gift_sums as 
(
	--券发放总数
	select a.branch_no, isnull(g_forw.cnt,0.00) as gift_sums_forward,isnull(g_curr.cnt,0.00) as gift_sums_curr 
	from bd as a  
	left join (select send_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.oper_date between @dtForwardBegin and @dtForwardEnd  group by send_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select send_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.oper_date between @dtCurrBegin and @dtCurrEnd  group by send_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,sendgift_amount as 
(
	--券发放总金额 
	select a.branch_no, isnull(g_forw.amount,0.00) as sendgift_amount_forward,isnull(g_curr.amount,0.00) as sendgift_amount_curr   
	from bd as a  
	left join (select send_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.oper_date between @dtForwardBegin and @dtForwardEnd  group by send_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select send_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.oper_date between @dtCurrBegin and @dtCurrEnd  group by send_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,gift_nums as 
(
	--券使用数量
	select a.branch_no, isnull(g_forw.cnt,0.00) as gift_nums_forward,isnull(g_curr.cnt,0.00) as gift_nums_curr 
	from bd as a  
	left join (select pay_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.status = '3' and g.pay_date between @dtForwardBegin and @dtForwardEnd  group by pay_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select pay_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.status = '3' and g.pay_date between @dtCurrBegin and @dtCurrEnd  group by pay_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,gift_amount as 
(
	--券使用金额
	select a.branch_no, isnull(g_forw.amount,0.00) as gift_amount_forward,isnull(g_curr.amount,0.00) as gift_amount_curr   
	from bd as a  
	left join (select pay_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.status = '3' and g.pay_date between @dtForwardBegin and @dtForwardEnd  group by pay_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select pay_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.status = '3' and g.pay_date between @dtCurrBegin and @dtCurrEnd  group by pay_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,vipgift_nums as 
(
	--会员券使用数量 
	select a.branch_no, isnull(g_forw.cnt,0.00) as vipgift_nums_forward,isnull(g_curr.cnt,0.00) as vipgift_nums_curr 
	from bd as a  
	left join (select pay_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.status = '3' and g.card_id > '' and g.pay_date between @dtForwardBegin and @dtForwardEnd  group by pay_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select pay_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.status = '3' and g.card_id > '' and g.pay_date between @dtCurrBegin and @dtCurrEnd  group by pay_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,vipgift_amount as 
(
	--会员券使用金额
	select a.branch_no, isnull(g_forw.amount,0.00) as vipgift_amount_forward,isnull(g_curr.amount,0.00) as vipgift_amount_curr   
	from bd as a  
	left join (select pay_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.status = '3' and g.card_id > '' and g.pay_date between @dtForwardBegin and @dtForwardEnd  group by pay_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select pay_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.status = '3' and g.card_id > '' and g.pay_date between @dtCurrBegin and @dtCurrEnd  group by pay_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,month_amount as 
(
	-- 月销售额  
	select a.branch_no, isnull(ds_curr.amount,0) as month_amount_curr, isnull(ds_forw.amount,0) as month_amount_forward    
	from bd as a  
	left join (select left(branch_no,4) branch_no, isnull(SUM(da.pos_amt - da.pos_ret_amt),0) as amount from t_da_jxc_daysum as da where da.oper_date between @sCurrBegin and @sCurrEnd group by left(branch_no,4) ) as ds_curr on ds_curr.branch_no = a.branch_no 
	left join (select left(branch_no,4) branch_no, isnull(SUM(da.pos_amt - da.pos_ret_amt),0) as amount from t_da_jxc_daysum as da where da.oper_date between @sForwardBegin and @sForwardEnd group by left(branch_no,4) ) as ds_forw on ds_forw.branch_no = a.branch_no 
)
,sale_amount as 
(
	--实际销售额 实际销售额 = 月销售额 - 券使用金额 
	select a.branch_no, (m.month_amount_curr - g.gift_amount_curr) as sale_amount_curr, (m.month_amount_forward - g.gift_amount_forward) as sale_amount_forward   
	from bd as a 
	left join month_amount as m on m.branch_no = a.branch_no 
	left join gift_amount as g on g.branch_no = a.branch_no 
),
lst as 
(
	select 
		sum(b.new_vips_curr) as new_vips, (case when isnull(sum(b.new_vips_forward),0) = 0 then 0 else ((sum(b.new_vips_curr) - sum(b.new_vips_forward)) / sum(b.new_vips_forward * 1.00)) end) new_vipsbasis,
		sum(c.gift_sums_curr) as gift_sums, (case when isnull(sum(c.gift_sums_forward),0) = 0 then 0 else ((sum(c.gift_sums_curr) - sum(c.gift_sums_forward)) / sum(c.gift_sums_forward * 1.00)) end) gift_sumsbasis,   
		sum(d.sendgift_amount_curr) as sendgift_amount, (case when isnull(sum(d.sendgift_amount_forward),0) = 0 then 0 else ((sum(d.sendgift_amount_curr) - sum(d.sendgift_amount_forward * 1.00)) / sum(d.sendgift_amount_forward)) end) sendgift_amountbasis,   
		sum(e.gift_nums_curr) as gift_nums, (case when isnull(sum(e.gift_nums_forward),0) = 0 then 0 else ((sum(e.gift_nums_curr) - sum(e.gift_nums_forward)) / sum(e.gift_nums_forward * 1.00)) end) gift_numsbasis,
		sum(f.gift_amount_curr) as gift_amount, (case when isnull(sum(f.gift_amount_forward),0) = 0 then 0 else ((sum(f.gift_amount_curr) - sum(f.gift_amount_forward)) / sum(f.gift_amount_forward * 1.00)) end) gift_amountbasis,
		sum(g.vipgift_nums_curr) as vipgift_nums, (case when isnull(sum(g.vipgift_nums_forward),0) = 0 then 0 else ((sum(g.vipgift_nums_curr) - sum(g.vipgift_nums_forward)) / sum(g.vipgift_nums_forward * 1.00)) end) vipgift_numsbasis,  
		sum(h.vipgift_amount_curr) as vipgift_amount, (case when isnull(sum(h.vipgift_amount_forward),0) = 0 then 0 else ((sum(h.vipgift_amount_curr) - sum(h.vipgift_amount_forward)) / sum(h.vipgift_amount_forward * 1.00)) end) vipgift_amountbasis, 
		sum(i.month_amount_curr) as month_amount, (case when isnull(sum(i.month_amount_forward) ,0) = 0 then 0 else ((sum(i.month_amount_curr) - sum(i.month_amount_forward)) / sum(i.month_amount_forward * 1.00)) end) as month_amountbasis,
		sum(j.sale_amount_curr) as sale_amount, (case when isnull(sum(j.sale_amount_forward) ,0) = 0 then 0 else ((sum(j.sale_amount_curr) - sum(j.sale_amount_forward)) / sum(j.sale_amount_forward * 1.00)) end) as sale_amountbasis 
	from bd as a 
	left join new_vips as b on b.branch_no = a.branch_no 
	left join gift_sums as c on c.branch_no = a.branch_no 
	left join sendgift_amount as d on d.branch_no = a.branch_no 
	left join gift_nums as e on e.branch_no = a.branch_no 
	left join gift_amount as f on f.branch_no = a.branch_no 
	left join vipgift_nums as g on g.branch_no = a.branch_no 
	left join vipgift_amount as h on h.branch_no = a.branch_no 
	left join month_amount as i on i.branch_no = a.branch_no 
	left join sale_amount as j on j.branch_no = a.branch_no 
)
select 
	new_vips,round(new_vipsbasis,4) new_vipsbasis,gift_sums,round(gift_sumsbasis,4) gift_sumsbasis,round(sendgift_amount,4) sendgift_amount,round(sendgift_amountbasis,4) sendgift_amountbasis,gift_nums,round(gift_numsbasis,4) gift_numsbasis
	,round(gift_amount,4) gift_amount,round(gift_amountbasis,4) gift_amountbasis,vipgift_nums,round(vipgift_numsbasis,4) vipgift_numsbasis,vipgift_amount,round(vipgift_amountbasis,4) vipgift_amountbasis
	,round(month_amount,4) month_amount,round(month_amountbasis,4) month_amountbasis,round(sale_amount,4) sale_amount,round(sale_amountbasis,4) sale_amountbasis
into #__RptMonthOnMonthBasisNoBranch
from lst 

");
            // Left empty, so the {0} slot in the bd CTE adds no extra branch condition and every
            // branch of the listed trade types is included.
            StringBuilder branchSqlStr = new StringBuilder();

            // string.Format calls ToString on the StringBuilder argument, so an empty builder
            // replaces {0} with nothing.
            string sqlPreString = string.Format(sb.ToString(), branchSqlStr);
            return sqlPreString;
        }

        /// <summary>
        /// 获得sql语句
        /// </summary>
        /// <param name="conditions">查询参数</param>
        /// <param name="currentOperId">当前操作员ID</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前区域</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Reads the columns the pre-string wrote into the temp table; on its own this select
            // has nothing to read, so callers append it after GetSqlPreString in one batch.
            string strSql = @" 
select 
	new_vips,new_vipsbasis,gift_sums,gift_sumsbasis,sendgift_amount,sendgift_amountbasis,gift_nums,gift_numsbasis
	,gift_amount,gift_amountbasis,vipgift_nums,vipgift_numsbasis,vipgift_amount,vipgift_amountbasis
	,month_amount,month_amountbasis,sale_amount,sale_amountbasis  
from #__RptMonthOnMonthBasisNoBranch as a 
";
            return strSql;
        }

        /// <summary>
        ///  获取查询合计的sql 字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Column list for the totals query; QuerySum puts a comma in front of it. The *basis
            // ratio columns are left out because adding ratios together gives no meaningful total.
            string sumSqlStr = @"
	sum(new_vips) as new_vips,sum(gift_sums) as gift_sums,sum(sendgift_amount) as sendgift_amount,sum(gift_nums) as gift_nums
	,sum(gift_amount) as gift_amount,sum(vipgift_nums) as vipgift_nums,sum(vipgift_amount) as vipgift_amount 
	,sum(month_amount) as month_amount,sum(sale_amount) as sale_amount   
                     ";
            return sumSqlStr;
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A fresh list is built on each call, so the SqlParameter objects are never already
            // attached to another command when Query or QuerySum adds them.
            List<SqlParameter> parameters = new List<SqlParameter>();
            // @monthDate is added only when the key is present and its text is not blank; the time
            // argument plays no part in building the parameters.
            if (conditions.ContainsKey("monthDate") && !string.IsNullOrEmpty(conditions["monthDate"].ToObject<string>().Trim()))
            {
                DateTime? monthDate = conditions["monthDate"].ToObject<DateTime?>();
                // Used as a fallback when the token converts to a null DateTime.
                DateTime monthTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (monthDate.HasValue)
                    monthTime = monthDate.Value;

                parameters.Add(new SqlParameter("@monthDate", monthTime));
            }
            return parameters;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns>默认排序字段</returns>
        protected override string GetDefaultSort()
        {
            // Must name a column of GetSqlString's select, because it goes straight into the ORDER
            // BY of ROW_NUMBER in Query.
            return "new_vips";
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 查询数据
        /// </summary>
        public override List<RptMonthOnMonthBasisNoBranchDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The pre-string and the select are joined into one batch below, so the temp table
            // created by the first is still visible to the second.
            string sqlPreStr = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string strSql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> sqlPs = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            // The filter text is whatever GridFilter.Checked returns, and it is inserted as an AND
            // condition on the det rows.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(strSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            int bp = (beginPosition.HasValue && endPosition.HasValue) ? beginPosition.Value : -1;
            int ep = (beginPosition.HasValue && endPosition.HasValue) ? endPosition.Value - beginPosition.Value + 1 : -1;
            string sortStr = defaultSort;
            // The caller's sort is accepted only when it is made only of letters, digits and
            // underscores, since it is pasted into ORDER BY; anything else falls back to the
            // default column.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                sortStr = sort;

            #region Sql

            // Builds the final batch: ARITHABORT is switched on, the pre-string runs, its select
            // becomes CTE det, and ret numbers the filtered rows with ROW_NUMBER. The semicolon
            // before WITH ends the previous statement, which a CTE needs. ASC or DESC is emitted
            // only when the caller passed a sort. The paging bounds are inclusive, so begin 11 and
            // end 20 keep rn 11 to 20. Because the temp table holds one row, that row always has
            // rn 1.
            string sqlStr = string.Format(@"set ARITHABORT ON; {0} ; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ", sqlPreStr, strSql, sortStr, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "", beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "", endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");


            #endregion Sql

            // The query runs in a read-uncommitted transaction on the repository's own database
            // connection.
            var transaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);

            try
            {
                // SqlQuery maps result columns onto RptMonthOnMonthBasisNoBranchDTO properties by
                // name, so renaming a column in the SQL breaks that mapping.
                var result = Repository.Database.SqlQuery<RptMonthOnMonthBasisNoBranchDTO>(sqlStr, sqlPs.ToArray()).ToList();
                transaction.Commit();
                return result;
            }
            catch (Exception ex)
            {
                // The transaction is rolled back before the exception is thrown again; rethrowing
                // with "throw ex" resets the stack trace to this line.
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        ///  查询合计
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public override ReportSumDTO<RptMonthOnMonthBasisNoBranchDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // If QuerySum returns no rows, the object keeps its default total and row, and only
            // time is set.
            ReportSumDTO<RptMonthOnMonthBasisNoBranchDTO> reportSum = new ReportSumDTO<RptMonthOnMonthBasisNoBranchDTO>();
            DataTable reportSumTable = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (reportSumTable != null && reportSumTable.Rows.Count > 0)
            {
                DataRow reportSumRow = reportSumTable.Rows[0];
                // The total column is the COUNT(1) from QuerySum: 1 when the single temp-table row
                // passes the filter, otherwise 0.
                reportSum.total = SIConverter.TryInt(reportSumRow["total"]);

                // 填充 最后一行，合计
                SyncPropertyValue(reportSum.row, reportSumRow);
                reportSum.row.level = 0;

            }

            reportSum.time = DateTime.Now;

            return reportSum

            ;
        }


        /// <summary>
        /// 汇总查询DataTable
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Builds the same pre-string and select as Query, so the totals are computed over the
            // same temp-table data.
            string sqlPreStr = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            string strSql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumStrSql = GetSumSqlString();

            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            // time is passed as null because only monthDate matters to the parameters.
            List<SqlParameter> sqlPs = GetParams(conditions, null);

            if (string.IsNullOrEmpty(strSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // Wraps det in COUNT(1) AS total plus the column sums, with the same filter as Query
            // but without sorting or paging.
            string sqlStr = string.Format(@"set ARITHABORT ON; {0} ;WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ", sqlPreStr, strSql, !string.IsNullOrEmpty(sumStrSql) ? ("," + sumStrSql) : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");


            // Opens a separate ADO.NET connection from the repository's connection string, so this
            // batch runs in its own session and builds its own temp table.
            SqlConnection sqlConn = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (sqlConn.State != ConnectionState.Open)
            {
                sqlConn.Open();
            }
            // Uses the same read-uncommitted isolation as Query, on this separate connection.
            SqlTransaction sqlTran = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);

            try
            {
                SqlCommand cmd = new SqlCommand(sqlStr, sqlConn, sqlTran);
                // CommandTimeout is set to 360 seconds to give the multi-CTE batch time to finish.
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(sqlPs.ToArray());
                DataTable dt = new DataTable();
                SqlDataAdapter adpt = new SqlDataAdapter(cmd);
                // The adapter fills the table from the result set of the batch's final SELECT; if
                // that result has no rows, CreateReportSum skips its mapping step.
                adpt.Fill(dt);
                sqlTran.Commit();
                return dt;
            }
            catch (Exception ex)
            {
                // The transaction is rolled back and the error rethrown; the finally block still
                // runs and disposes the transaction and the connection.
                sqlTran.Rollback();
                throw ex;
            }
            finally
            {
                sqlTran?.Dispose();
                // Disposing closes the connection, which ends the session and drops the session's
                // temp table with it.
                sqlConn.Dispose();
            }

        }


        #endregion
    }
}
