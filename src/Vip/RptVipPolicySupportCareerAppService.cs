/*
 * Builds and runs two SQL Server reports on member sales, grouped by the member's occupation code.
 * The first is a profit report per occupation, served by QueryProfit and CreateProfitReportSum.
 * The second is a detail of brand, unit and main supplier sales per occupation, served by
 * GetSqlString, GetSumSqlString, GetParams and GetDefaultSort, which the base report class drives.
 * Each report starts from a SQL template whose placeholders receive WHERE clauses built from the
 * conditions dictionary, the operator's branch grants or area card types, and brand or category
 * data rights. User-typed values reach SQL only through GetParams, whose parameter names and
 * presence checks mirror the clauses; paging, sorting, the grid filter and totals wrap the
 * template in a CTE named det.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// The type argument is the detail row DTO used by the base class; the occupation profit rows
    /// come back as RptVipPolicySupportCareerProfitDTO through QueryProfit and
    /// CreateProfitReportSum, which build their SQL with GetProfitSqlString instead of
    /// GetSqlString.
    /// </summary>
    public class RptVipPolicySupportCareerAppService : BaseReportAppService<RptVipPolicySupportCareerAmtDTO>
    {
        /// <summary>
        /// Supplies the card type list from IsVipManageByAreaActive; when that list is non-empty,
        /// both SQL builders limit members by card type instead of limiting sale lines by branch.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipPolicySupportCareerAppService()
        {
           // Nothing else assigns the field, so each service instance works with the
           // VipSettingService it creates here.
           _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the footer for the profit grid: total is the number of occupation rows that pass
        /// the grid filter, and row holds the summed count, sale_money, prof_amt and num columns
        /// from QueryProfitSum. When the query yields no row, total and row keep the defaults of
        /// ReportSumDTO.
        /// </summary>
        public ReportSumDTO<RptVipPolicySupportCareerProfitDTO> CreateProfitReportSum(
            Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
             string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            ReportSumDTO<RptVipPolicySupportCareerProfitDTO> reportSum = new ReportSumDTO<RptVipPolicySupportCareerProfitDTO>();

            DataTable dt = QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];

                // total is the COUNT(1) column of the summary batch, converted by
                // SIConverter.TryInt.
                reportSum.total = SIConverter.TryInt(dr["total"]);
                // Fills the summary row from the same DataRow, whose column names are the aliases
                // written in GetProfitSumSqlString.
                base.SyncPropertyValue(reportSum.row, dr);
                // Level 0 marks this as the summary line rather than a data line.
                reportSum.row.level = 0;
            }
            // Stamped on every call, including when no summary row came back.
            reportSum.time = DateTime.Now;
            return reportSum;
        }

        /// <summary>
        /// 查询统计汇总数据
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店交易类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前区域编号</param>
        /// <returns></returns>
        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // Uses the same template as QueryProfit, so the totals cover exactly the rows the
            // paged query can return for the same conditions and grid filter.
            string sql = this.GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumsql = this.GetProfitSumSqlString();
            string filter = string.Empty;
            // The grid filter goes through GridFilter.Checked and into the outer WHERE over det,
            // so it can only reference columns det exposes: career, num, count, sale_money and
            // prof_amt.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            // time is null here, so an endDate of today or later becomes that day at 23:59:59
            // rather than a caller-given moment; see GetParams.
            List<SqlParameter> pars = GetParams(conditions, null);
            // An empty template throws ArgumentNullException before any connection is opened.
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // Example: with filter X the batch reads WITH det AS(profit sql) SELECT COUNT(1) AS
            // total, sum(count) as count, SUM(sale_money) AS sale_money, ... FROM det WHERE 1=1
            // AND X. ARITHABORT is switched on for the batch and off again at its end.
            string strSql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ",
                sql, !string.IsNullOrEmpty(sumsql) ? ("," + sumsql) : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            // A separate SqlConnection built from the repository's connection string rather than
            // the context's own connection, so this method opens it here and disposes it in
            // finally.
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            // ReadUncommitted makes the read take no shared locks and see rows other transactions
            // have not committed; the transaction only carries that isolation level.
            SqlTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);//ReadUncommitted读取，在当前事务中更改行，但尚未提交修改
            try
            {
                SqlCommand cmd = new SqlCommand(strSql, conn, trans);
                // Command timeout in seconds, so the summary may run for up to six minutes.
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(pars.ToArray());
                DataTable dt = new DataTable();
                SqlDataAdapter sdap = new SqlDataAdapter(cmd);
                // The summary batch returns one row, which CreateProfitReportSum reads.
                sdap.Fill(dt);
                trans.Commit();
                return dt;
            }
            catch (Exception ex)
            {
                // Rolls back the read transaction, then passes the exception on to the caller.
                trans.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on both the success and the failure path; disposing the connection also
                // closes it.
                if (trans != null)
                    trans.Dispose();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 查询报表数据
        /// </summary>
        /// <param name="beginPosition"></param>
        /// <param name="endPosition"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public List<RptVipPolicySupportCareerProfitDTO> QueryProfit(int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
             string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo,
            DateTime? time
            )
        {
            // Returns one page of occupation rows: validates sort, numbers the rows that pass the
            // grid filter with ROW_NUMBER in the chosen order, and keeps rn from beginPosition to
            // endPosition inclusive. Either bound may be null, which leaves that side of the range
            // open.
            string sqlString = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // time is passed on, so an endDate of today or later is capped at that moment instead
            // of at 23:59:59.
            List<SqlParameter> lstParameters = GetParams(conditions, time);
            string defaultSort = GetProfitDefaultSort();

            string sqlWhere = string.Empty;
            if (conditions.ContainsKey("filter"))
                sqlWhere = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // sort is written into ORDER BY as text, so only word characters, dots, spaces and
            // commas pass; anything else discards it and the default order applies. Example:
            // sale_money,num passes, sale_money; does not.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\.\s,]+$"))
                sort = null;

            // The default already ends in desc, which is why no direction is appended when sort is
            // empty.
            string sort1 = defaultSort;

            // 列排序
            if (!string.IsNullOrEmpty(sort))
                sort1 = string.Format("{0}", sort);

            // Example: sort prof_amt, asc false, positions 21 and 40 give ORDER BY prof_amt DESC
            // and WHERE 1=1 AND rn >= 21 AND rn <= 40, so rows 21 to 40 come back. With an empty
            // sort it reads ORDER BY sale_money desc. The positions are ints formatted straight
            // into the text.
            string orderBySql = string.Format("set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                sqlString,
                sort1,
                !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "",
                !string.IsNullOrEmpty(sqlWhere) ? string.Format("AND {0}", sqlWhere) : "",
                beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                );

            // This transaction is opened on the repository's own Database, so the query runs on
            // the context's connection and only the transaction is disposed afterwards.
            var tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                // SqlQuery maps result columns onto RptVipPolicySupportCareerProfitDTO properties
                // by name; ToList runs the query inside the transaction, before the commit.
                var query = this.Repository.Database.SqlQuery<RptVipPolicySupportCareerProfitDTO>(orderBySql, lstParameters.ToArray());
                var result = query.ToList();
                // Commit only ends the read transaction; the batch writes nothing.
                tran.Commit();
                return result;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw ex;
            }
            finally
            {
                if (tran != null)
                    (tran as IDisposable).Dispose();
            }
        }

        /// <summary>
        /// Default order of the profit page: highest signed sales first.
        /// </summary>
        protected string GetProfitDefaultSort()
        {
            return "sale_money desc";
        }

        /// <summary>
        /// 获取统计SQL语句
        /// </summary>
        /// <returns></returns>
        protected string GetProfitSumSqlString()
        {
            // Each alias must match a column of the profit SQL, because the summary selects from
            // det; count adds the per-occupation distinct card counts and num the per-occupation
            // distinct flow numbers.
            return "sum(count) as count,SUM(sale_money) AS sale_money,SUM(prof_amt) AS prof_amt,sum(num) as num";
        }

        /// <summary>
        /// Builds the occupation profit query in three layers. The innermost select joins sale
        /// lines, member records and items through WHERE conditions and signs each line by
        /// sell_way. The middle layer adds card_money, the signed total of the line's card over all
        /// kept lines. The outer layer filters card_money by the amount range, groups by vip_work,
        /// and maps codes 1 to 7 to occupation labels and any other code to 其他.
        /// </summary>
        private string GetProfitSqlString(
            Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            // {0} receives the line-level WHERE, {1} the card-amount WHERE followed by GROUP BY.
            // Example: a B line with sale_money 50, sale_qnty 2 and cost_price 20 contributes
            // sale_money -50 and prof_amt -(50 - 2*20) = -10; the same line as C contributes 0 to
            // both; any other sell_way keeps 50 and 10.
            string sqlString = @"
            SELECT (CASE ss.vip_work WHEN '1' THEN '法人代表' WHEN '2' THEN '企业管理者' WHEN '3' THEN '公务员' WHEN '4' THEN '教师' WHEN '5' THEN '职员' WHEN '6' THEN '军人' WHEN '7' THEN '学生' ELSE '其他' END) as career,
                   COUNT(DISTINCT ss.flow_no) AS num,COUNT(DISTINCT ss.card_id) AS count,SUM(ss.sale_money) AS sale_money,SUM(prof_amt) AS prof_amt FROM (
                   SELECT xx.vip_work,
                     xx.flow_no,xx.card_id,xx.sale_money,xx.prof_amt,SUM(xx.sale_money) OVER (PARTITION BY xx.card_id) AS card_money
                     FROM (
                   SELECT v.vip_work,
                   f.flow_no,v.card_id,(CASE f.sell_way when 'C' THEN 0 WHEN 'B' THEN  -f.sale_qnty ELSE f.sale_qnty end) AS sale_qnty,
                   (CASE f.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -f.sale_money ELSE f.sale_money end) AS sale_money,
                   (CASE f.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -(f.sale_money-f.sale_qnty*f.cost_price) ELSE (f.sale_money-f.sale_qnty*f.cost_price) end) AS prof_amt,
                   i.item_no
                    FROM dbo.t_rm_saleflow f
                   ,t_rm_vip_info v
                   ,t_bd_item_info i
                   {0}
                   ) xx
                   ) ss {1} ";

            // sbWhereSql filters single sale lines inside the innermost select; sbSumWhereSql
            // filters on card_money, which exists only after the window sum and so cannot be
            // tested at line level.
            StringBuilder sbWhereSql = new StringBuilder();
            StringBuilder sbSumWhereSql = new StringBuilder();

            // The join conditions for the comma-separated tables are always appended, so the
            // line-level WHERE is never empty.
            sbWhereSql.Append(" and f.card_id = v.card_id  AND f.item_no=i.item_no");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhereSql.Append(" AND f.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhereSql.Append(" AND f.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // card_money is summed per card before this filter, so the range keeps or drops
                // every line of a card together. Example: a card with lines of 30 and 80 has
                // card_money 110, and both lines pass amtbegin 100.
                sbSumWhereSql.Append(" and isnull(ss.card_money,0) >= @amtbegin");
            }

            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                sbSumWhereSql.Append(" and isnull(ss.card_money,0) <= @amtend");
            }

            // Appended after the amount conditions because {1} is the tail of the statement; any
            // condition added after this line would land behind GROUP BY.
            sbSumWhereSql.Append(" GROUP BY ss.vip_work ");

            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim())
              && conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                // With both dates, a member is kept when either date lies within the card's
                // vip_start_date to vip_end_date span; with only one date, that date alone must
                // lie within it.
                sbWhereSql.Append(" AND (@jfbegin BETWEEN v.vip_start_date AND v.vip_end_date OR @jfend BETWEEN v.vip_start_date AND v.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                sbWhereSql.Append(" AND @jfbegin BETWEEN v.vip_start_date AND v.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                sbWhereSql.Append(" AND @jfend BETWEEN v.vip_start_date AND v.vip_end_date ");
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                sbWhereSql.Append(" AND v.vip_sex = @vip_sex ");
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                //根据生日年份至当年相差的年数进行比较
                sbWhereSql.Append(" AND (isnull(ROUND(year(getdate())-year(v.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                sbWhereSql.Append(" AND (isnull(ROUND(year(getdate())-year(v.birthday),-1,-1),0)) <= @ageend ");
            }

            string strBranch;

            //是否总店登陆
            if (currentOperId != "1001")
            {
                // Operator id 1001 skips this whole block, so its queries are not limited by
                // branch or card type. For any other operator strBranch is the granted branch
                // list, inserted as the body of IN(...).
                strBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //员工查询是否区域会员管理
                string cardtype = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                // Branch 0000 with area login: a non-empty card type list limits members by card
                // type; otherwise the first four characters of f.branch_no must be granted, and an
                // empty grant list gives 1=2, an empty result. Branch 0000 without area login gets
                // no limit here.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(cardtype))
                    {
                        // cardtype is inserted as the body of the IN list, so it has to be a
                        // comma-separated list of SQL literals.
                        sbWhereSql.Append(" and v.card_type in (" + cardtype + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(strBranch))
                            sbWhereSql.Append(string.Format(" AND left(f.branch_no,4) IN({0})", strBranch));
                        else
                            sbWhereSql.Append(" AND 1=2");//用户没有任何权限
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(cardtype))
                    {
                        sbWhereSql.Append(" and v.card_type in (" + cardtype + ") ");
                    }
                    else
                    {
                        // Trade type 1 widens the grant to every branch whose branch_header equals
                        // strBranch, plus strBranch itself when its trade_type is 1; here
                        // strBranch is used as one value, not as a list.
                        if (currentBranchTradeType == "1")
                        {
                            sbWhereSql.Append(" AND f.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strBranch + " or (trade_type = '1' and branch_no =" + strBranch + ") )");
                        }
                        else
                        {
                            sbWhereSql.Append(string.Format(" AND f.branch_no IN({0})", strBranch));
                        }
                    }
                }
            }
            DataRightType dataRight;
            string won;
            // The data-right block applies only when UsePriceDataAuthorization returns true: an
            // operator without a grant then gets 1=2, and one with a grant is limited by the code
            // list in won.
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool gstrd = CheckDataGrant(currentOperId, out dataRight, out won);

            if (usePriceDataAuthorization)
            {
                if (gstrd)
                {
                    if (dataRight == DataRightType.AllBrand)
                    {
                        // Read from system settings every time the query is built.
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                        // brand_one_level_6bit 1 compares the whole brand code with won; otherwise
                        // a brand matches when its first two or its first character appear in won,
                        // so a two-character entry covers every brand starting with it.
                        if (brand_one_level_6bit == "1")
                        {
                            sbWhereSql.AppendFormat(" AND (i.item_brand IN({0})) ", won);
                        }
                        else
                        {
                            sbWhereSql.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", won);
                        }
                    }
                    else if (dataRight == DataRightType.Category)
                    {
                        // Category rights use the same prefix rule on item_clsno: the first two or
                        // the first character must appear in won.
                        sbWhereSql.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", won);
                    }
                }
                else
                {
                    sbWhereSql.Append(" AND 1=2");//用户没有任何权限 
                }
            }

            // Each builder gets a WHERE 1=1 prefix so every appended clause can start with AND;
            // the line filter becomes {0} and the card filter with its GROUP BY becomes {1}.
            string whereString = sbWhereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhereSql.ToString()) : "";
            string whereSumString = sbSumWhereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSumWhereSql.ToString()) : "";
            string sql = string.Format(sqlString, whereString, whereSumString);

            return sql;
        }

        /// <summary>
        /// 获取查询SQL语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
             string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            // Detail rows per occupation, brand, unit and main supplier. The innermost select
            // totals signed quantity and money per card and item, keeping only cards whose signed
            // total over the same sale rows falls within the amount range; that result joins
            // members, items and suppliers, and the outer grouping sums by occupation code, brand,
            // unit and supplier name. {0} and {1} both receive the sale-flow WHERE, {2} the smoney
            // range, {3} the member and item WHERE.
            string sqlString = @"
            SELECT (CASE xx.vip_work WHEN '1' THEN '法人代表' WHEN '2' THEN '企业管理者' WHEN '3' THEN '公务员' WHEN '4' THEN '教师' WHEN '5' THEN '职员' WHEN '6' THEN '军人' WHEN '7' THEN '学生' ELSE '其他' END) as career,
                xx.item_brand as item_brandname,
                xx.unit_no,
                xx.sale_qnty,
                xx.sale_money,
                xx.sup_name as main_supcust
                 FROM 
                (
                SELECT  x.vip_work,
                i.item_brand,
                i.unit_no,
                SUM(f.sale_qnty) AS sale_qnty,
                SUM(f.sale_money) AS sale_money,
                sus.sup_name
                 FROM t_rm_vip_info x
                 JOIN (select  card_id,
                                		item_no,
                                		sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_qnty else sale_qnty end) as sale_qnty,
                                		sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_money
                                	from t_rm_saleflow
                                	 {0}
                                	 and card_id in ( 
                                    select card_id from (
                                    select card_id,sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as smoney from t_rm_saleflow
                                     {1}  
                                    group by card_id
                                    ) filtercard  {2}
                                )
                                	group by card_id,item_no) f ON x.card_id=f.card_id
                 JOIN t_bd_item_info i ON f.item_no=i.item_no
                 JOIN dbo.t_bd_supcust_info sus ON i.main_supcust=sus.supcust_no
                {3}
                	   GROUP BY x.vip_work,i.item_brand,i.unit_no,sus.sup_name
                ) xx";

            // Three builders: sbWhereSql for t_rm_saleflow rows, sbSumWhereSql for the per-card
            // smoney total, and sbDotWhereSql for columns of x and i after the joins.
            StringBuilder sbWhereSql = new StringBuilder();
            StringBuilder sbSumWhereSql = new StringBuilder();
            StringBuilder sbDotWhereSql = new StringBuilder();


            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // smoney is the card's signed total over the same dated and branch-limited sale
                // rows, so the range selects cards and all of their items are then reported.
                sbSumWhereSql.Append(" and isnull(smoney,0) >= @amtbegin");
            }

            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                sbSumWhereSql.Append(" and isnull(smoney,0) <= @amtend");
            }

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date columns are unqualified because this clause is placed in two selects
                // over t_rm_saleflow.
                sbWhereSql.Append(" AND oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhereSql.Append(" AND oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim())
              && conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                // Validity-date, sex and age conditions go to sbDotWhereSql, since they test
                // member columns that exist only after the join to x.
                sbDotWhereSql.Append(" AND (@jfbegin BETWEEN x.vip_start_date AND x.vip_end_date OR @jfend BETWEEN x.vip_start_date AND x.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                sbDotWhereSql.Append(" AND @jfbegin BETWEEN x.vip_start_date AND x.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                sbDotWhereSql.Append(" AND @jfend BETWEEN x.vip_start_date AND x.vip_end_date ");
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                sbDotWhereSql.Append(" AND x.vip_sex = @vip_sex ");
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                //根据生日年份至当年相差的年数进行比较
                sbDotWhereSql.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                sbDotWhereSql.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) <= @ageend ");
            }

            string strBranch;

            //是否总店登陆
            if (currentOperId != "1001")
            {
                strBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //员工查询是否区域会员管理
                string cardtype = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(cardtype))
                    {
                        // Card type limits join the member filter, while branch limits join the
                        // sale-flow filter; the branch rules are the same as in
                        // GetProfitSqlString.
                        sbDotWhereSql.Append(" and x.card_type in (" + cardtype + ") ");
                    }
                    else
                    {
                        // Branch clauses are qualified with the table name t_rm_saleflow rather
                        // than an alias, because the same clause is reused in both sale-flow
                        // selects and neither of them aliases the table.
                        if (!string.IsNullOrEmpty(strBranch))
                            sbWhereSql.Append(string.Format(" AND left(t_rm_saleflow.branch_no,4) IN({0})", strBranch));
                        else
                            sbWhereSql.Append(" AND 1=2");//用户没有任何权限
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(cardtype))
                    {
                        sbDotWhereSql.Append(" and x.card_type in (" + cardtype + ") ");
                    }
                    else
                    {
                        if (currentBranchTradeType == "1")
                        {
                            sbWhereSql.Append(" AND t_rm_saleflow.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strBranch + " or (trade_type = '1' and branch_no =" + strBranch + ") )");
                        }
                        else
                        {
                            sbWhereSql.Append(string.Format(" AND t_rm_saleflow.branch_no IN({0})", strBranch));
                        }
                    }
                }
            }
            // Data-right clauses reference i, which only exists after the joins, so they go into
            // the member filter {3} rather than the sale-flow filter.
            DataRightType dataRight;
            string won;
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool gstrd = CheckDataGrant(currentOperId, out dataRight, out won);

            if (usePriceDataAuthorization)
            {
                if (gstrd)
                {
                    if (dataRight == DataRightType.AllBrand)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                        if (brand_one_level_6bit == "1")
                        {
                            sbDotWhereSql.AppendFormat(" AND (i.item_brand IN({0})) ", won);
                        }
                        else
                        {
                            sbDotWhereSql.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", won);
                        }
                    }
                    else if (dataRight == DataRightType.Category)
                    {
                        sbDotWhereSql.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", won);
                    }
                }
                else
                {
                    sbDotWhereSql.Append(" AND 1=2");//用户没有任何权限 
                }
            }

            string whereString = sbWhereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhereSql.ToString()) : "";
            string whereSumString = sbSumWhereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSumWhereSql.ToString()) : "";
            string sumDowWhereString = sbDotWhereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbDotWhereSql.ToString()) : "";
            // whereString is passed twice so the item totals and the per-card amount totals read
            // the same set of sale rows.
            string sql = string.Format(sqlString, whereString, whereString, whereSumString, sumDowWhereString);

            return sql;
        }

        /// <summary>
        /// 获取统计SQL语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals for the detail grid; both aliases are output columns of GetSqlString.
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Adds one SqlParameter for each condition that the SQL builders test with the same
            // key and the same non-empty check, so every @name they write has a value. Dates, ages
            // and amounts are converted to typed values here instead of being formatted into the
            // SQL.
            List<SqlParameter> lstParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();

                // A value that converts to null falls back to a lower bound in the year 1900.
                DateTime dateTime = new DateTime(1900, 1, 1, 0, 0, 0);

                if (date.HasValue)
                    dateTime = date.Value;

                lstParams.Add(new SqlParameter("@beginDate", dateTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime dateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // An endDate of today or later together with a caller-given time uses that
                    // moment as the bound; otherwise the bound is the end of the given day.
                    // Example: a past endDate D gives D at 23:59:59, so sales on D itself are
                    // included. A value that converts to null gives a bound in the year 9999.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dateTime = time.Value;
                    }
                    else
                    {
                        dateTime = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lstParams.Add(new SqlParameter("@endDate", dateTime));
            }

            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["jfbegin"].ToObject<DateTime?>();

                DateTime dateTime = new DateTime(1900, 1, 1, 0, 0, 0);

                if (date.HasValue)
                    dateTime = date.Value;

                lstParams.Add(new SqlParameter("@jfbegin", dateTime));
            }

            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["jfend"].ToObject<DateTime?>();
                // jfend never uses time: a given day always extends to 23:59:59, and a null value
                // falls back to the year 9999.
                DateTime dateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    dateTime = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                lstParams.Add(new SqlParameter("@jfend", dateTime));
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                // Sent as the given string for the equality test on vip_sex.
                lstParams.Add(new SqlParameter("@vip_sex", conditions["sex"].ToObject<string>()));
            }

            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // Ages are sent as decimals so they compare with the truncated year gap computed
                // in SQL.
                lstParams.Add(new SqlParameter("@agebegin", conditions["agebegin"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@ageend", conditions["ageend"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // Amounts are decimals and bound card_money in the profit query and smoney in the
                // detail query.
                lstParams.Add(new SqlParameter("@amtbegin", conditions["amtbegin"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@amtend", conditions["amtend"].ToObject<decimal>()));
            }

            return lstParams;
        }

        protected override string GetDefaultSort()
        {
            // Default order of the detail report: highest signed sales first.
            return "sale_money desc";
        }
    }
}
