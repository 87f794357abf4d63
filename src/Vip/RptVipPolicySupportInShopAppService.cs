/*
 * Builds and runs SQL Server report queries over card-holder sale lines, split by the card's
 * vip_intent code. The profit path wraps GetProfitSqlString, which yields one row per vip_intent
 * with a distinct flow_no count, a distinct card count, net sales and profit;
 * CreateProfitReportSum totals it through QueryProfitSum, and QueryProfit pages it. The
 * GetSqlString, GetSumSqlString, GetParams and GetDefaultSort overrides serve the base report's
 * detail rows by intent, brand, unit and main supplier. Each builder turns optional conditions
 * keys into WHERE terms and adds operator branch or card-type limits and data-right limits, and
 * GetParams uses the same key tests to supply every @parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员购买门店门店主推供应商报表
    /// </summary>
    public class RptVipPolicySupportInShopAppService : BaseReportAppService<RptVipPolicySupportInShopAmtDTO>
    {
        /// <summary>
        /// Source of the card-type list (IsVipManageByAreaActive) that both SQL builders prefer
        /// over branch limits; an empty result makes them fall back to the granted branches.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipPolicySupportInShopAppService()
        {
            _sysVipSet = new VipSettingService();

        }

        #region 门店门店主推盈亏报表

        /// <summary>
        /// 创建报表合计
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        public ReportSumDTO<RptVipPolicySupportInShopProfitDTO> CreateProfitReportSum(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only the first row of QueryProfitSum's table is read. Its total goes through
            // SIConverter.TryInt, the same row is handed to SyncPropertyValue with sum.row, and
            // level is then forced to 0. With a null or empty table, total and row stay as
            // ReportSumDTO's constructor left them, and only time is stamped.
            var sum = new ReportSumDTO<RptVipPolicySupportInShopProfitDTO>();
            var sumTable = QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (sumTable != null && sumTable.Rows.Count > 0)
            {
                var row = sumTable.Rows[0];
                sum.total = SIConverter.TryInt(row["total"]);
                SyncPropertyValue(sum.row, row);
                sum.row.level = 0;
            }
            sum.time = DateTime.Now;
            return sum;
        }

        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Uses the same grouped SQL as QueryProfit, so total counts the vip_intent groups left
            // after the grid filter, and the other columns sum those groups. GetParams receives a
            // null time here, so an end date of today or later always means that day at 23:59:59,
            // whereas QueryProfit may stop at the caller's time.
            var sql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var sumSql = GetProfitSumSqlString();
            var filter = string.Empty;
            // The checked grid filter is added as an AND term on det, so it can refer only to the
            // CTE's columns: intent, num, count, sale_money and prof_amt.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            var ps = GetParams(conditions, null);
            if (string.IsNullOrEmpty(sql)) { throw new ArgumentNullException("sql查询语句", Message.ArgNull); }
            var sqlstr = string.Format("set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ", sql, !string.IsNullOrEmpty(sumSql) ? "," + sumSql : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            // A separate SqlConnection is opened from the context's connection string and read at
            // ReadUncommitted, so the report takes no shared locks and may see sale rows that are
            // not yet committed.
            var cnnection = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (cnnection.State != ConnectionState.Open) { cnnection.Open(); }
            var transaction = cnnection.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                var sqlCommand = new SqlCommand(sqlstr, cnnection, transaction);
                // The 360-second timeout covers the whole batch, including the ARITHABORT switches
                // around the CTE.
                sqlCommand.CommandTimeout = 360;
                sqlCommand.Parameters.AddRange(ps.ToArray());
                var jj = new System.Data.DataTable();
                var da = new SqlDataAdapter(sqlCommand);
                da.Fill(jj);
                // Commit only ends the read transaction. Any failure rolls back and rethrows, and
                // the finally block disposes the transaction on both paths.
                transaction.Commit();
                return jj;
            }
            catch (Exception e)
            {
                transaction.Rollback();
                throw e;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// 盈亏查询
        /// </summary>
        /// <param name="beginPosition"></param>
        /// <param name="endPosition"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public List<RptVipPolicySupportInShopProfitDTO> QueryProfit(int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo,
            DateTime? time)
        {
            // Returns one page of the grouped profit rows. det is the profit SQL, and ret numbers
            // det's rows with ROW_NUMBER in the chosen order after the grid filter, so rn counts
            // filtered rows only; the outer WHERE keeps the rn range. Example: beginPosition 21
            // and endPosition 40 keep rn 21 to 40, the second page of 20. A null bound leaves that
            // side open, and with both null every row is returned.
            var sql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo); ;
            var ps = GetParams(conditions, time);
            var defaultSort = GetProfitDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql)) { throw new ArgumentNullException("sql查询语句", Message.ArgNull); }
            int startRow = (beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1);
            int fetchRows = (beginPosition.HasValue && endPosition.HasValue ? endPosition.Value - beginPosition.Value + 1 : -1);
            // sort is pasted into ORDER BY as text, so it is kept only when it is made of ASCII
            // letters, digits, underscores and dots. Anything else, including a column name
            // followed by a space and a direction, is replaced by null and the default order is
            // used.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[A-Za-z0-9_\.]+$")) sort = null;
            // ASC or DESC is appended only for a caller sort, because the default string already
            // carries desc. An accepted sort of prof_amt with asc false gives ORDER BY prof_amt
            // DESC.
            string strSort = defaultSort;
            if (!string.IsNullOrEmpty(sort)) strSort = sort;
            var sqlstr = string.Format("set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                sql, strSort, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // Runs on the EF context's own connection inside a ReadUncommitted transaction.
            // Database.SqlQuery executes only when enumerated, so ToList must run before Commit to
            // keep the read inside the transaction. The using block disposes the transaction after
            // commit or rollback.
            using (var transaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var data = Repository.Database.SqlQuery<RptVipPolicySupportInShopProfitDTO>(sqlstr, ps.ToArray());
                    var result = data.ToList();
                    transaction.Commit();
                    return result;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;
                }
            }
        }

        protected string GetProfitDefaultSort()
        {
            return "sale_money desc";
        }

        /// <summary>
        /// Appended after COUNT(1) in QueryProfitSum, so each name must be an output column of
        /// GetProfitSqlString. count and num are sums of per-group distinct counts, not distinct
        /// counts taken across all groups.
        /// </summary>
        protected string GetProfitSumSqlString()
        {
            return "sum(count) as count,SUM(sale_money) AS sale_money,SUM(prof_amt) AS prof_amt,sum(num) as num";
        }

        private string GetProfitSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Innermost level: sale lines f, cards v and items i in a comma join whose join
            // predicates come from {0}. Quantity, money and profit (money minus quantity times
            // cost_price) become 0 when sell_way is 'C' and are negated when it is 'B'. Middle
            // level: card_money is the card's summed net money over all kept lines. Outer level:
            // {1} filters on card_money and groups by vip_intent, turning codes '1' to '7' into
            // fixed labels and any other code into one catch-all label.
            var sql = @"
            SELECT (CASE ss.vip_intent WHEN '1' THEN '促销' WHEN '2' THEN '服务满意' WHEN '3' THEN '朋友介绍' WHEN '4' THEN '店内环境' WHEN '5' THEN '路过' WHEN '6' THEN '电视广告' WHEN '7' THEN '亲友介绍' ELSE '其他' END) as intent,
                   COUNT(DISTINCT ss.flow_no) AS num,COUNT(DISTINCT ss.card_id) AS count,SUM(ss.sale_money) AS sale_money,SUM(prof_amt) AS prof_amt FROM (
                   SELECT xx.vip_intent,
                     xx.flow_no,xx.card_id,xx.sale_money,xx.prof_amt,SUM(xx.sale_money) OVER (PARTITION BY xx.card_id) AS card_money
                     FROM (
                   SELECT v.vip_intent,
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

            // sqlWhere fills {0} and filters single sale lines; filterWhere fills {1} and works on
            // per-card totals. The join predicates are appended first, which keeps whereStr
            // non-empty, so the comma join is always constrained.
            var sqlWhere = new StringBuilder(); //销售清单条件
            var filterWhere = new StringBuilder(); //会员条件
            sqlWhere.Append(" and f.card_id = v.card_id  AND f.item_no=i.item_no");

            //开始消费时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND f.oper_date >= @beginDate ");
            }

            //结束消费时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND f.oper_date <= @endDate ");
            }

            //消费金额
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // The amount range tests card_money, so a card is kept or dropped whole. With
                // amtbegin 500, a card whose net lines are 300 and 250 (card_money 550) keeps both
                // lines, while one netting 480 loses all of them. A null card_money counts as 0.
                filterWhere.Append(" and isnull(ss.card_money,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                filterWhere.Append(" and isnull(ss.card_money,0) <= @amtend");
            }
            // GROUP BY goes after the amount terms. Any later append to filterWhere would follow
            // GROUP BY and break the statement. Because GROUP BY is always added, filterWhereStr
            // is never empty.
            filterWhere.Append(" GROUP BY ss.vip_intent ");

            //积分有效日期
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim())
                && conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                // With both bounds set, a card passes when either date falls inside its
                // vip_start_date to vip_end_date window; with one bound, only that date must fall
                // inside. The else-if chain adds at most one of the three forms.
                sqlWhere.Append(" AND (@jfbegin BETWEEN v.vip_start_date AND v.vip_end_date OR @jfend BETWEEN v.vip_start_date AND v.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND @jfbegin BETWEEN v.vip_start_date AND v.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND @jfend BETWEEN v.vip_start_date AND v.vip_end_date ");
            }

            //性别
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND v.vip_sex = @vip_sex ");
            }
            //年龄区间
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // ROUND(..., -1, -1) truncates the year difference down to a multiple of ten, and
                // a null birthday gives 0. Example: a difference of 37 becomes 30, so agebegin 30
                // with ageend 30 keeps differences 30 to 39. Only calendar years are compared.
                sqlWhere.Append(" AND (isnull(ROUND(year(getdate())-year(v.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND (isnull(ROUND(year(getdate())-year(v.birthday),-1,-1),0)) <= @ageend ");
            }
            // Operator "1001" gets no branch or card-type limit. For other operators, a non-empty
            // card-type list wins over branches. With branch "0000" and area login, the first four
            // characters of f.branch_no are matched against the grant list, and an empty list adds
            // 1=2 so nothing returns. Branch "0000" without area login adds no limit.
            if (currentOperId != "1001")
            {
                var branch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                string vipCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // 总部区域登陆
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(vipCardType))
                    {
                        sqlWhere.Append(" and v.card_type in (" + vipCardType + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(branch)) sqlWhere.Append(" AND left(f.branch_no,4) IN(" + branch + ")");
                        else sqlWhere.Append(" AND 1=2");
                    }
                }
                //店铺登陆
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(vipCardType))
                    {
                        sqlWhere.Append(" and v.card_type in (" + vipCardType + ") ");
                    }
                    else
                    {
                        if (currentBranchTradeType == "1")
                        {
                            // In this case the granted string is compared with = against
                            // branch_header and branch_no, so it must be a single value. Rows of
                            // branches headed by it are included, as are its own rows when its
                            // trade_type is '1'. The other cases use it as an IN list.
                            sqlWhere.Append(" AND f.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branch + " or (trade_type = '1' and branch_no =" + branch + ") )");
                        }
                        else
                        {
                            sqlWhere.Append(" AND f.branch_no IN(" + branch + ")");
                        }
                    }
                }
            }

            //主推限制
            var type = DataRightType.PriceLevel;
            var dataRight = string.Empty;
            // Data rights apply only when UsePriceDataAuthorization is true; CheckDataGrant runs
            // either way. Without a grant the report gets 1=2 and is empty. With a grant,
            // dataRight is spliced in as an IN list. For brands, exact item_brand codes are
            // matched when brand_one_level_6bit is "1"; otherwise the first two or first one
            // characters of item_brand are matched. For categories, the first two or one
            // characters of item_clsno are matched. Example: a grant of '01' matches brand '0105'
            // through the two-character prefix. Other right types add nothing.
            bool usePriceDataAuthorization = this.UsePriceDataAuthorization();
            bool hadPriceDataAuthorization = this.CheckDataGrant(currentOperId, out type, out dataRight);
            if (usePriceDataAuthorization)
            {
                if (hadPriceDataAuthorization)
                {
                    //按品牌过滤
                    if (type == DataRightType.ByBrand)
                    {
                        string sixbit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (sixbit == "1")
                        {
                            sqlWhere.AppendFormat(" AND (i.item_brand IN({0})) ", dataRight);
                        }
                        else
                        {
                            sqlWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataRight);
                        }
                    }
                    //按类别过滤
                    else if (type == DataRightType.ByCategory)
                    {
                        sqlWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataRight);
                    }
                }
                else
                {
                    sqlWhere.Append(" AND 1=2");
                }
            }

            var whereStr = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            var filterWhereStr = filterWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", filterWhere.ToString()) : "";

            // {0} receives the line filter with the join predicates, and {1} receives the per-card
            // amount filter plus the grouping.
            var exec = string.Format(sql, whereStr,
                    filterWhereStr);
            return exec;
        }

        #endregion

        /// <summary>
        /// Detail rows for the base report: one row per vip_intent, brand, unit and main supplier
        /// name, with net quantity and money. Subquery f sums each card's net quantity and money
        /// per item over lines matching {0}, limited to cards whose net total over lines matching
        /// {1} passes {2}. Card, card-type and data-right terms go into {3} on the joined rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = @"
            SELECT (CASE xx.vip_intent WHEN '1' THEN '促销' WHEN '2' THEN '服务满意' WHEN '3' THEN '朋友介绍' WHEN '4' THEN '店内环境' WHEN '5' THEN '路过' WHEN '6' THEN '电视广告' WHEN '7' THEN '亲友介绍' ELSE '其他' END) as intent,
                xx.item_brand as item_brandname,
                xx.unit_no,
                xx.sale_qnty,
                xx.sale_money,
                xx.sup_name as main_supcust
                 FROM 
                (
                SELECT  x.vip_intent,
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
                	   GROUP BY x.vip_intent,i.item_brand,i.unit_no,sus.sup_name
                ) xx";

            // sqlWhere serves both sale-flow subqueries, filterSMoney serves the per-card total
            // smoney, and filterWhere serves the outer join of x, i and sus. A term put in the
            // wrong builder refers to an alias that is not in scope there.
            var sqlWhere = new StringBuilder(); //销售清单条件
            var filterWhere = new StringBuilder(); //会员条件
            var filterSMoney = new StringBuilder(); //会员条件

            //消费金额
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                filterSMoney.Append(" and isnull(smoney,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                filterSMoney.Append(" and isnull(smoney,0) <= @amtend");
            }

            //开始消费时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND oper_date >= @beginDate ");
            }

            //结束消费时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND oper_date <= @endDate ");
            }

            //积分有效日期
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim())
                && conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                filterWhere.Append(" AND (@jfbegin BETWEEN x.vip_start_date AND x.vip_end_date OR @jfend BETWEEN x.vip_start_date AND x.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                filterWhere.Append(" AND @jfbegin BETWEEN x.vip_start_date AND x.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                filterWhere.Append(" AND @jfend BETWEEN x.vip_start_date AND x.vip_end_date ");
            }

            //性别
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                filterWhere.Append(" AND x.vip_sex = @vip_sex ");
            }
            //年龄区间
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                filterWhere.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                filterWhere.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) <= @ageend ");
            }
            if (currentOperId != "1001")
            {
                var branch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                string vipCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // 总部区域登陆
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(vipCardType))
                    {
                        filterWhere.Append(" and x.card_type in (" + vipCardType + ") ");
                    }
                    else
                    {
                        // Qualified with the table name because t_rm_saleflow has no alias in
                        // either subquery, and the same text is used in both.
                        if (!string.IsNullOrEmpty(branch)) sqlWhere.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + branch + ")");
                        else sqlWhere.Append(" AND 1=2");
                    }
                }
                //店铺登陆
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(vipCardType))
                    {
                        filterWhere.Append(" and x.card_type in (" + vipCardType + ") ");
                    }
                    else
                    {
                        if (currentBranchTradeType == "1")
                        {
                            sqlWhere.Append(" AND t_rm_saleflow.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branch + " or (trade_type = '1' and branch_no =" + branch + ") )");
                        }
                        else
                        {
                            sqlWhere.Append(" AND t_rm_saleflow.branch_no IN(" + branch + ")");
                        }
                    }
                }
            }
            //主推限制
            var type = DataRightType.PriceLevel;
            var dataRight = string.Empty;
            bool usePriceDataAuthorization = this.UsePriceDataAuthorization();
            bool hadPriceDataAuthorization = this.CheckDataGrant(currentOperId, out type, out dataRight);
            // Brand and category terms use alias i, which exists only at the outer join, so they
            // go into filterWhere rather than sqlWhere.
            if (usePriceDataAuthorization)
            {
                if (hadPriceDataAuthorization)
                {
                    //按品牌过滤
                    if (type == DataRightType.ByBrand)
                    {
                        string sixbit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (sixbit == "1")
                        {
                            filterWhere.AppendFormat(" AND (i.item_brand IN({0})) ", dataRight);
                        }
                        else
                        {
                            filterWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataRight);
                        }
                    }
                    //按类别过滤
                    else if (type == DataRightType.ByCategory)
                    {
                        filterWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataRight);
                    }
                }
                else
                {
                    filterWhere.Append(" AND 1=2");
                }
            }

            var whereStr = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            var filterSMoneyStr = filterSMoney.Length > 0 ? string.Format(" WHERE 1=1 {0}", filterSMoney.ToString()) : "";
            var filterWhereStr = filterWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", filterWhere.ToString()) : "";

            // whereStr fills both {0} and {1}, so date and branch limits shape the summed lines
            // and the per-card totals alike.
            var exec = string.Format(sql, whereStr, whereStr, filterSMoneyStr,
                    filterWhereStr);
            return exec;
        }

        /// <summary>
        /// Totals columns over the detail rows; the names must match GetSqlString's outputs.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) begin = beginDate.Value;

                ps.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var end = new DateTime(9999, 1, 1, 0, 0, 0);
                // An end date of today or later uses the caller's time when one is passed, so a
                // same-day refresh stops at that moment; otherwise the end is the given day plus
                // 23:59:59. Example: yesterday always gives yesterday 23:59:59. DateTime.Compare
                // uses the full value, so a date of today with a time part still counts.
                if (endDate.HasValue)
                {
                    //今天 刷新取最新日志单据时间 昨天以前取传过来的时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                ps.Add(new SqlParameter("@endDate", end));
            }
            //积分有效期
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["jfbegin"].ToObject<DateTime?>();
                var begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) begin = beginDate.Value;

                ps.Add(new SqlParameter("@jfbegin", begin));
            }

            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                var endDate = conditions["jfend"].ToObject<DateTime?>();
                var end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // jfend always becomes the end of its day; time is not used for validity
                    // bounds.
                    end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                ps.Add(new SqlParameter("@jfend", end));
            }
            //性别
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                // The value is passed as sent, without the Trim used by the emptiness test.
                ps.Add(new SqlParameter("@vip_sex", conditions["sex"].ToObject<string>()));
            }

            //年龄区间(开始)
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // Age and amount bounds are converted to decimal; a value that cannot convert
                // makes ToObject throw before any SQL runs.
                ps.Add(new SqlParameter("@agebegin", conditions["agebegin"].ToObject<decimal>()));
            }

            //年龄区间(结束)
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@ageend", conditions["ageend"].ToObject<decimal>()));
            }

            //消费金额(开始)
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@amtbegin", conditions["amtbegin"].ToObject<decimal>()));
            }

            //消费金额(结束)
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@amtend", conditions["amtend"].ToObject<decimal>()));
            }
            return ps;
        }

        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }
    /// <summary>
    /// 门店门店主推盈亏报表DTO
    /// </summary>
    public class RptVipPolicySupportInShopProfitDTO : BaseReportDTO
    {
        /// <summary>
        /// 意向
        /// </summary>
        public string intent { get; set; }

        /// <summary>
        /// 交易数
        /// </summary>
        public int num { get; set; }

        /// <summary>
        /// 交易会员数
        /// </summary>
        public int count { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? prof_amt { get; set; }
    }
    /// <summary>
    /// 会员婚姻状况销售DTO
    /// </summary>
    public class RptVipPolicySupportMarriageStatusAmtDTO : BaseReportDTO
    {
        /// <summary>
        /// 婚姻状况
        /// </summary>
        public string marriage_status { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qnty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 供货商编号
        /// </summary>
        public string main_supcust { get; set; }


    }
}
