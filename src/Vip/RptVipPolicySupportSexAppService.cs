/*
 * Builds and runs SQL Server report queries over card-holder sale lines, split by the card's
 * vip_sex value. GetProfitSqlString gives one row per vip_sex with a distinct flow count, a
 * distinct card count, net sales and profit. QueryProfitSum totals it for CreateProfitReportSum,
 * and QueryProfit pages it. The GetSqlString, GetSumSqlString, GetParams and GetDefaultSort
 * overrides feed the base report's detail rows by sex, brand, unit and main supplier. Both
 * builders apply the same condition keys, operator branch or card-type limits and data-right
 * limits, and GetParams supplies the @parameters under the same key tests.
 */
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    using Common = EVMETOR.ESHOP5.Common;
    /// <summary>
    /// Works on RptVipPolicySupportSexAmtDTO rows through the base report class and adds its own
    /// profit path, typed on RptVipPolicySupportSexProfitDTO.
    /// </summary>
    public class RptVipPolicySupportSexAppService : BaseReportAppService<RptVipPolicySupportSexAmtDTO>
    {
        /// <summary>
        /// Its IsVipManageByAreaActive result, a card-type list, takes priority over branch limits
        /// in both SQL builders; each instance creates its own.
        /// </summary>
        private Domain.Vip.Contract.IVipSettingService _sysVipSet;

        public RptVipPolicySupportSexAppService()
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }

        /// <summary>
        /// 生成男女客户销售额分布合计列，不需要总计
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public ReportSumDTO<RptVipPolicySupportSexProfitDTO> CreateProfitReportSum(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only the first row of the totals table is read: total goes through
            // SIConverter.TryInt, and the row is passed with reportSum.row to SyncPropertyValue.
            // With no rows, only time is stamped on top of the constructor's state.
            ReportSumDTO<RptVipPolicySupportSexProfitDTO> reportSum = new ReportSumDTO<RptVipPolicySupportSexProfitDTO>();
            DataTable table = QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (table != null && table.Rows.Count > 0)
            {
                var r = table.Rows[0];
                reportSum.total = Common.SIConverter.TryInt(r["total"]);
                base.SyncPropertyValue(reportSum.row, r);
                //基础级别 0 是总行，1 是具体合计或小计行
                reportSum.row.level = 0;
            }
            reportSum.time = DateTime.Now;
            return reportSum;
        }

        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Same grouped SQL as QueryProfit, so total counts the vip_sex groups left after the
            // grid filter; with a sex condition there is at most one group. time is null for
            // GetParams here, so an end date of today or later always ends at 23:59:59.
            var sqlstr = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var sumsqlstr = GetProfitSumSqlString();

            string filterString = string.Empty;
            // The checked grid filter is an AND term on det, limited to the columns sex, num,
            // count, sale_money and prof_amt.
            if (conditions.ContainsKey("filter")) filterString = Common.GridFilter.Checked(conditions["filter"].ToObject<string>());

            List<SqlParameter> paras = GetParams(conditions, null);

            if (string.IsNullOrEmpty(sqlstr))
            {
                throw new ArgumentNullException("sql查询语句", Common.Message.ArgNull);
            }
            // The sum list is added with a leading comma only when non-empty, so the SELECT stays
            // valid without it. ARITHABORT is switched on for the batch and off at its end.
            string mainsql = $@"set ARITHABORT ON;  WITH det AS({sqlstr}) SELECT COUNT(1) AS total {(!string.IsNullOrEmpty(sumsqlstr) ? "," + sumsqlstr : "")} FROM det WHERE 1=1 {(!string.IsNullOrEmpty(filterString) ? $"AND {filterString}" : "")} ;set ARITHABORT OFF  ";

            //采用新的先用DataTable获取再序列化
            SqlConnection sqlconn = new SqlConnection(Repository.Database.Connection.ConnectionString);

            // A fresh SqlConnection from the context's connection string is opened here, so the
            // State check always finds it closed. The ReadUncommitted transaction takes no shared
            // locks and may read uncommitted sale rows.
            if (sqlconn.State != ConnectionState.Open)
            {
                sqlconn.Open();
            }
            SqlTransaction tran = sqlconn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand cmd = new SqlCommand(mainsql, sqlconn, tran);
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(paras.ToArray());
                DataTable result = new DataTable();
                SqlDataAdapter adpater = new SqlDataAdapter(cmd);
                adpater.Fill(result);
                tran.Commit();
                return result;

            }
            catch (Exception ex)
            {
                // Failure rolls back and rethrows; the finally block disposes the transaction
                // after either path.
                tran.Rollback();
                throw ex;
            }
            finally
            {
                if (tran != null) tran.Dispose();
            }
        }

        /// <summary>
        /// Returns one page of grouped rows. det holds the profit SQL, ret numbers its rows with
        /// ROW_NUMBER after the grid filter, and rn bounds select the page. Example: beginPosition
        /// 11 and endPosition 20 return rows 11 to 20 of the filtered order. A null bound leaves
        /// that side open.
        /// </summary>
        public List<RptVipPolicySupportSexProfitDTO> QueryProfit(int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var sqlstr = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            var paras = GetParams(conditions, time);

            string defaultSort = GetProfitDefaultSort();

            string filterString = string.Empty;
            if (conditions.ContainsKey("filter")) filterString = Common.GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlstr))
            {
                throw new ArgumentNullException("sql查询语句", Common.Message.ArgNull);
            }
            int bp = (beginPosition.HasValue && endPosition.HasValue) ? beginPosition.Value : -1;
            int epCount = (beginPosition.HasValue && endPosition.HasValue) ? endPosition.Value - beginPosition.Value + 1 : -1;
            string sortstring = defaultSort;
            // A caller sort is used only if every character is a letter, digit or underscore;
            // char.IsLetterOrDigit also accepts non-ASCII letters. Dots, spaces and brackets send
            // it back to the default.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) sortstring = sort;
            string mainsql = $@"set ARITHABORT ON;  WITH det AS({sqlstr}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {sortstring} {(!string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "")}) AS rn, * FROM det WHERE 1=1 {(!string.IsNullOrEmpty(filterString) ? $"AND {filterString}" : "")} ) SELECT * FROM ret WHERE 1=1 {(beginPosition.HasValue ? $" AND rn >= {beginPosition.Value}" : "")} {(endPosition.HasValue ? $" AND rn <= {endPosition.Value}" : "")} ; set ARITHABORT OFF ";

            // Runs on the EF context's connection under ReadUncommitted. The raw query runs only
            // on enumeration, so ToList comes before Commit, and the finally block disposes the
            // transaction.
            var tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);

            try
            {
                var rawrst = Repository.Database.SqlQuery<RptVipPolicySupportSexProfitDTO>(mainsql, paras.ToArray());

                var data = rawrst.ToList();

                tran.Commit();

                return data;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw ex;
            }
            finally
            {
                if (tran != null) tran.Dispose();
            }
        }

        protected string GetProfitDefaultSort()
        {
            // Used in ROW_NUMBER's ORDER BY over det, so it must be a profit SQL column.
            return "sale_money desc";
        }

        /// <summary>
        /// 获取合计做列字符串,不需要总计
        /// </summary>
        /// <returns></returns>
        protected string GetProfitSumSqlString()
        {
            // Added after COUNT(1); count and num add up per-group distinct counts.
            return "sum(count) as count,SUM(sale_money) AS sale_money,SUM(prof_amt) AS prof_amt,sum(num) as num";
        }

        /// <summary>
        ///  图形显示 只考虑按 VIP 积分有效期, VIP 年龄 条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        private string GetProfitSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Innermost level: sale lines f, cards v and items i in a comma join whose predicates
            // come from {0}. Each line's quantity, money and profit (money minus quantity times
            // cost_price) is 0 for sell_way 'C', negated for 'B', and otherwise as stored. Middle
            // level: card_money is the card's net money over the kept lines. Outer level: {1}
            // filters card_money and groups by vip_sex, so a null vip_sex forms its own group.
            var sql = @"
            SELECT ss.vip_sex as sex,COUNT(DISTINCT ss.flow_no) AS num,COUNT(DISTINCT ss.card_id) AS count,SUM(ss.sale_money) AS sale_money,SUM(prof_amt) AS prof_amt FROM (
                   SELECT xx.vip_sex,
                     xx.flow_no,xx.card_id,xx.sale_money,xx.prof_amt,SUM(xx.sale_money) OVER (PARTITION BY xx.card_id) AS card_money
                     FROM (
                   SELECT v.vip_sex,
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
            // wheresb fills {0} with line terms. havingsb fills {1} and is emitted as a WHERE on
            // ss, holding the per-card amount range and the GROUP BY.
            StringBuilder wheresb = new StringBuilder();
            StringBuilder havingsb = new StringBuilder();

            // The join predicates go first, so wheresql is never empty and the comma join stays
            // constrained.
            wheresb.Append(" and f.card_id = v.card_id  AND f.item_no=i.item_no");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND f.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND f.oper_date <= @endDate ");
            }
            //增加消费金额范围筛选
             if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // card_money is per card, so a card's lines pass or fail together. Example: with
                // amtend 1000, a card netting 600 and 500 (1100 in total) loses both lines.
                havingsb.Append(" and isnull(ss.card_money,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                havingsb.Append(" and isnull(ss.card_money,0) <= @amtend");
            }
            // The GROUP BY must come after the amount terms and stay last in havingsb.
            havingsb.Append(" GROUP BY ss.vip_sex ");

            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim())
                && conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                // With both validity bounds, either one inside the card's start-to-end window is
                // enough; with a single bound, that one must be inside.
                wheresb.Append(" AND (@jfbegin BETWEEN v.vip_start_date AND v.vip_end_date OR @jfend BETWEEN v.vip_start_date AND v.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND @jfbegin BETWEEN v.vip_start_date AND v.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND @jfend BETWEEN v.vip_start_date AND v.vip_end_date ");
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND v.vip_sex = @vip_sex ");
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // The year difference is truncated to a multiple of ten, with a null birthday as
                // 0. Example: 29 becomes 20, so agebegin 20 and ageend 20 keep differences 20 to
                // 29.
                wheresb.Append(" AND (isnull(ROUND(year(getdate())-year(v.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND (isnull(ROUND(year(getdate())-year(v.birthday),-1,-1),0)) <= @ageend ");
            }

            string inwheresql_branch = string.Empty;
            //原始系统管理员 对应行别权限
            if (currentOperId != "1001")
            {
                // Operators other than "1001" get limits. A non-empty card-type list replaces
                // branch terms. Otherwise, branch "0000" with area login matches the first four
                // characters of f.branch_no against the grant list, or adds 1=2 if the list is
                // empty, and any other branch uses the list directly. Branch "0000" without area
                // login gets no limit.
                inwheresql_branch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                var cardtypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                if (currentBranchNo == "0000"
                    && isAreaLogin)//地区登陆
                {
                    if (!string.IsNullOrEmpty(cardtypes))
                    {
                        wheresb.Append($" and v.card_type in ({cardtypes}) ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(inwheresql_branch)) wheresb.Append($" AND left(f.branch_no,4) IN({inwheresql_branch})"); else wheresb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")//具体行部门登陆
                {
                    if (!string.IsNullOrEmpty(cardtypes))
                    {
                        wheresb.Append($" and v.card_type in ({cardtypes}) ");
                    }
                    else
                    {
                        if (currentBranchTradeType == "1")
                        {
                            // The grant string is compared with = here, so it must be one branch
                            // value. Lines of branches it heads pass, and so do its own lines when
                            // its trade_type is '1'.
                            wheresb.Append($" AND f.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {inwheresql_branch} or (trade_type = '1' and branch_no ={inwheresql_branch} ) )");
                        }
                        else
                        {
                            wheresb.Append($" AND f.branch_no IN({inwheresql_branch})");
                        }
                    }
                }
            }

            //如果需要按品牌控制的话
            Domain.Admin.Contract.DataRightType datagranttype;
            string datagrantvalue;
            bool usedatagrant = UsePriceDataAuthorization();
            // Data rights apply only when UsePriceDataAuthorization is true, with CheckDataGrant
            // called regardless; no grant adds 1=2 and empties the report. For BRAND, setting
            // brand_one_level_6bit to "1" means exact item_brand codes; otherwise the first two or
            // one characters must be listed, so a grant of '05' covers '0521'. For CLASS, the
            // first two or one characters of item_clsno are matched.
            bool flag = this.CheckDataGrant(currentOperId, out datagranttype, out datagrantvalue);
            if (usedatagrant)
            {
                if (flag)
                {
                    if (datagranttype == Domain.Admin.Contract.DataRightType.BRAND)
                    {
                        //品牌
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            wheresb.AppendFormat(" AND (i.item_brand IN({0})) ", datagrantvalue);
                        }
                        else
                        {
                            wheresb.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", datagrantvalue);
                        }
                    }
                    else if (datagranttype == Domain.Admin.Contract.DataRightType.CLASS)
                    {
                        //管理类别
                        wheresb.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", datagrantvalue);
                    }
                }
                else
                {
                    wheresb.Append(" AND 1=2");
                }
            }

            string wheresql = wheresb.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheresb.ToString()) : "";
            string havingsql = havingsb.Length > 0 ? string.Format(" WHERE 1=1 {0}", havingsb.ToString()) : "";
            // {0} gets the line terms and {1} the per-card range plus the grouping; havingsql is
            // never empty because of the GROUP BY.
            string _sql = string.Format(sql, wheresql, havingsql);
            return _sql;
        }

        /// <summary>
        ///  获取列表原始数据查询sql语句，如果是条件则自定条件的参数可以参考 自定义扩展查询条件参数 conditions
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Detail rows for the base report: net quantity and money per vip_sex, brand, unit and
            // main supplier name. Subquery f sums each card's lines per item over {0}, kept only
            // for cards whose net total over {1} passes {2}; {3} filters the joined x, i and sus
            // rows.
            var sql = @"
            SELECT xx.sex,
                xx.item_brand as item_brandname,
                xx.unit_no,
                xx.sale_qnty,
                xx.sale_money,
                xx.sup_name as main_supcust
                 FROM 
                (
                SELECT  x.vip_sex as sex,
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
                	   GROUP BY x.vip_sex,i.item_brand,i.unit_no,sus.sup_name
                ) xx";
            // wheresbA goes to both sale-flow subqueries, wheresbB to the per-card smoney filter,
            // and wheresbC to the outer join, the only level where aliases x and i exist.
            StringBuilder wheresbA = new StringBuilder();
            StringBuilder wheresbB = new StringBuilder();
            StringBuilder wheresbC = new StringBuilder();

            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // smoney is the card's net money over lines passing wheresbA, so the range keeps
                // or drops whole cards.
                wheresbB.Append(" and isnull(smoney,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                wheresbB.Append(" and isnull(smoney,0) <= @amtend");
            }

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheresbA.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wheresbA.Append(" AND oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim())
                && conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                wheresbC.Append(" AND (@jfbegin BETWEEN x.vip_start_date AND x.vip_end_date OR @jfend BETWEEN x.vip_start_date AND x.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                wheresbC.Append(" AND @jfbegin BETWEEN x.vip_start_date AND x.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                wheresbC.Append(" AND @jfend BETWEEN x.vip_start_date AND x.vip_end_date ");
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                wheresbC.Append(" AND x.vip_sex = @vip_sex ");
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                wheresbC.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                wheresbC.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) <= @ageend ");
            }

            string inwheresql_branch = string.Empty;
            //原始系统管理员 对应行别权限

            if (currentOperId != "1001")
            {
                // Same rules as in GetProfitSqlString, except that sale-flow terms name
                // t_rm_saleflow in full because it has no alias in either subquery, and card-type
                // terms use alias x.
                inwheresql_branch = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin,currentAreaNo);
                var cardtypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                if (currentBranchNo == "0000"
                    && isAreaLogin)//地区登陆
                {
                    if (!string.IsNullOrEmpty(cardtypes))
                    {
                        wheresbC.Append($" and x.card_type in ({cardtypes}) ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(inwheresql_branch)) wheresbA.Append($" AND left(t_rm_saleflow.branch_no,4) IN({inwheresql_branch})"); else wheresbA.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")//具体行部门登陆
                {
                    if (!string.IsNullOrEmpty(cardtypes))
                    {
                        wheresbC.Append($" and x.card_type in ({cardtypes}) ");
                    }
                    else
                    {
                        if (currentBranchTradeType == "1")
                        {
                            wheresbA.Append($" AND t_rm_saleflow.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {inwheresql_branch} or (trade_type = '1' and branch_no ={inwheresql_branch} ) )");
                        }
                        else
                        {
                            wheresbA.Append($" AND t_rm_saleflow.branch_no IN({inwheresql_branch})");
                        }
                    }
                }
            }

            //如果需要按品牌控制的话
            Domain.Admin.Contract.DataRightType datagranttype;
            string datagrantvalue;
            bool usedatagrant = UsePriceDataAuthorization();
            bool flag = this.CheckDataGrant(currentOperId, out datagranttype, out datagrantvalue);
            if (usedatagrant)
            {
                if (flag)
                {
                    if (datagranttype == Domain.Admin.Contract.DataRightType.BRAND)
                    {
                        //品牌
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            // Brand and category terms go to wheresbC, since item alias i is only
                            // in scope at the outer join.
                            wheresbC.AppendFormat(" AND (i.item_brand IN({0})) ", datagrantvalue);
                        }
                        else
                        {
                            wheresbC.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", datagrantvalue);
                        }
                    }
                    else if (datagranttype == Domain.Admin.Contract.DataRightType.CLASS)
                    {
                        //管理类别
                        wheresbC.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", datagrantvalue);
                    }
                }
                else
                {
                    wheresbC.Append(" AND 1=2");
                }
            }

            // wheresqlA always carries WHERE 1=1, even with no terms, because the template follows
            // {0} with a literal "and card_id in", which needs a WHERE before it.
            string wheresqlA = string.Format(" WHERE 1=1 {0}", wheresbA.ToString());
            string wheresqlB = wheresbB.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheresbB.ToString()) : "";
            string wheresqlC = wheresbC.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheresbC.ToString()) : "";


            // wheresqlA fills both {0} and {1}, so dates and branches limit the summed lines and
            // the per-card totals alike.
            string _sql = string.Format(sql, wheresqlA, wheresqlA, wheresqlB, wheresqlC);
            return _sql;
        }

        protected override string GetSumSqlString()
        {
            // Totals over the detail rows; the names must match GetSqlString's outputs.
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                var bdate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue) bdate = date.Value;
                paras.Add(new SqlParameter("@beginDate", bdate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                var edate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    #region 实时
                    // Only the date part is compared here, so any end date of today or later takes
                    // the caller's time when one is given; otherwise the day runs to 23:59:59.
                    // Example: yesterday always yields yesterday 23:59:59.
                    if (date.Value.Date >= DateTime.Now.Date && time.HasValue)
                    {
                        edate = time.Value;
                    }
                    else
                    {
                        edate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    #endregion
                }
                paras.Add(new SqlParameter("@endDate", edate));
            }

            //vip需要查询积分日期的时候
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                var date = conditions["jfbegin"].ToObject<DateTime?>();
                var bdate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue) bdate = date.Value;
                paras.Add(new SqlParameter("@jfbegin", bdate));
            }
            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                var date = conditions["jfend"].ToObject<DateTime?>();
                var edate = new DateTime(9999, 1, 1, 0, 0, 0);
                // Validity ends always run to the end of their day; time is not used.
                if (date.HasValue) edate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                paras.Add(new SqlParameter("@jfend", edate));
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                // The value is passed untrimmed, although the emptiness test trims.
                paras.Add(new SqlParameter("@vip_sex", conditions["sex"].ToObject<string>()));
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // Age and amount bounds convert to decimal; a non-numeric value makes ToObject
                // throw before any SQL runs.
                paras.Add(new SqlParameter("@agebegin", conditions["agebegin"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@ageend", conditions["ageend"].ToObject<decimal>()));
            }
            //增加 消费金额范围 过滤
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@amtbegin", conditions["amtbegin"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@amtend", conditions["amtend"].ToObject<decimal>()));
            }

            return paras;
        }

        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }
}
