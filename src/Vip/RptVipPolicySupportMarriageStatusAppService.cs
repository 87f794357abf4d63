/*
 * Builds and runs SQL Server report queries over card-holder sale lines, grouped by the card's
 * marriage value, with a null marriage shown under one fixed label. QueryProfitSum and QueryProfit
 * wrap GetProfitSqlString, which gives one row per marriage value with a distinct flow count, a
 * distinct card count, net sales and profit. These rows serve totals via CreateProfitReportSum and
 * paged reads. The GetSqlString, GetSumSqlString, GetParams and GetDefaultSort overrides serve the
 * base report's detail rows by marriage, brand, unit and main supplier. All builders share the
 * same condition keys, operator limits and data-right limits, and GetParams supplies the matching
 * @parameters.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 满500元支持婚恋状况应用服务
    /// </summary>
    public class RptVipPolicySupportMarriageStatusAppService : BaseReportAppService<RptVipPolicySupportMarriageStatusAmtDTO>
    {
        /// <summary>
        /// 系统会员设置接口
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// 构造器
        /// </summary>
        public RptVipPolicySupportMarriageStatusAppService()
        {
            // Each instance builds its own VipSettingService. Both SQL builders prefer its
            // IsVipManageByAreaActive result over branch limits.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 生成毛利报表汇总数据
        /// </summary>
        /// <param name="conditions">参数数组</param>
        /// <param name="currentOperId">当前操作员id</param>
        /// <param name="currentBranchNo">当前操作员所属门店</param>
        /// <param name="currentBranchTradeType">当前门店经营类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前操作员所属区域</param>
        /// <returns></returns>
        public ReportSumDTO<RptVipPolicySupportMarriageStatusProfitDTO> CreateProfitReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Reads only the first row. Total goes through SIConverter.TryInt, the row is handed
            // with sum.row to SyncPropertyValue, and level is then forced to 0. An empty result
            // leaves only time set beyond the constructor's state.
            ReportSumDTO<RptVipPolicySupportMarriageStatusProfitDTO> sum = new ReportSumDTO<RptVipPolicySupportMarriageStatusProfitDTO>();
            DataTable dt = QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                sum.total = SIConverter.TryInt(dr["total"]);
                SyncPropertyValue(sum.row, dr);

                sum.row.level = 0;
            }
            sum.time = DateTime.Now;
            return sum;
        }

        /// <summary>
        /// 查询毛利报表数据
        /// </summary>
        /// <param name="conditions">参数数组</param>
        /// <param name="currentOperId">当前操作员id</param>
        /// <param name="currentBranchNo">当前操作员所属门店</param>
        /// <param name="currentBranchTradeType">当前门店经营类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前操作员所属区域</param>
        /// <returns></returns>
        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Same grouped SQL as QueryProfit, so total is the number of marriage groups after the
            // grid filter, and the summed columns add those groups up. GetParams gets a null time,
            // so here an end date of today or later always ends at 23:59:59.
            string sqlString = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sqlSum = GetProfitSumSqlString();
            string filter = string.Empty;
            // The checked grid filter becomes an AND term on det and can use only the CTE's
            // columns: marriage_status, num, count, sale_money and prof_amt.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            List<SqlParameter> paramList = GetParams(conditions, null);

            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // COUNT(1) plus the sum list from GetProfitSumSqlString yields a single row. sqlSum is
            // prefixed with a comma only when non-empty, so an empty sum list still leaves valid
            // SQL.
            string countSql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ", sqlString,
                                                                        (!string.IsNullOrEmpty(sqlSum) ? "," + sqlSum : ""),
                                                                        (!string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""));
            // A new SqlConnection is opened from the context's connection string, separate from
            // the EF connection. The read runs under ReadUncommitted, taking no shared locks and
            // possibly reading uncommitted sale rows.
            SqlConnection con = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (con.State != ConnectionState.Open)
            {
                con.Open();
            }
            SqlTransaction tran = con.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(countSql, con, tran);
                // The 360-second timeout is per command and covers the whole batch.
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(paramList.ToArray());
                DataTable outDt = new DataTable();
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(cmd);
                sqlAdapter.Fill(outDt);
                // Commit just ends the read. On failure the transaction is rolled back and the
                // exception rethrown, and the finally block disposes it on both paths.
                tran.Commit();
                return outDt;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw ex;
            }
            finally
            {
                if (tran != null)
                    tran.Dispose();
            }
        }

        /// <summary>
        /// 分页查询明细数据
        /// </summary>
        public List<RptVipPolicySupportMarriageStatusProfitDTO> QueryProfit(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Returns one page of the grouped rows. det is the profit SQL, and ret numbers its
            // rows with ROW_NUMBER after the grid filter, so rn counts filtered rows; the outer
            // WHERE keeps the rn range. Example: beginPosition 1 and endPosition 50 return the
            // first 50 rows. A null bound leaves that side open.
            string sql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> ps = GetParams(conditions, time);
            string defaultSort = GetProfitDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Because sort is pasted into ORDER BY, it is kept only if made of word characters,
            // dots and square brackets. Names like [sale_money] or det.sale_money pass, while
            // anything with a space is dropped and the default is used. In .NET, \w also matches
            // non-ASCII letters and digits.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\.\[\]]+$")) sort = null;
            string sortstr = defaultSort;
            // ASC or DESC is added only for a caller sort, since the default already ends in desc.
            if (!(string.IsNullOrEmpty(sort))) sortstr = sort;

            sql = string.Format("set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                sql,
                sortstr,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // Runs on the EF context's connection under ReadUncommitted. The raw query executes
            // only when enumerated, so ToList sits before Commit to keep the read inside the
            // transaction. The finally block disposes the transaction after either commit or
            // rollback.
            DbContextTransaction tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                DbRawSqlQuery<RptVipPolicySupportMarriageStatusProfitDTO> dbSqlQuery = this.Repository.Database.SqlQuery<RptVipPolicySupportMarriageStatusProfitDTO>(sql, ps.ToArray());
                var list = dbSqlQuery.ToList();
                tran.Commit();
                return list;
            }
            catch (Exception e)
            {
                tran.Rollback();
                throw e;
            }
            finally
            {
                if (tran != null)
                {
                    tran.Dispose();//事务回收... using
                }
            }
        }


        /// <summary>
        /// 查询毛利报表报表默认排序语句
        /// </summary>
        /// <returns></returns>
        protected string GetProfitDefaultSort()
        {
            // Used inside ROW_NUMBER's ORDER BY over det, so it must name a column of the profit
            // SQL.
            return "sale_money desc";
        }

        /// <summary>
        /// 查询毛利报表汇总语句
        /// </summary>
        /// <returns></returns>
        protected string GetProfitSumSqlString()
        {
            // Placed after COUNT(1) in QueryProfitSum. num and count add up per-group distinct
            // counts rather than recounting across groups.
            return "sum(num) as num,SUM(count) AS count,sum(sale_money) as sale_money,SUM(prof_amt) AS prof_amt";
        }

        /// <summary>
        /// 查询满500元支持婚恋状况数据查询语句
        /// </summary>
        /// <param name="conditions">参数数组</param>
        /// <param name="currentOperId">当前操作员id</param>
        /// <param name="currentBranchNo">当前操作员所属门店</param>
        /// <param name="currentBranchTradeType">当前门店经营类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前操作员所属区域</param>
        /// <returns></returns>
        private string GetProfitSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The innermost level joins f, v and i with a comma join whose predicates come from
            // {0}, netting each line: 0 when sell_way is 'C', negated when 'B', otherwise as
            // stored. Profit is money minus quantity times cost_price. The middle level adds
            // card_money, the card's net money over the kept lines, and {1} filters on it and
            // groups by marriage. Example: lines of 400 and 200 plus a 'B' line of 100 give
            // card_money 500.
            string sql = @"
            SELECT ss.marriage as marriage_status,COUNT(DISTINCT ss.flow_no) AS num,COUNT(DISTINCT ss.card_id) AS count,SUM(ss.sale_money) AS sale_money,SUM(prof_amt) AS prof_amt FROM (
                   SELECT xx.marriage,
                     xx.flow_no,xx.card_id,xx.sale_money,xx.prof_amt,SUM(xx.sale_money) OVER (PARTITION BY xx.card_id) AS card_money
                     FROM (
                   SELECT isnull(v.marriage,'未知') as marriage,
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
            // where fills {0} and filters sale lines; where2 fills {1} and holds the card_money
            // range and the grouping. The join predicates are appended first, so {0} always gets a
            // WHERE clause.
            StringBuilder where = new StringBuilder();
            StringBuilder where2 = new StringBuilder();
            where.Append(" and f.card_id = v.card_id  AND f.item_no=i.item_no");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND f.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND f.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // The range is on the card's total, so all of a card's lines are kept or dropped
                // together. A card with no total is treated as 0.
                where2.Append(" and isnull(ss.card_money,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                where2.Append(" and isnull(ss.card_money,0) <= @amtend");
            }
            // GROUP BY must stay after the amount terms and be the last thing in where2; it also
            // keeps whereString2 non-empty.
            where2.Append(" GROUP BY ss.marriage ");
            //日期
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim())
                        && conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                where.Append(" AND (@jfbegin BETWEEN v.vip_start_date AND v.vip_end_date OR @jfend BETWEEN v.vip_start_date AND v.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                where.Append(" AND @jfbegin BETWEEN v.vip_start_date AND v.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                where.Append(" AND @jfend BETWEEN v.vip_start_date AND v.vip_end_date ");
            }

            // Each of these tests mirrors one in GetParams, which adds the parameter under the
            // same key check.
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                where.Append(" AND v.vip_sex = @vip_sex ");
            }
            // Age uses the year difference truncated to a multiple of ten, with a null birthday as
            // 0. Example: a difference of 42 becomes 40, so agebegin 40 and ageend 40 keep
            // differences 40 to 49.
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                where.Append(" AND (isnull(ROUND(year(getdate())-year(v.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                where.Append(" AND (isnull(ROUND(year(getdate())-year(v.birthday),-1,-1),0)) <= @ageend ");
            }

            #region 权限查询
            //不是管理员才需要做这个判断
            if (currentOperId != "1001")
            {
                // For operators other than "1001", a non-empty card-type list from
                // IsVipManageByAreaActive replaces branch limits. Otherwise, branch "0000" with
                // area login matches the first four characters of f.branch_no against the grant
                // list, or adds 1=2 when that list is empty. Any other branch uses the list
                // directly. Branch "0000" without area login gets no limit.
                string grantbranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                var vipstr = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(vipstr))
                    {
                        where.Append(" and v.card_type in (" + vipstr + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(grantbranches))
                            where.Append(" AND left(f.branch_no,4) IN(" + grantbranches + ")");
                        else
                            where.Append(" AND 1=2");
                    }


                }
                else if (currentBranchNo != "0000")
                {
                    // 会员区域权限存在，按照会员区域权限判断；如果不存在，则取操作员的商品权限
                    if (!string.IsNullOrEmpty(vipstr))
                    {
                        where.Append(" and v.card_type in (" + vipstr + ") ");
                    }
                    else
                    {
                        // Here the grant string is compared with =, so it must be a single branch
                        // value. Sales of branches whose branch_header is that value are kept, and
                        // so are the branch's own sales when its trade_type is '1'.
                        if (currentBranchTradeType == "1")//配送门店 取经营类型为1的自己以及下面的连锁门店
                        {
                            where.Append(" AND f.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranches + " or (trade_type = '1' and branch_no =" + grantbranches + ") )");
                        }
                        else
                        {
                            where.Append(" AND f.branch_no IN(" + grantbranches + ")");
                        }
                    }
                }
            }
            #endregion

            #region 数据权限查询

            DataRightType dataType;
            string dataGrantIds;
            bool usePriceDataAuth = UsePriceDataAuthorization();
            // Data rights apply only when UsePriceDataAuthorization is true, though CheckDataGrant
            // runs either way. Lacking a grant adds 1=2 and empties the report. With a grant,
            // dataGrantIds is spliced in as an IN list. Right types other than Brand and Class add
            // nothing.
            bool isDataMgr = CheckDataGrant(currentOperId, out dataType, out dataGrantIds);
            if (usePriceDataAuth)
            {
                if (isDataMgr)
                {
                    if (dataType == DataRightType.Brand)
                    {
                        // With brand_one_level_6bit set to "1", brands match exactly. Otherwise
                        // the first two or first one characters of item_brand must be in the list,
                        // so a grant of '03' also covers '0312'.
                        string barandLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (barandLevel == "1")
                        {
                            where.AppendFormat(" AND (i.item_brand IN({0})) ", dataGrantIds);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataGrantIds);
                        }
                    }
                    else if (dataType == DataRightType.Class)
                    {
                        where.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataGrantIds);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                }

            }
            #endregion

            // whereString2 is always set because of the GROUP BY. {0} gets the line terms and {1}
            // the per-card terms.
            string whereString = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            string whereString2 = where2.Length > 0 ? string.Format(" WHERE 1=1 {0}", where2.ToString()) : "";
            string sqlString = string.Format(sql, whereString, whereString2);
            return sqlString;
        }










        #region 满500元支持婚恋状况报表

        /// <summary>
        /// 查询满500元支持婚恋状况数据查询语句
        /// </summary>
        /// <param name="conditions">参数数组</param>
        /// <param name="currentOperId">当前操作员id</param>
        /// <param name="currentBranchNo">当前操作员所属门店</param>
        /// <param name="currentBranchTradeType">当前门店经营类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前操作员所属区域</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Detail rows for the base report: net quantity and money per marriage value, brand,
            // unit and main supplier name. Subquery f sums each card's lines per item over {0},
            // limited to cards whose net total over {1} passes the smoney range in {2}; {3}
            // filters the joined card, item and supplier rows. Grouping is on the raw marriage
            // value, so null rows form one group shown under the fallback label.
            string sql = @"
            SELECT xx.marriage_status,
                xx.item_brand as item_brandname,
                xx.unit_no,
                xx.sale_qnty,
                xx.sale_money,
                xx.sup_name as main_supcust
                 FROM 
                (
                SELECT  isnull(x.marriage,'未知') as marriage_status,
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
                	   GROUP BY x.marriage,i.item_brand,i.unit_no,sus.sup_name
                ) xx";

            // where goes to both sale-flow subqueries, where2 to the per-card smoney filter, and
            // where3 to the outer join. Aliases x and i exist only at that outer level, so card
            // and item terms must go into where3.
            StringBuilder where = new StringBuilder();
            StringBuilder where2 = new StringBuilder();
            StringBuilder where3 = new StringBuilder();
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // smoney is the card's net money over lines that pass the date and branch terms,
                // so the range keeps or drops whole cards.
                where2.Append(" and isnull(smoney,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                where2.Append(" and isnull(smoney,0) <= @amtend");
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim())
                        && conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                where3.Append(" AND (@jfbegin BETWEEN x.vip_start_date AND x.vip_end_date OR @jfend BETWEEN x.vip_start_date AND x.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                where3.Append(" AND @jfbegin BETWEEN x.vip_start_date AND x.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                where3.Append(" AND @jfend BETWEEN x.vip_start_date AND x.vip_end_date ");
            }

            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                where3.Append(" AND x.vip_sex = @vip_sex ");
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                where3.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                where3.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) <= @ageend ");
            }

            #region 权限查询
            //不是管理员才需要做这个判断
            if (currentOperId != "1001")
            {
                string grantbranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                var vipstr = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(vipstr))
                    {
                        where3.Append(" and x.card_type in (" + vipstr + ") ");
                    }
                    else
                    {
                        // Qualified with the table name since t_rm_saleflow is unaliased in both
                        // subqueries that receive this text.
                        if (!string.IsNullOrEmpty(grantbranches))
                            where.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + grantbranches + ")");
                        else
                            where.Append(" AND 1=2");
                    }


                }
                else if (currentBranchNo != "0000")
                {
                    // 会员区域权限存在，按照会员区域权限判断；如果不存在，则取操作员的商品权限
                    if (!string.IsNullOrEmpty(vipstr))
                    {
                        where3.Append(" and x.card_type in (" + vipstr + ") ");
                    }
                    else
                    {
                        if (currentBranchTradeType == "1")//配送门店 取经营类型为1的自己以及下面的连锁门店
                        {
                            where.Append(" AND t_rm_saleflow.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranches + " or (trade_type = '1' and branch_no =" + grantbranches + ") )");
                        }
                        else
                        {
                            where.Append(" AND t_rm_saleflow.branch_no IN(" + grantbranches + ")");
                        }
                    }
                }
            }
            #endregion

            #region 数据权限查询

            DataRightType dataType;
            string dataGrantIds;
            bool usePriceDataAuth = UsePriceDataAuthorization();
            bool isDataMgr = CheckDataGrant(currentOperId, out dataType, out dataGrantIds);
            if (usePriceDataAuth)
            {
                if (isDataMgr)
                {
                    if (dataType == DataRightType.Brand)
                    {
                        string barandLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (barandLevel == "1")
                        {
                            // Same brand and category rules as the profit SQL, written to where3
                            // because item alias i is in scope only at the outer join.
                            where3.AppendFormat(" AND (i.item_brand IN({0})) ", dataGrantIds);
                        }
                        else
                        {
                            where3.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataGrantIds);
                        }
                    }
                    else if (dataType == DataRightType.Class)
                    {
                        where3.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataGrantIds);
                    }
                }
                else
                {
                    where3.Append(" AND 1=2");
                }

            }
            #endregion

            string whereString = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            string whereString2 = where2.Length > 0 ? string.Format(" WHERE 1=1 {0}", where2.ToString()) : "";
            string whereString3 = where3.Length > 0 ? string.Format(" WHERE 1=1 {0}", where3.ToString()) : "";
            // whereString fills {0} and {1}, so both sale-flow reads share the date and branch
            // limits.
            string sqlString = string.Format(sql, whereString, whereString, whereString2, whereString3);
            return sqlString;
        }

        /// <summary>
        /// 查询满500元支持婚恋状况报表汇总语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals over the detail rows; the names must match GetSqlString's output columns.
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// 查询满500元支持婚恋状况报表的查询参数
        /// </summary>
        /// <param name="conditions">参数数组</param>
        /// <param name="time">为大于当天日期的参数赋值(endDate)</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Adds one parameter per condition key that is present and non-blank after Trim, with
            // the same tests the builders use, so each emitted @name has a value.
            List<SqlParameter> paramList = new List<SqlParameter>();
            DateTime? date;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                date = conditions["beginDate"].ToObject<DateTime?>();
                // The fixed early floor applies only if the token converts to no value.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                    beginDate = date.Value;
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                date = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // An end date of today or later takes the caller's time when one is given, so
                    // a same-day refresh stops there; otherwise the day is extended by 23:59:59.
                    // Example: passing yesterday always yields yesterday 23:59:59. The comparison
                    // uses the full value, so a time part on today's date still counts as today.
                    if (date.Value >= DateTime.Now.Date && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        //时间加上235959
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                date = conditions["jfbegin"].ToObject<DateTime?>();
                DateTime jfbegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                    jfbegin = date.Value;
                paramList.Add(new SqlParameter("@jfbegin", jfbegin));
            }
            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                // Validity ends always run to 23:59:59 of their day; time is not consulted.
                date = conditions["jfend"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    //时间加上235959
                    endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramList.Add(new SqlParameter("@jfend", endDate));
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@vip_sex", conditions["sex"].ToObject<string>()));
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // Age and amount bounds convert to decimal; a non-numeric value makes ToObject
                // throw before any query runs.
                paramList.Add(new SqlParameter("@agebegin", conditions["agebegin"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@ageend", conditions["ageend"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@amtbegin", conditions["amtbegin"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@amtend", conditions["amtend"].ToObject<decimal>()));
            }
            return paramList;
        }

        /// <summary>
        /// 查询满500元支持婚恋状况报表默认排序语句
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Default order for the detail rows; it names a GetSqlString output column.
            return "sale_money desc";
        }

        #endregion
    }
}
