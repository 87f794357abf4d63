/*
 * Builds and runs a SQL Server report that totals deposit and pickup quantities, sale amounts and
 * cost amounts per branch from luggage records. Query runs the per-branch SQL from GetSqlString
 * with row-number paging. CreateReportSum runs GetSqlString1, which wraps the same per-branch SQL
 * in one grand-total row. Both builders fill two placeholders: {0}, a WHERE clause on the luggage
 * rows, and {1}, an AND list on the daily cost table. These carry the date and branch filters plus
 * the access clause from GrantByBranch, and GetParams supplies the matching parameter values. When
 * IsQueryByProc is true, both entry points hand off to the base class's procedure methods instead.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System;
using System.Text;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// （寄存/取货数量汇总报表）
    /// </summary>
    public class RptLuggageQueryQtySumAppService : BaseReportAppService<RptLuggageQueryQtySumDTO>
    {
        /// <summary>
        /// GrantByBranch reads the nlimit_get_luggege setting through this field, while it reads
        /// branch_data_grant through _sysSetSrv.
        /// </summary>
        private ISysSettingService sysSetSrv;
        private bool isWT = false;

        public RptLuggageQueryQtySumAppService()
        {
            this.sysSetSrv = new SysSettingService();
        }

        protected override string GetSumSqlString()
        {
            return "true";
        }

        /// <summary>
        /// Query falls back to this value when the caller passes no sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Each luggage row gets an amount (limit_qty × sale_price) and a cost amount (limit_qty ×
        /// the day's cost_price). The cost comes from a left join on item, on the first four
        /// characters of the branch number, and on the date part (style 120 gives yyyy-mm-dd), so a
        /// row with no matching cost row has a null cost. Rows are summed per branch, memo, flow
        /// and sell_way, and the branch name is joined in. Rows with sell_way 'B' count as pickups
        /// and all others as deposits. Example: a branch with deposit rows of 5 and 3 and a pickup
        /// row of 2 gets deposit_qty 8, pickup_qty 2, depi_qty 6.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The text ends with "where 1=1" so that Query can append " AND gh.rn ..." paging
            // terms directly. Its only format placeholders are {0} and {1}, so any literal brace
            // added to this SQL would break string.Format.
            string sqlbuffer = @"with cr as(
    select jh.branch_no,b.branch_name,jh.memo,limitqty,saleprice,validprice,sell_way
	from 
	(
			select branch_no,memo,SUM(limit_qty) as limitqty,
			SUM(price) as saleprice,
			SUM(cost_price) as validprice,sell_way
			from 
			(	
	 			select 
                    flow_no,sell_way,branch_no,limit_qty,memo,price,cost_price,oper_date 
                from(
				    select t.flow_no,t.sell_way,t.branch_no,t.item_no,limit_qty,t.memo,t.oper_date,
				    (limit_qty*t.sale_price) as price,--(寄存/存取)金额
				    (limit_qty*d.cost_price) as cost_price --(寄存/存取)成本金额

				     from t_rm_tend_luggage_info t 
			        left join (select item_no, oper_date, branch_no, cost_price from t_da_jxc_daysum as da where 1=1 {1} ) d on d.item_no = t.item_no and d.branch_no = left(t.branch_no,4) and d.oper_date = convert(varchar(10), t.oper_date, 120)
 			)f  {0}  --and sell_way != 'C'
			) gff
			 group by  branch_no,memo,flow_no,sell_way
	 
	 ) jh left join t_bd_branch_info b ON jh.branch_no = b.branch_no 
)
select rn,branch_no,branch_name,deposit_qty,pickup_qty,deposit_price,(deposit_qty-pickup_qty) as depi_qty,
depositcost_price,pickup_price,pickupcost_price,depi_price,depicost_price
from (
select ROW_NUMBER() over(order by branch_no) as rn,branch_no,branch_name,
SUM(deposit_qty) as deposit_qty, 
SUM(pickup_qty) as pickup_qty,
SUM(deposit_price) as deposit_price,
SUM(depositcost_price) as depositcost_price,
SUM(pickup_price) as pickup_price,
SUM(pickupcost_price) as pickupcost_price,
depi_price=SUM(deposit_price)-SUM(pickup_price),
depicost_price=SUM(depositcost_price)-SUM(pickupcost_price)
from
(	select 
    r.branch_no,
    r.branch_name,
    deposit_qty=isnull((case when r.sell_way  <>'B' then limitqty end),0),
	pickup_qty=isnull((case when r.sell_way = 'B' then limitqty end ),0),
	deposit_price=isnull((case when r.sell_way  <>'B' then saleprice end ),0),
    depositcost_price=isnull((case when r.sell_way  <>'B' then validprice end),0),
    pickup_price=isnull((case when r.sell_way = 'B' then saleprice end),0),
    pickupcost_price=isnull((case when r.sell_way = 'B' then validprice end),0)
	from cr r
	) hh
	group by hh.branch_no,hh.branch_name
 ) gh  where 1=1 ";

            // condition filters the luggage rows through alias f and fills {0`; condition1 filters
            // the daily cost table through alias da and fills {1}.
            StringBuilder condition = new StringBuilder();
            StringBuilder condition1 = new StringBuilder();

            // A filter is added only when its key exists and its trimmed text is non-empty.
            // GetParams applies the same test, so each @name written here has a matching
            // parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND oper_date >= @beginDate ");
                condition1.Append(" AND da.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND oper_date <= @endDate ");
                condition1.Append(" AND da.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The parameter value carries a trailing "%", so this is a prefix match. The cost
                // table uses its first four characters to line up with the join's
                // left(t.branch_no,4). Example: input "0101" gives "0101%" here and "0101" for da.
                condition.Append(" AND branch_no LIKE @branch_no");
                condition1.Append(" AND da.branch_no LIKE left(@branch_no,4)");
            }

            // The access rule is built twice with different aliases, so both the luggage rows and
            // the cost rows are limited to the branches the operator may see.
            string grant1 = this.GrantByBranch("f", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condition.Append(grant1);

            grant1 = this.GrantByBranch("da", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condition1.Append(grant1);


            // If there are no filters and no access clause, no WHERE is added at all. Otherwise
            // "1=1" lets every appended piece start with AND.
            string where = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";
            string sql = string.Format(sqlbuffer, where, condition1.ToString());

            return sql;
        }

        /// <summary>
        /// Wraps the same per-branch SQL as GetSqlString in an outer SELECT that sums all branch
        /// rows into one row, with a constant total of 1 for CreateReportSum to read. The two SQL
        /// texts and their filter code must change together, or the total row will stop matching
        /// the grid. With no matching data, the outer aggregate still returns one row: total is 1
        /// and the sums are null.
        /// </summary>
        protected string GetSqlString1(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlbuffer = @"
                 with cr as(
    select jh.branch_no,b.branch_name,jh.memo,limitqty,saleprice,validprice,sell_way
	from 
	(
			select branch_no,memo,SUM(limit_qty) as limitqty,
			SUM(price) as saleprice,sell_way,
			SUM(cost_price) as validprice
			from 
			(	
	 			select 
                    flow_no,sell_way,branch_no,limit_qty,memo,price,cost_price,oper_date
                from(
				    select t.flow_no,t.sell_way,t.branch_no,t.item_no,limit_qty,t.memo,t.oper_date,
				    (limit_qty*t.sale_price) as price,--(寄存/存取)金额
				    (limit_qty*d.cost_price) as cost_price --(寄存/存取)成本金额

				     from t_rm_tend_luggage_info t 
			        left join (select item_no, oper_date, branch_no, cost_price from t_da_jxc_daysum as da where 1=1 {1} ) d on d.item_no = t.item_no and d.branch_no = left(t.branch_no,4) and d.oper_date = convert(varchar(10), t.oper_date, 120)
 			)f  {0}  --and sell_way != 'C'
			) gff
			 group by  branch_no,memo,flow_no,sell_way
	 
	 ) jh left join t_bd_branch_info b ON jh.branch_no = b.branch_no 
)
select  1 as total,
                SUM(deposit_qty) as deposit_qty,
                SUM(pickup_qty) as pickup_qty,
                SUM(deposit_price) as deposit_price,
                SUM(depi_qty) as depi_qty,
                SUM(depositcost_price) as depositcost_price,
                SUM(pickup_price) as pickup_price,
                SUM(pickupcost_price) as pickupcost_price,
                SUM(depi_price) as depi_price,
                SUM(depicost_price) as depicost_price
                 from 
                 (
select rn,branch_no,branch_name,deposit_qty,pickup_qty,deposit_price,(deposit_qty-pickup_qty) as depi_qty,
depositcost_price,pickup_price,pickupcost_price,depi_price,depicost_price
from (
select ROW_NUMBER() over(order by branch_no) as rn,branch_no,branch_name,
SUM(deposit_qty) as deposit_qty, 
SUM(pickup_qty) as pickup_qty,
SUM(deposit_price) as deposit_price,
SUM(depositcost_price) as depositcost_price,
SUM(pickup_price) as pickup_price,
SUM(pickupcost_price) as pickupcost_price,
depi_price=SUM(deposit_price)-SUM(pickup_price),
depicost_price=SUM(depositcost_price)-SUM(pickupcost_price)
from
(	select 
    r.branch_no,
    r.branch_name,
    deposit_qty=isnull((case when r.sell_way  <>'B' then limitqty end),0),
	pickup_qty=isnull((case when r.sell_way = 'B' then limitqty end ),0),
	deposit_price=isnull((case when r.sell_way  <>'B' then saleprice end ),0),
    depositcost_price=isnull((case when r.sell_way  <>'B' then validprice end),0),
    pickup_price=isnull((case when r.sell_way = 'B' then saleprice end),0),
    pickupcost_price=isnull((case when r.sell_way = 'B' then validprice end),0)
	from cr r
	) hh
	group by hh.branch_no,hh.branch_name
 ) gh  where 1=1 
 
 ) h ";
            // The filter building mirrors GetSqlString step for step, so the total row covers
            // exactly the rows the grid query pages through.
            StringBuilder condition = new StringBuilder();
            StringBuilder condition1 = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND oper_date >= @beginDate ");
                condition1.Append(" AND da.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND oper_date <= @endDate ");
                condition1.Append(" AND da.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND branch_no LIKE @branch_no");
                condition1.Append(" AND da.branch_no LIKE left(@branch_no,4)");
            }

            string grant1 = this.GrantByBranch("f", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condition.Append(grant1);

            grant1 = this.GrantByBranch("da", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condition1.Append(grant1);


            string where = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";
            string sql = string.Format(sqlbuffer, where, condition1.ToString());

            return sql;
        }

        /// <summary>
        /// Parameters are added under the same key tests that the SQL builders use for their AND
        /// terms. Adding a filter in one place without the other leaves a parameter unmatched.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> vList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                // If the begin value converts to no date, the query starts from 1900-01-01
                // 00:00:00.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin.HasValue)
                    beginDate = begin.Value;
                vList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end.HasValue)
                {
                    // When the end date is today or later and the caller supplies a time, that
                    // moment is the cutoff. Otherwise the end date runs to 23:59:59 of that day. A
                    // value that converts to no date uses 9999-01-01.
                    if (end.Value >= DateTime.Now.Date && time.HasValue)
                        endDate = time.Value;
                    else
                        endDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                vList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed branch number plus "%" matches every branch number starting with the
                // input.
                vList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return vList;
        }

        /// <summary>
        /// Returns an AND-prefixed clause, or an empty string when no restriction applies. Operator
        /// "1001" and super-grant operators get no restriction. If branch_data_grant is "1" and the
        /// operator has the branch-data grant flag, rows are limited to the operator's granted
        /// branches. Otherwise the rule depends on whether currentBranchNo is "0000" and on
        /// isAreaLogin. Every branch test compares only the first four characters of the column.
        /// </summary>
        protected override string GrantByBranch(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            IOperGrantService serv = new OperGrantService();
            bool superUser = serv.SuperGrant_flag(currentOperId);
            string columnName = string.Format("{0}.{1}", tableAlias, columnAlias);

            StringBuilder hWhere = new StringBuilder();
            // grantBranch is pasted straight into the SQL below, unquoted for the header and
            // single-branch cases and inside IN(...) for the area case. Its text must therefore
            // already be valid SQL in those positions.
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001" && !superUser)
            {
                if ((this._sysSetSrv.GetSystemValByVarId("branch_data_grant", "0", true) == "1") && serv.BranchDataGrantFlag(currentOperId))
                {
                    // Doubling single quotes keeps the operator id inside one quoted SQL string
                    // literal.
                    string safeOperId = (currentOperId ?? string.Empty).Replace("'", "''");
                    hWhere.AppendFormat(" AND left(isnull({0},''),4) IN( select branch_no from t_sys_oper_branch_data_grant where oper_id = '" + safeOperId + "')", columnName);
                }
                else
                {
                    if (currentBranchNo != "0000")
                    {
                        // An empty grant-branch value yields " AND 1=2", so the report returns no
                        // rows for that operator.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            if (this.IsBranchHeader(currentBranchNo))
                            {
                                // For a header branch, the operator sees every branch whose
                                // branch_header equals grantBranch, plus the trade_type '1' branch
                                // whose number equals grantBranch.
                                hWhere.AppendFormat(" AND left({0},4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )", columnName);
                            }
                            else
                            {
                                // When nlimit_get_luggege is "1", a non-header branch sees every
                                // branch except those with a non-"0000" header or trade_type '1'.
                                // Otherwise it sees only its own grant branch.
                                string nlimitgetLuggege = sysSetSrv.GetSystemValByVarId("nlimit_get_luggege", "0", true);
                                //查看取货门店设置的是否为通用门店
                                if (nlimitgetLuggege == "1")
                                {
                                    hWhere.AppendFormat(" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )", columnName);
                                }
                                else
                                {
                                    hWhere.AppendFormat(" AND left({0},4)=" + grantBranch, columnName);
                                }
                            }
                        }
                        else
                            hWhere.Append(" AND 1=2");

                    }
                    else if ((currentBranchNo == "0000") && isAreaLogin)
                    {
                        // An area login at "0000" sees the branches in the grantBranch list, with
                        // trade_type '1' branches removed.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            hWhere.AppendFormat(" AND left({0},4) IN(" + grantBranch + ")", columnName);
                            hWhere.AppendFormat(" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )", columnName);
                        }
                        else
                            hWhere.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000")
                    {
                        // A non-area login at "0000" gets the same exclusion as the
                        // nlimit_get_luggege case, as long as grantBranch is non-empty.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            hWhere.AppendFormat(" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )", columnName);
                        }
                        else
                            hWhere.Append(" AND 1=2");

                    }
                }
            }

            return hWhere.ToString();
        }


        /// <summary>
        /// Builds the report's total row. The row from QuerySum is copied into sumDto.row and total
        /// is read from its total column. If no table or no row comes back, the DTO is returned
        /// with its defaults.
        /// </summary>
        public override EVMETOR.ESHOP5.Application.Core.ReportSumDTO<RptLuggageQueryQtySumDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptLuggageQueryQtySumDTO> sumDto = new ReportSumDTO<RptLuggageQueryQtySumDTO>();

            //是否按照存储过程查询
            if (conditions.ContainsKey("IsQueryByProc") && conditions["IsQueryByProc"].ToObject<bool>())
            {
                return this.CreateReportSumProc(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            }

            // The timestamp is taken before the query and passed through to GetParams. An end date
            // of today or later then cuts off at this same moment.
            sumDto.time = DateTime.Now;
            DataTable table = this.QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, sumDto.time);
            if (table != null && table.Rows.Count > 0)
            {
                DataRow sumRow = table.Rows[0];
                sumDto.total = sumRow["total"].TryInt();
                this.SyncPropertyValue(sumDto.row, sumRow);
                // level is set to 0 on the total row after the copy, so a level value in the
                // copied columns cannot override it.
                sumDto.row.level = 0;
            }

            return sumDto;
        }
        /// <summary>
        /// Unlike Query, this opens its own SqlConnection from the repository's connection string.
        /// It runs the total SQL from GetSqlString1 under a read-uncommitted transaction and
        /// returns the filled DataTable.
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sql = GetSqlString1(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = conditions["filter"].ToObject<string>();
            List<SqlParameter> pList = GetParams(conditions, time);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // ARITHABORT is switched on before the statement and back off after it, within the
            // same batch.
            string query = string.Format("set ARITHABORT ON;  {0};set ARITHABORT OFF ", sql);
            using (SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString))
            {
            if (!(conn.State == ConnectionState.Open))
            {
                conn.Open();
            }

            using (SqlTransaction myTrans = conn.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    SqlCommand cmd = new SqlCommand(query, conn, myTrans);
                    // The timeout of 360 seconds applies to this summary query only.
                    cmd.CommandTimeout = 360;
                    cmd.Parameters.AddRange(pList.ToArray());
                    DataTable dt = new DataTable();
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    // The commit comes after Fill has read every row, so the rollback in the catch
                    // covers a failure during the read.
                    myTrans.Commit();

                    return dt;
                }
                catch (Exception ex)
                {
                    myTrans.Rollback();
                    throw ex;
                }
            }
            }
        }

        /// <summary>
        /// （寄存/取货数量汇总报表）查询
        /// </summary>
        /// <returns></returns>
        public override List<RptLuggageQueryQtySumDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The SQL text is built before the procedure check, so the access checks in
            // GrantByBranch run even when the procedure path is taken.
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            //是否按照存储过程查询
            if (conditions.ContainsKey("IsQueryByProc") && conditions["IsQueryByProc"].ToObject<bool>())
            {
                return this.QueryProc(beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            }

            List<SqlParameter> args = this.GetParams(conditions, time);

            string defSort = this.GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = conditions["filter"].ToObject<string>();
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            int page = -1, rows = -1;
            if (beginPosition.HasValue && endPosition.HasValue)
            {
                page = beginPosition.Value;
                rows = endPosition.Value - beginPosition.Value + 1;
            }
            string ssort = defSort;
            if (!string.IsNullOrEmpty(sort))
                ssort = sort;
            // Positions are matched against rn, the 1-based ROW_NUMBER ordered by branch_no, and
            // both ends are inclusive. Example: beginPosition 21 and endPosition 40 give " AND
            // gh.rn >=21 AND gh.rn <= 40", which returns the second page of twenty branches.
            string squery = string.Format("set ARITHABORT ON;  {0} {1} {2}; set ARITHABORT OFF ", sql,
                (beginPosition.HasValue ? string.Format(" AND gh.rn >={0}", beginPosition.Value) : ""),
                (endPosition.HasValue ? string.Format(" AND gh.rn <= {0}", endPosition.Value) : ""));

            using (var tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // Result columns are mapped onto RptLuggageQueryQtySumDTO properties by name,
                    // so column aliases in the SQL must match the property names.
                    var results = Repository.Database.SqlQuery<RptLuggageQueryQtySumDTO>(squery, args.ToArray());

                    // Database.SqlQuery runs only when it is enumerated. Calling ToList here makes
                    // the query run inside the transaction, before the commit.
                    List<RptLuggageQueryQtySumDTO> vList = results.ToList();

                    tran.Commit();
                    return vList;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
        }
    }
}
