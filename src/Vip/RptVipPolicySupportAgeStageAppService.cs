/*
 * Builds and runs the SQL for a member sales report that groups sales by the baby or pregnancy
 * stage recorded on each member card. GetSqlString, GetSumSqlString, GetParams and GetDefaultSort
 * override hooks of the base report service for a detail grid grouped by stage, brand, unit and
 * supplier. CreateProfitReportSum and QueryProfit serve a per-stage summary of flows, cards, net
 * sales and profit, whose SQL comes from GetProfitSqlString. Each SQL builder appends a condition
 * only when the matching input is filled in, and GetParams adds the named parameter under the same
 * test, so the two must change together. Both profit queries read inside a read-uncommitted
 * transaction that is committed after reading and rolled back on error.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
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
    /// 母婴分阶段促销 报表ApplicationService
    /// </summary>
    public class RptVipPolicySupportAgeStageAppService : BaseReportAppService<RptVipPolicySupportAgeStageAmtDTO>
    {
        /// <summary>
        /// Supplies the card-type restriction that both SQL builders read; it is created once in
        /// the constructor as a VipSettingService.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipPolicySupportAgeStageAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// 创建分布报表统计
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">登陆区域编号</param>
        /// <returns></returns>
        public ReportSumDTO<RptVipPolicySupportAgeStageProfitDTO> CreateProfitReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // When the count query returns no rows, total and row keep whatever values the new DTO
            // starts with, and only time is set.
            ReportSumDTO<RptVipPolicySupportAgeStageProfitDTO> result = new ReportSumDTO<RptVipPolicySupportAgeStageProfitDTO>();

            DataTable dt = QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // total is the number of rows in the grouped profit SQL, which is one per
                // age_range. The same row also carries the sums of num, count, sale_money and
                // prof_amt that SyncPropertyValue receives.
                result.total = SIConverter.TryInt(dr["total"]);
                SyncPropertyValue(result.row, dr);
                result.row.level = 0;
            }

            result.time = DateTime.Now;
            return result;
        }

        /// <summary>
        /// Wraps the grouped profit SQL in a CTE and returns one row holding the group count plus
        /// the column sums from GetProfitSumSqlString. The optional grid filter applies to the
        /// grouped rows. The query runs on a SqlConnection of its own, built from the repository's
        /// connection string, and the finally block disposes that connection and its transaction.
        /// </summary>
        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string strSql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string strSumSql = GetProfitSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            // time is null here, so an end date of today or later resolves to 23:59:59 of that
            // day. QueryProfit can instead cap it at its time argument.
            List<SqlParameter> parameters = GetParams(conditions, null);

            if (string.IsNullOrEmpty(strSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // With grouped SQL S, sums U and filter F, the text becomes "WITH det AS(S) SELECT
            // COUNT(1) AS total ,U FROM det WHERE 1=1 AND F". An empty filter leaves just "WHERE
            // 1=1", and empty sums leave only the count.
            string strSqlCount = string.Format(@"set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ", strSql, !string.IsNullOrEmpty(strSumSql) ? ("," + strSumSql) : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            //构造SqlConnection
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            //判断，在调用Open方法之前是否关闭
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            //在连接的基础上构造事务
            SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
            // The command below is built with trans, because SqlCommand requires the pending
            // transaction of its connection to be set on it.
            try
            {
                //创建SqlCommand对象，使用SqlTransaction事务查询
                SqlCommand comm = new SqlCommand(strSqlCount, conn, trans);
                // The timeout is in seconds and replaces the SqlCommand default of 30 for this
                // aggregate.
                comm.CommandTimeout = 360;
                comm.Parameters.AddRange(parameters.ToArray());
                DataTable dtResult = new DataTable();
                SqlDataAdapter sda = new SqlDataAdapter(comm);
                sda.Fill(dtResult);


                // Nothing is written, so committing only ends the read-uncommitted transaction
                // before the table is returned.
                trans.Commit();
                return dtResult;
            }
            catch (Exception ex)
            {
                //事务回滚
                trans.Rollback();
                // The transaction is rolled back before rethrowing, and the finally block still
                // disposes both the transaction and the connection.
                throw ex;
            }
            finally
            {
                //最终一定要把事务释放掉，因为使用了finally所以当以上code发生异常会执行此块code
                if (trans != null) trans.Dispose();
                conn.Dispose();
            }

        }

        /// <summary>
        /// Returns one page of per-stage rows. ROW_NUMBER numbers the grouped profit rows in the
        /// chosen order after the grid filter has been applied. beginPosition and endPosition are
        /// inclusive 1-based bounds on that number, and either may be null to leave that side open.
        /// </summary>
        public List<RptVipPolicySupportAgeStageProfitDTO> QueryProfit(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string strSql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Unlike the sum query, this passes time, so GetParams may end the date range at that
            // moment instead of at the end of the day.
            List<SqlParameter> parameters = GetParams(conditions, time);
            string defaultSort = GetProfitDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(strSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string strSort = defaultSort;
            // Only a name made entirely of letters, digits and underscores replaces the default
            // sort. For example, "num" is used, while "num desc" (which contains a space) keeps
            // the default.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                strSort = sort;


            // When sort is empty no direction is appended, so the default's own "desc" orders the
            // rows. Example: beginPosition 21 and endPosition 40 add " AND rn >= 21 AND rn <= 40",
            // giving rows 21 to 40 of the numbered set.
            string strSqlLimit = string.Format(@"set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                new object[] {
                        strSql, strSort, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "", 
                        beginPosition.HasValue ? string.Format(" AND rn >= {0}",beginPosition.Value) : "", 
                        endPosition.HasValue ? string.Format(" AND rn <= {0}",endPosition.Value) : ""
                });

            // The transaction is opened on the repository's database, so the SqlQuery below runs
            // inside it and can read uncommitted rows.
            var tr = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);//Allow dirty reads
            try
            {
                // Result columns are matched to the properties of
                // RptVipPolicySupportAgeStageProfitDTO by name: age_range, num, count, sale_money
                // and prof_amt.
                var result = Repository.Database.SqlQuery<RptVipPolicySupportAgeStageProfitDTO>(strSqlLimit, parameters.ToArray()).ToList();
                tr.Commit();
                return result;
            }
            catch (Exception ex)
            {
                tr.Rollback();
                throw ex;
            }
            finally
            {
                if (tr != null) tr.Dispose();
            }
        }
        /// <summary>
        /// 构造分布报表统计默认排序部分SQL语句
        /// </summary>
        /// <returns></returns>
        protected string GetProfitDefaultSort()
        {
            // QueryProfit falls back to this order when no valid sort is given. sale_money is an
            // output column of GetProfitSqlString.
            return "sale_money desc";
        }
        /// <summary>
        /// 构造分布报表统计合计部分SQL语句
        /// </summary>
        /// <returns></returns>
        protected string GetProfitSumSqlString()
        {
            // These are appended after COUNT(1) in QueryProfitSum. Each summed name must be a
            // column of GetProfitSqlString's outer SELECT.
            string strSumSql = "sum(num) as num,SUM(count) AS count,sum(sale_money) as sale_money,SUM(prof_amt) AS prof_amt";
            return strSumSql;
        }

        /// <summary>
        /// 构建查询SQL语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">登陆区域编号</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // birth_days counts the days since baby_birthday, or, when birth_flag is 0, the days
            // from pre_birthdate to 280 days after today. For example, a baby born 100 days ago
            // gives 100, and a pre_birthdate 30 days ahead gives 250. age_range is the
            // section_name of a section whose start-to-end range contains birth_days and whose
            // preg_type differs from birth_flag, or NULL when no section matches. Sales rows with
            // sell_way C count as zero and rows with B count as negative.
            string sqlstr = @"
                SELECT (SELECT TOP 1 isnull(section_name,'') FROM t_vip_baby_section_set WHERE xx.birth_days>=section_start AND xx.birth_days<=section_end AND preg_type!=xx.birth_flag) AS age_range,
                xx.item_brand as item_brandname,
                xx.unit_no,
                xx.sale_qnty,
                xx.sale_money,
                xx.sup_name as main_supcust
                 FROM 
                (
                SELECT  s.birth_flag,
                CASE s.birth_flag WHEN 0 THEN DATEDIFF(DAY,s.pre_birthdate,DATEADD(d,280,GETDATE())) ELSE DATEDIFF(DAY,s.baby_birthday,GETDATE()) END AS birth_days,
                i.item_brand,
                i.unit_no,
                SUM(f.sale_qnty) AS sale_qnty,
                SUM(f.sale_money) AS sale_money,
                sus.sup_name
                 FROM t_rm_vip_info x
                 JOIN t_rm_vip_info_spec_mombaby s ON x.card_id=s.card_id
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
                	   GROUP BY s.birth_flag,s.pre_birthdate,s.baby_birthday,i.item_brand,i.unit_no,sus.sup_name
                ) xx
            ";
            // strwhere fills both {0} and {1}, the flow subquery and the card-total subquery.
            // whereByFilterSalecard fills {2}, the filter on each card's total smoney. whereByVip
            // fills {3}, the outer query where aliases x, s, i and sus are visible.
            StringBuilder strwhere = new StringBuilder();
            StringBuilder whereByFilterSalecard = new StringBuilder();
            StringBuilder whereByVip = new StringBuilder();

            //whereByFilterSalecard - filter with sales amt
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // smoney is a card's net total over the filtered flow, so these bounds keep or
                // drop all of a card's item rows together. For example, a card with 40 and 70 of
                // purchases has smoney 110 and is dropped entirely by an amtend of 100.
                whereByFilterSalecard.Append(" and isnull(smoney,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                whereByFilterSalecard.Append(" and isnull(smoney,0) <= @amtend");
            }

            //strwhere - filter with time
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // oper_date carries no table alias, because the same fragment is placed in two
                // subqueries that both read t_rm_saleflow.
                strwhere.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strwhere.Append(" AND oper_date <= @endDate ");
            }

            //whereByVip - filter with vip info
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()) &&
                    conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                //不改后面带vip_ 的原因是 v 后面带_的话 Entity会判断
                whereByVip.Append(@" AND (@jfbegin BETWEEN x.vip_start_date AND x.vip_end_date OR @jfend BETWEEN x.vip_start_date AND x.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                // With only jfbegin, the card's vip_start_date to vip_end_date range must contain
                // that date. When both dates are given, the branch above accepts a range that
                // contains either of them.
                whereByVip.Append(@" AND @jfbegin BETWEEN x.vip_start_date AND x.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                whereByVip.Append(@" AND @jfend BETWEEN x.vip_start_date AND x.vip_end_date ");
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                // The condition key is sex but the SQL parameter is @vip_sex; GetParams creates it
                // under that same name.
                whereByVip.Append(@" AND x.vip_sex = @vip_sex ");
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // ROUND with a non-zero third argument truncates, and a length of -1 truncates to
                // tens, so a year difference of 37 becomes 30. A missing birthday gives 0.
                // agebegin and ageend are therefore compared against that truncated figure.
                whereByVip.Append(@" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                whereByVip.Append(@" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) <= @ageend ");
            }

            //用户-门店关系
            #region 用户-门店关系
            string grantBranch;
            string cardType;
            // For currentOperId "1001" this whole block is skipped, so no store or card-type
            // restriction is added.
            if (currentOperId != "1001")
            {
                grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // Both look-ups run before the branch tests. A non-empty cardType is spliced in as
                // a card_type IN list and replaces the store restriction in either branch below.
                cardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                //非超级管理
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // With branch "0000" and an area login, and no card-type list, sales are
                    // limited to branches whose first four characters of branch_no appear in
                    // grantBranch. An empty grant adds "1=2", so the report returns no rows.
                    // Branch "0000" without an area login gets no restriction.
                    if (!string.IsNullOrEmpty(cardType))
                    {
                        whereByVip.Append(@" and x.card_type in (" + cardType + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                            strwhere.Append(@" AND left(t_rm_saleflow.branch_no,4) IN(" + grantBranch + ")");
                        else
                            strwhere.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")                 //当前为门店或者区域登录
                {
                    if (!string.IsNullOrEmpty(cardType))
                    {
                        whereByVip.Append(@" and x.card_type in (" + cardType + ") ");
                    }
                    else
                    {
                        // For trade type "1", sales come from branches whose branch_header equals
                        // grantBranch, plus the branch itself when its own trade_type is '1'.
                        // grantBranch is concatenated as SQL text, so it has to be a valid SQL
                        // literal.
                        if (currentBranchTradeType == "1")
                        {
                            strwhere.Append(@" AND t_rm_saleflow.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // For any other trade type, grantBranch is used directly as the IN
                            // list of branch numbers.
                            strwhere.Append(@" AND t_rm_saleflow.branch_no IN(" + grantBranch + ")");
                        }
                    }
                }
            }
            #endregion


            //品牌-品类
            #region 品牌-品类
            DataRightType oneLevelAuth = default(DataRightType);
            string strGrantPrice = null;
            var useDataGrant = UsePriceDataAuthorization();
            // CheckDataGrant runs whether or not the setting is on, but its out values are read
            // only when useDataGrant is true.
            var checkDataGrant = CheckDataGrant(currentOperId, out oneLevelAuth, out strGrantPrice);
            // When the setting is on and the operator has no grant, "1=2" empties the report. When
            // the setting is off, no brand or category condition is added.
            if (useDataGrant)//启用品牌-品类权限
            {
                if (checkDataGrant)   //有权限
                {
                    if (oneLevelAuth == DataRightType.Brand)   //品牌
                    {
                        // When brand_one_level_6bit is "1", brands must match the granted list in
                        // full. Otherwise a brand passes when its first two or its first one
                        // characters are in the list, so a granted '12' admits brand '1234'
                        // through its first two characters.
                        string data6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (data6bit == "1")
                            whereByVip.AppendFormat(" AND (i.item_brand IN({0})) ", strGrantPrice);
                        else
                            whereByVip.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", strGrantPrice);
                    }
                    else if (oneLevelAuth == DataRightType.Category) //品类
                    {
                        // Category grants are matched on the first two or the first one characters
                        // of item_clsno, like the partial brand rule above.
                        whereByVip.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", strGrantPrice);
                    }
                }
                else
                    whereByVip.Append(" AND 1=2");
            }


            #endregion

            // Each non-empty fragment gets a "WHERE 1=1" prefix, so its leading AND clauses can be
            // added unchanged. An empty fragment becomes an empty string.
            string filterSalesSarChe = strwhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strwhere.ToString()) : "";
            string strwhereByFilterSalecard = whereByFilterSalecard.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereByFilterSalecard.ToString()) : "";
            string personWhere = whereByVip.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereByVip.ToString()) : "";

            // filterSalesSarChe is passed twice, so the card-total subquery sees the same dates
            // and stores as the flow rows it selects from.
            string result = string.Format(sqlstr, filterSalesSarChe, filterSalesSarChe, strwhereByFilterSalecard, personWhere);
            return result;
        }

        /// <summary>
        /// 构建分布报表统计查询SQL语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">登陆区域编号</param>
        /// <returns></returns>
        protected string GetProfitSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The innermost query yields one row per sale line, with quantity, money and profit
            // signed by sell_way; profit is sale_money minus sale_qnty times cost_price. For
            // example, money 50, quantity 2 and cost 15 give 20, and a B line gives -20. The
            // middle query adds age_range and card_money, the card's total over its lines that
            // passed {0}. The outer query applies {1} and groups by age_range, counting distinct
            // flow_no as num and distinct card_id as count.
            string sqlstr = @"
            SELECT ss.age_range,COUNT(DISTINCT ss.flow_no) AS num,COUNT(DISTINCT ss.card_id) AS count,SUM(ss.sale_money) AS sale_money,SUM(prof_amt) AS prof_amt FROM (
             SELECT (SELECT TOP 1 section_name FROM t_vip_baby_section_set WHERE xx.birth_days>=section_start AND xx.birth_days<=section_end AND preg_type!=xx.birth_flag) AS age_range,
               xx.flow_no,xx.card_id,xx.sale_money,xx.prof_amt,SUM(xx.sale_money) OVER (PARTITION BY xx.card_id) AS card_money
               FROM (
                 SELECT b.birth_flag,CASE b.birth_flag WHEN 0 THEN DATEDIFF(DAY,b.pre_birthdate,DATEADD(d,280,GETDATE())) ELSE DATEDIFF(DAY,b.baby_birthday,GETDATE()) END AS birth_days,
                      f.flow_no,
                      v.card_id,
                      (CASE f.sell_way when 'C' THEN 0 WHEN 'B' THEN  -f.sale_qnty ELSE f.sale_qnty end) AS sale_qnty,
                      (CASE f.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -f.sale_money ELSE f.sale_money end) AS sale_money,
                      (CASE f.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -(f.sale_money-f.sale_qnty*f.cost_price) ELSE (f.sale_money-f.sale_qnty*f.cost_price) end) AS prof_amt,
                      i.item_no
                 FROM dbo.t_rm_saleflow f
                      ,t_rm_vip_info v
                      ,dbo.t_rm_vip_info_spec_mombaby b
                      ,t_bd_item_info i
                 {0}
              
              ) xx
            ) ss {1} GROUP BY ss.age_range
";
            StringBuilder strwhere = new StringBuilder();
            StringBuilder whereByFilterSalecard = new StringBuilder();
            // The four tables are listed with commas, so these equalities act as the joins.
            // Because of them strwhere is never empty, and {0} always receives a WHERE. Without
            // them every flow line would pair with every card, baby record and item.
            strwhere.Append(" and f.card_id = v.card_id AND v.card_id = b.card_id AND f.item_no=i.item_no");
            // Cards with neither date cannot produce birth_days, so they are excluded before
            // age_range is looked up.
            strwhere.Append(" and (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strwhere.Append(" AND f.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strwhere.Append(" AND f.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // card_money comes from a window over all of the card's filtered lines, so the
                // bound keeps or drops those lines together. For example, lines of 30 and 80 both
                // carry 110, and an amtend of 100 removes both of them.
                whereByFilterSalecard.Append(" and isnull(ss.card_money,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                whereByFilterSalecard.Append(" and isnull(ss.card_money,0) <= @amtend");
            }

            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()) &&
                    conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                // These are the same membership-date rules as in GetSqlString, applied to alias v.
                // Here they go into the single line-level filter.
                strwhere.Append(" AND (@jfbegin BETWEEN v.vip_start_date AND v.vip_end_date OR @jfend BETWEEN v.vip_start_date AND v.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                strwhere.Append(" AND @jfbegin BETWEEN v.vip_start_date AND v.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                strwhere.Append(" AND @jfend BETWEEN v.vip_start_date AND v.vip_end_date ");
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                strwhere.Append(" AND v.vip_sex = @vip_sex ");
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                strwhere.Append(" AND (isnull(ROUND(year(getdate())-year(v.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                strwhere.Append(" AND (isnull(ROUND(year(getdate())-year(v.birthday),-1,-1),0)) <= @ageend ");
            }
            #region 用户-门店关系
            string grantBranch;
            string cardType;
            // These are the same store and card-type rules as in GetSqlString, written against
            // aliases f and v. All of them go into strwhere, because this query has only one
            // line-level filter.
            if (currentOperId != "1001")
            {
                grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                cardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                //非超级管理
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(cardType))
                    {
                        strwhere.Append(@" and v.card_type in (" + cardType + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                            strwhere.Append(@" AND left(f.branch_no,4) IN(" + grantBranch + ")");
                        else
                            strwhere.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")                 //当前为门店或者区域登录
                {
                    if (!string.IsNullOrEmpty(cardType))
                    {
                        strwhere.Append(@" and v.card_type in (" + cardType + ") ");
                    }
                    else
                    {
                        if (currentBranchTradeType == "1")
                        {
                            strwhere.Append(@" AND f.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            strwhere.Append(@" AND f.branch_no IN(" + grantBranch + ")");
                        }
                    }
                }
            }

            #endregion


            //品牌-品类
            #region 品牌-品类
            DataRightType oneLevelAuth = default(DataRightType);
            string strGrantPrice = null;
            var useDataGrant = UsePriceDataAuthorization();
            var checkDataGrant = CheckDataGrant(currentOperId, out oneLevelAuth, out strGrantPrice);
            // These are the same brand and category rules as in GetSqlString. An operator without
            // a grant again receives "1=2".
            if (useDataGrant)//启用品牌-品类权限
            {
                if (checkDataGrant)   //有权限
                {
                    if (oneLevelAuth == DataRightType.Brand)   //品牌
                    {
                        string data6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (data6bit == "1")
                            strwhere.AppendFormat(" AND (i.item_brand IN({0})) ", strGrantPrice);
                        else
                            strwhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", strGrantPrice);
                    }
                    else if (oneLevelAuth == DataRightType.Category) //品类
                    {
                        strwhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", strGrantPrice);
                    }
                }
                else
                    strwhere.Append(" AND 1=2");
            }


            #endregion


            string strwhere2 = strwhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strwhere.ToString()) : "";
            string strwhereByFilterSalecard = whereByFilterSalecard.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereByFilterSalecard.ToString()) : "";


            // {0} receives the line-level filter and joins, and {1} receives the card_money bounds
            // that the outer query applies before grouping.
            string result = string.Format(sqlstr, strwhere2, strwhereByFilterSalecard);
            return result;
        }

        /// <summary>
        /// 构建合计SQL语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // These sums feed the detail report's total row. The names must stay output columns of
            // GetSqlString.
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// 取得数据库参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added under exactly the test that makes a builder emit its @name.
            // A mismatch would leave the SQL referring to a variable that was never declared.
            List<SqlParameter> parameters = new List<SqlParameter>();

            //营业日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This value is the fallback lower bound, used only when the token converts to a
                // null DateTime.
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    begin = beginDate.Value;
                parameters.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                // When endDate is today or later and time is given, the bound is that time.
                // Otherwise it is 23:59:59 on endDate, so the whole day is included. For example,
                // an endDate of yesterday ends at yesterday 23:59:59 even when time is set.
                if (endDate != null)
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                parameters.Add(new SqlParameter("@endDate", end));
            }

            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                DateTime? jfBegin = conditions["jfbegin"].ToObject<DateTime?>();
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (jfBegin != null)
                    begin = jfBegin.Value;

                parameters.Add(new SqlParameter("@jfbegin", begin));
            }
            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                DateTime? jfEnd = conditions["jfend"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                // jfend is stretched to 23:59:59 of its day so a card valid on that day matches,
                // while jfbegin is used as given.
                if (jfEnd != null)
                    end = jfEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59);

                parameters.Add(new SqlParameter("@jfend", end));
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@vip_sex", conditions["sex"].ToObject<string>()));
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // Age and amount bounds are converted to decimal, so a non-numeric string throws
                // during conversion instead of reaching SQL.
                parameters.Add(new SqlParameter("@agebegin", conditions["agebegin"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@ageend", conditions["ageend"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@amtbegin", conditions["amtbegin"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@amtend", conditions["amtend"].ToObject<decimal>()));
            }

            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // This is the default order for the detail grid; sale_money is an output column of
            // GetSqlString.
            return "sale_money desc";
        }
    }

    /// <summary>
    /// 分布报表统计
    /// </summary>
    public class RptVipPolicySupportAgeStageProfitDTO : BaseReportDTO
    {
        /// <summary>
        /// 年龄段
        /// </summary>
        private string _age_range;
        /// <summary>
        /// Holds the stage name from t_vip_baby_section_set, or null when no section range
        /// contained the card's birth_days.
        /// </summary>
        public string age_range
        {
            get
            {
                return this._age_range;
            }
            set
            {
                this._age_range = value;
            }
        }

        private int _num;
        /// <summary>
        /// Number of distinct sale flows, flow_no, in the stage.
        /// </summary>
        public int num
        {
            get
            {
                return this._num;
            }
            set
            {
                this._num = value;
            }
        }

        private int _count;
        /// <summary>
        /// Number of distinct member cards in the stage.
        /// </summary>
        public int count
        {
            get
            {
                return this._count;
            }
            set
            {
                this._count = value;
            }
        }

        private Nullable<decimal> _sale_money;
        /// <summary>
        /// Net sales of the stage after sell_way signing; it is nullable because SUM returns NULL
        /// when it has no non-null input.
        /// </summary>
        public Nullable<decimal> sale_money
        {
            get
            {
                return this._sale_money;
            }
            set
            {
                this._sale_money = value;
            }
        }
        private Nullable<decimal> _prof_amt;
        /// <summary>
        /// Net profit of the stage, which is line money minus quantity times cost price with the
        /// same sell_way signs.
        /// </summary>
        public Nullable<decimal> prof_amt
        {
            get
            {
                return this._prof_amt;
            }
            set
            {
                this._prof_amt = value;
            }
        }
    }
}
