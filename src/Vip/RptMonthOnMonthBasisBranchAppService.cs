/*
 * Builds a per-branch month-on-month report for the month containing @monthDate against the month
 * before it. A SQL batch drops and refills the temp table #__RptMonthOnMonthBasisBranch with, per
 * branch, counts and amounts of new VIPs, gift certificates issued and redeemed, and daily sales,
 * each with a growth ratio. Query and QuerySum both put GetSqlPreString's batch first, wrap
 * GetSqlString's select of that temp table in a CTE, and bind the parameters from GetParams. The
 * temp table only exists inside that one batch. Query pages and sorts through the repository's
 * database context, while QuerySum counts and totals over its own SqlConnection; both read
 * uncommitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    using Common = EVMETOR.ESHOP5.Common;
    /// <summary>
    /// Report service over RptMonthOnMonthBasisBranchDTO rows that overrides the base report hooks
    /// with its own SQL, paging and totals.
    /// </summary>
    public class RptMonthOnMonthBasisBranchAppService:EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptMonthOnMonthBasisBranchDTO>
    {
        private IVipSettingService _sysVipSet;
        /// <summary>
        /// Each instance creates its own VipSettingService for _sysVipSet.
        /// </summary>
        public RptMonthOnMonthBasisBranchAppService()
        {
            _sysVipSet = new VipSettingService();
           
        }

        /// <summary>
        /// Returns the batch that rebuilds the temp table. Of its arguments only conditions is
        /// read, and only for the branch filter that fills the {0} placeholder.
        /// </summary>
        protected virtual string GetSqlPreString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // Month bounds: subtracting the day-of-month and adding one day gives the first of the
            // month, e.g. day 15 minus 15 plus 1 is day 1; adding a month and subtracting a day
            // gives the last day; dbo.fn_get_time gets flag 0 for begins and 1 for ends. Style 120
            // strings (yyyy-mm-dd) serve t_da_jxc_daysum. Every CTE left-joins from bd, so each
            // branch keeps one row and isnull turns missing counts to 0. Ratios are (curr -
            // forward) / forward, 0 when forward is 0; counts are integers, so *1.00 comes first:
            // 15 vs 10 gives 0.5, not 0.
            sb.Append(@"
if object_id('tempdb..#__RptMonthOnMonthBasisBranch') is not null drop table #__RptMonthOnMonthBasisBranch;  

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
		a.branch_no,a.branch_name, 
		b.new_vips_curr as new_vips, (case when isnull(b.new_vips_forward,0) = 0 then 0 else ((b.new_vips_curr - b.new_vips_forward) * 1.00 / b.new_vips_forward) end) new_vipsbasis,
		c.gift_sums_curr as gift_sums, (case when isnull(c.gift_sums_forward,0) = 0 then 0 else ((c.gift_sums_curr - c.gift_sums_forward) * 1.00 / c.gift_sums_forward) end) gift_sumsbasis,   
		d.sendgift_amount_curr as sendgift_amount, (case when isnull(d.sendgift_amount_forward,0) = 0 then 0 else ((d.sendgift_amount_curr - d.sendgift_amount_forward) / d.sendgift_amount_forward * 1.00) end) sendgift_amountbasis,   
		e.gift_nums_curr as gift_nums, (case when isnull(e.gift_nums_forward,0) = 0 then 0 else ((e.gift_nums_curr - e.gift_nums_forward) * 1.00 / e.gift_nums_forward) end) gift_numsbasis,
		f.gift_amount_curr as gift_amount, (case when isnull(f.gift_amount_forward,0) = 0 then 0 else ((f.gift_amount_curr - f.gift_amount_forward) / f.gift_amount_forward * 1.00) end) gift_amountbasis,
		g.vipgift_nums_curr as vipgift_nums, (case when isnull(g.vipgift_nums_forward,0) = 0 then 0 else ((g.vipgift_nums_curr - g.vipgift_nums_forward) * 1.00 / g.vipgift_nums_forward) end) vipgift_numsbasis,  
		h.vipgift_amount_curr as vipgift_amount, (case when isnull(h.vipgift_amount_forward,0) = 0 then 0 else ((h.vipgift_amount_curr - h.vipgift_amount_forward) / h.vipgift_amount_forward * 1.00) end) vipgift_amountbasis, 
		i.month_amount_curr as month_amount, (case when isnull(i.month_amount_forward ,0) = 0 then 0 else ((i.month_amount_curr - i.month_amount_forward)/ i.month_amount_forward * 1.00) end) as month_amountbasis,
		j.sale_amount_curr as sale_amount, (case when isnull(j.sale_amount_forward ,0) = 0 then 0 else ((j.sale_amount_curr - j.sale_amount_forward)/ j.sale_amount_forward * 1.00) end) as sale_amountbasis 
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
	branch_no,branch_name
	,new_vips,round(new_vipsbasis,4) new_vipsbasis,gift_sums,round(gift_sumsbasis,4) gift_sumsbasis,round(sendgift_amount,4) sendgift_amount,round(sendgift_amountbasis,4) sendgift_amountbasis,gift_nums,round(gift_numsbasis,4) gift_numsbasis
	,round(gift_amount,4) gift_amount,round(gift_amountbasis,4) gift_amountbasis,vipgift_nums,round(vipgift_numsbasis,4) vipgift_numsbasis,round(vipgift_amount,4) vipgift_amount,round(vipgift_amountbasis,4) vipgift_amountbasis
	,round(month_amount,4) month_amount,round(month_amountbasis,4) month_amountbasis,round(sale_amount,4) sale_amount,round(sale_amountbasis,4) sale_amountbasis
into #__RptMonthOnMonthBasisBranch 
from lst 
");
            // Holds the optional branch clause that string.Format puts into bd's where clause
            // through {0}.
            StringBuilder sbwhere = new StringBuilder();
 
            // Must match the test in GetParams: the clause names @branch_no, and that parameter is
            // only added when branch_no is present and not blank after trimming.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the value, so this is a prefix match: branch "01" keeps
                // "01", "0101" and so on.
                sbwhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            // The batch goes through string.Format, so any literal brace added to the SQL text
            // would need doubling or the call throws.
            string sql = string.Format(sb.ToString(), sbwhere);
            return sql;
        }

        /// <summary>
        /// Returns one plain select of the finished temp-table columns. Query and QuerySum wrap it
        /// in a det CTE, so it must stay a single select with no ORDER BY.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            string sql = @" 
select 
	branch_no,branch_name
	,new_vips,new_vipsbasis,gift_sums,gift_sumsbasis,sendgift_amount,sendgift_amountbasis,gift_nums,gift_numsbasis
	,gift_amount,gift_amountbasis,vipgift_nums,vipgift_numsbasis,vipgift_amount,vipgift_amountbasis
	,month_amount,month_amountbasis,sale_amount,sale_amountbasis  
from #__RptMonthOnMonthBasisBranch as a 
";
            return sql;
        }

        /// <summary>
        /// Returns the column list that QuerySum puts after COUNT(1) AS total, comma first. Only
        /// count and amount columns are summed. The growth ratios stay out of the total row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string str = @"
	sum(new_vips) as new_vips,sum(gift_sums) as gift_sums,sum(sendgift_amount) as sendgift_amount,sum(gift_nums) as gift_nums
	,sum(gift_amount) as gift_amount,sum(vipgift_nums) as vipgift_nums,sum(vipgift_amount) as vipgift_amount 
	,sum(month_amount) as month_amount,sum(sale_amount) as sale_amount   
                     ";
            return str;
        }

        /// <summary>
        /// Builds the SqlParameter list for both queries. The time argument is not read.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> sqlparams = new List<System.Data.SqlClient.SqlParameter>();
            
            // The key must exist and be non-blank after trimming before it is parsed as a date.
            if (conditions.ContainsKey("monthDate") && !string.IsNullOrEmpty(conditions["monthDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, 1900-01-01 midnight is sent instead. Any non-null
                // date is passed as is, and the SQL works out the month from it.
                DateTime? tmp = conditions["monthDate"].ToObject<DateTime?>();
                DateTime monthDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if ( tmp != null) monthDate = tmp.Value;
                sqlparams.Add(new System.Data.SqlClient.SqlParameter("@monthDate", monthDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed branch number gets a trailing % to match the LIKE clause from
                // GetSqlPreString.
                sqlparams.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            return sqlparams;
        }
        /// <summary>
        /// Used when the caller's sort is empty or contains characters other than letters, digits
        /// and underscore.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// Returns one page of report rows. The temp-table batch, the wrapped select, row
        /// numbering, the filter and paging all go out as one SQL batch.
        /// </summary>
        public override List<RptMonthOnMonthBasisBranchDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sqlpre = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<System.Data.SqlClient.SqlParameter> sqlparams = GetParams(conditions, time);
            string dftSort = GetDefaultSort();
            string filterStr = string.Empty;
            // Filter text from the grid goes through Common.GridFilter.Checked and is appended as
            // an AND condition on det. It applies before row numbering, so page positions count
            // filtered rows only.
            if (conditions.ContainsKey("filter")) filterStr = Common.GridFilter.Checked(conditions["filter"].ToObject<string>());


            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Common.Message.ArgNull);
            }

            int start = beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1;
            int count = beginPosition.HasValue && endPosition.HasValue ? endPosition.Value - beginPosition.Value + 1 : -1;
            string sortString = dftSort;
            // The sort column is put straight into the ORDER BY text, so only names made of
            // letters, digits and underscore are taken; anything else falls back to branch_no.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) sortString = sort;

            // Placeholders: 0 is the rebuild batch, 1 is the select, and 2 and 3 are the column
            // and direction. A direction is added only when sort is non-empty, even if sort was
            // rejected, so the default sort runs in the server's default order. 4 is the filter,
            // and 5 and 6 are inclusive bounds on the 1-based rn; for example, begin 21 and end 40
            // give rows 21 to 40. Either bound may be set alone. ARITHABORT is set on for the
            // batch and off at its end.
            string resultSql = string.Format("set ARITHABORT ON; {0} ; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF "
                , sqlpre
                , sql
                , sortString
                , (!string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "")
                , (!string.IsNullOrEmpty(filterStr) ? string.Format("AND {0}", filterStr) : "")
                , (beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "")
                , (endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "")
            );

            // Read-uncommitted transaction on the context's database, so these reads do not wait
            // on row locks held by writers.
            var tranAggregate = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

            try
            {
                // Database.SqlQuery runs lazily, so the ToList on the next line has to happen
                // before Commit, or the query would run after the transaction ends.
                var result = Repository.Database.SqlQuery<RptMonthOnMonthBasisBranchDTO>(resultSql, sqlparams.ToArray());
                List<RptMonthOnMonthBasisBranchDTO> list = result.ToList();
                tranAggregate.Commit();
                return list;

            }
            catch (Exception ex)
            {
                // On failure the transaction is rolled back and the exception rethrown to the
                // caller.
                tranAggregate.Rollback();
                throw ex;
            }
            finally
            {
                // Runs after both paths, so the transaction is disposed whether the query returned
                // or threw.
                if (tranAggregate != null) tranAggregate.Dispose();
            }
        }

        /// <summary>
        /// Builds the footer for the grid: the row count and column totals under the same filter as
        /// Query, but with no paging. If QuerySum returns no rows, the result keeps its defaults
        /// and only time is set.
        /// </summary>
        public override Core.ReportSumDTO<RptMonthOnMonthBasisBranchDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var aggregate = new Core.ReportSumDTO<RptMonthOnMonthBasisBranchDTO>();

            var dt = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                var rows = dt.Rows[0];
                // total comes from COUNT(1) in QuerySum and is converted with
                // Common.SIConverter.TryInt.
                aggregate.total = Common.SIConverter.TryInt(rows["total"]);
                // Passes aggregate.row and the single result row to SyncPropertyValue, then marks
                // the row level 0.
                SyncPropertyValue(aggregate.row, rows);
                aggregate.row.level = 0;
            }
            aggregate.time = DateTime.Now;
            return aggregate;
        }

        /// <summary>
        /// Runs the rebuild batch, then COUNT(1) AS total plus the sums over det with the same
        /// filter, returning a DataTable with one row. It uses a new SqlConnection made from the
        /// context's connection string, not the context's own connection.
        /// </summary>
        private System.Data.DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlpre = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetSumSqlString();
            string filterStr = string.Empty;
            if (conditions.ContainsKey("filter")) filterStr = Common.GridFilter.Checked(conditions["filter"].ToObject<string>());
            List<System.Data.SqlClient.SqlParameter> sqlparams = GetParams(conditions, null);

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Common.Message.ArgNull);
            }

            // With an empty sum list only the count is selected, since the leading comma is added
            // only when sumSql is non-empty.
            string resultSql = string.Format("set ARITHABORT ON; {0} ;WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ", sqlpre, sql, !string.IsNullOrEmpty(sumSql) ? "," + sumSql : "", !string.IsNullOrEmpty(filterStr) ? string.Format("AND {0}", filterStr) : "");

            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Repository.Database.Connection.ConnectionString);
            if (conn.State != System.Data.ConnectionState.Open)
            {
                conn.Open();
            }

            // Read-uncommitted transaction on the new connection, the same isolation level Query
            // uses.
            var tran = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                var cmd = new System.Data.SqlClient.SqlCommand(resultSql, conn, tran);
                // 360-second timeout, because the batch scans the VIP, gift certificate and daily
                // sales tables for two months before totalling.
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(sqlparams.ToArray());
                System.Data.DataTable dt = new System.Data.DataTable();
                System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(cmd);
                // Fill runs the whole batch; the rows it returns come from the final SELECT.
                da.Fill(dt);
                tran.Commit();
                return dt;
            }
            catch (Exception ex)
            {
                // Rolls back and rethrows; the finally block then disposes the transaction and
                // closes the connection.
                tran.Rollback();
                throw ex;
            }
            finally
            {
                if (tran != null) tran.Dispose();
                // The connection was opened here, so it is disposed here on both the success and
                // the failure path.
                conn.Dispose();
            }
        }

        /// <summary>
        /// Export with no sort arguments passes every argument on to the base implementation
        /// unchanged.
        /// </summary>
        public override bool Export(Core.ReportSumDTO<RptMonthOnMonthBasisBranchDTO> sum, System.Collections.Generic.List<Common.ExcelColumn> columns, System.Collections.Generic.Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            return base.Export(sum, columns, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref filePath, ref error);
        }

        /// <summary>
        /// Export with sort and direction passes every argument, including the ref filePath and
        /// error, on to the base implementation.
        /// </summary>
        public override bool Export(string sort, bool asc, Core.ReportSumDTO<RptMonthOnMonthBasisBranchDTO> sum, System.Collections.Generic.List<Common.ExcelColumn> columns, System.Collections.Generic.Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            return base.Export(sort, asc, sum, columns, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref filePath, ref error);
        }

    }
}
