/*
 * Builds and runs two SQL Server member reports. The first is a profit summary grouped by member
 * card type, served by QueryProfit and CreateProfitReportSum through GetProfitSqlString. The
 * second is an item sales detail for members, served by GetSqlString, GetSumSqlString, GetParams
 * and GetDefaultSort for the base report class. Each template has a main WHERE and a second WHERE
 * applied after an inner aggregation, both built from the conditions dictionary, the operator's
 * branch grants or area card types, and brand or category data rights, while GetParams supplies
 * the @-parameters under the same presence checks. Two DTOs at the end give the profit row shape
 * and an item sales row shape.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// The type argument is the detail row DTO for the base class; the profit methods return
    /// RptVipPolicySupportDutyProfitDTO, declared below.
    /// </summary>
    public class RptVipPolicySupportDutyAppService : BaseReportAppService<RptVipPolicySupportDutyAmtDTO>
    {
        /// <summary>
        /// Supplies the area card type list; when it is non-empty, card type replaces branch as the
        /// member limit in both builders.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipPolicySupportDutyAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        #region 毛利率统计报表
        /// <summary>
        /// Footer for the profit grid: total is the number of card type rows that pass the grid
        /// filter, and row holds the summed count, total_amt, prof_amt and num. When no row comes
        /// back only time is set.
        /// </summary>
        public ReportSumDTO<RptVipPolicySupportDutyProfitDTO> CreateProfitReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptVipPolicySupportDutyProfitDTO> sum = new ReportSumDTO<RptVipPolicySupportDutyProfitDTO>();
            DataTable dt = QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                // total is the COUNT(1) column of the summary batch.
                sum.total = SIConverter.TryInt(row["total"]);
				
		// Fills the summary row from the same DataRow, whose column names are the aliases written
		// in GetProfitSumSqlString.
		SyncPropertyValue(sum.row, row);
		//汇总行
		sum.row.level = 0;
            }
            sum.time = DateTime.Now;
            return sum;
        }
        /// <summary>
        /// 查询报表汇总数据
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前登录用户ID</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店交易类型</param>
        /// <returns></returns>
        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            //主查询
            var sql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Summary and page share GetProfitSqlString, so their totals and rows agree for the
            // same conditions and filter.
            var sumSql = GetProfitSumSqlString();
            //二次过滤条件
            string filter = string.Empty;
            // The filter lands in the outer WHERE over det, so it can only reference card_type,
            // count, total_amt, prof_amt and num.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            //sql字符串参数
            List<SqlParameter> paras = GetParams(conditions, null);
            // An empty template throws ArgumentNullException before any connection is opened.
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // Example: filter X gives WITH det AS(profit sql) SELECT COUNT(1) AS total, sum(count)
            // as count, SUM(total_amt) AS total_amt, ... FROM det WHERE 1=1 AND X, between
            // ARITHABORT ON and ARITHABORT OFF.
            string se = string.Format(@"set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ", sql, !string.IsNullOrEmpty(sumSql) ? "," + sumSql : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            //创建连接
            SqlConnection con = new SqlConnection(Repository.Database.Connection.ConnectionString);
            // The connection was just created and is closed, so it is opened here and disposed in
            // finally on every path.
            if (con.State != ConnectionState.Open)
            {
                con.Open();
            }
            //开启事务
            var transaction = con.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                //创建命令
                SqlCommand cmd = new SqlCommand(se, con, transaction);
                // Command timeout in seconds, six minutes.
                cmd.CommandTimeout = 360;
                cmd.Parameters.AddRange(paras.ToArray());
                //创建Adapter
                DataTable dt = new DataTable();
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                adapter.Fill(dt);
                // Commit only ends the read transaction; the batch writes nothing.
                transaction.Commit();
                return dt;
            }
            catch (Exception e)
            {
                // Rolls back the read transaction, then passes the exception to the caller.
                transaction.Rollback();
                throw e;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
                // Disposing the connection also closes it.
                con.Dispose();
            }
        }
        /// <summary>
        /// 获取客户消费数据(职业类型)
        /// </summary>
        /// <param name="beginPosition">起始位置</param>
        /// <param name="endPosition">结束位置</param>
        /// <param name="sort">排序字段(如"i_no DESC,i_date DESC")</param>
        /// <param name="asc">是否升序</param>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店交易类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前区域编号</param>
        /// <returns></returns>
        public List<RptVipPolicySupportDutyProfitDTO> QueryProfit(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Returns one page of card type rows: validates sort, numbers the rows that pass the
            // grid filter with ROW_NUMBER, and keeps rn from beginPosition to endPosition
            // inclusive, with each bound optional. time caps an endDate of today or later; see
            // GetParams.
            string sql = this.GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> pars = this.GetParams(conditions, time);
            string defaultSort = this.GetProfitDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            int pagebegin = (beginPosition != null && endPosition != null) ? beginPosition.Value : -1;
            int pageend = (beginPosition != null && endPosition != null) ? (endPosition.Value - beginPosition.Value + 1) : -1;

            // sort is written into ORDER BY as text, so only word characters, spaces, commas, dots
            // and square brackets pass; any other character drops it and total_amt desc is used.
            // Example: [count],num passes, while count-- does not.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\s,\.\[\]]+$"))
                sort = null;
            string mysort = defaultSort;
            if (!string.IsNullOrEmpty(sort))
                mysort = sort;
            // Example: sort num, asc true and positions 1 and 20 give ORDER BY num ASC and rn >= 1
            // AND rn <= 20; an empty sort gives ORDER BY total_amt desc with no extra direction.
            string strSql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
            sql, mysort, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "", beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "", endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
            DbContextTransaction trans = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);//ReadUncommitted读取，在当前事务中更改行，但尚未提交修改
            try
            {
                // Runs on the repository context's connection inside the transaction; result
                // columns map onto RptVipPolicySupportDutyProfitDTO properties by name.
                DbRawSqlQuery<RptVipPolicySupportDutyProfitDTO> query = this.Repository.Database.SqlQuery<RptVipPolicySupportDutyProfitDTO>(strSql, pars.ToArray());
                List<RptVipPolicySupportDutyProfitDTO> dtos = query.ToList();
                trans.Commit();
                return dtos;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                // Disposes the transaction on both paths; the context's connection is left to the
                // repository.
                if (trans != null)
                    trans.Dispose();
            }
        }

        /// <summary>
        /// 获取报表默认排序字段
        /// </summary>
        /// <returns></returns>
        protected string GetProfitDefaultSort()
        {
            // Default profit order: largest signed sales total first.
            return "total_amt desc";
        }
        /// <summary>
        /// 获取报表汇总的sql语句
        /// </summary>
        /// <returns></returns>
        protected string GetProfitSumSqlString()
        {
            // count adds up the per-type card counts, so it gives the number of cards; num adds up
            // the distinct flow numbers of each type.
            return "sum(count) as count,SUM(total_amt) AS total_amt,SUM(prof_amt) AS prof_amt,sum(num) as num";
        }
        /// <summary>
        /// 拼接查主sql语句
        /// </summary>        
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前登录用户ID</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店交易类型</param>
        /// <returns></returns>
        private string GetProfitSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //sql有两个占位符 
            string sql = @"
                select a.card_type,sum(isnull(a.count,0)) count,sum(isnull(a.total_amt,0)) total_amt,sum(isnull(a.prof_amt,0)) prof_amt,sum(isnull(a.num,0)) num from(
          		select  x.card_id,
          			    t.type_name AS card_type, 
          count = count(distinct x.card_id),
          	total_amt= sum(case z.sell_way when 'C' then 0 when 'B' then -z.sale_money else z.sale_money end), 							
          	prof_amt=sum(case z.sell_way when 'C' then 0 when 'B' then -(z.sale_money - z.sale_qnty * z.cost_price) else z.sale_money - z.sale_qnty * z.cost_price end) ,
          	num=count(distinct z.flow_no)
          
          from t_rm_vip_info x left join t_rm_saleflow z on x.card_id = z.card_id
          left join t_bd_item_info i on z.item_no=i.item_no
          left join t_rm_vip_type t on x.card_type=t.type_id
          {0} )a {1}
            ";
            //创建主sql动态参数
            StringBuilder sb = new StringBuilder();
            //创建二次sql动态参数
            StringBuilder subsb = new StringBuilder();
            //二次过滤条件
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                // The inner select groups per card by type name and card_id, and signs each sale
                // line by sell_way: C counts as 0, B is negated, others are kept. The outer select
                // sums those per-card rows by card_type. The amount conditions filter each card's
                // total_amt before that grouping, so a card is kept or dropped as a whole.
                // Example: a card with net sales 120 passes amtbegin 100 and adds 1 to count.
                subsb.Append(" and isnull(a.total_amt,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                // isnull turns the null total of a card without matching sale lines into 0 for
                // this comparison.
                subsb.Append(" and isnull(a.total_amt,0) <= @amtend");
            }
            // GROUP BY follows the amount conditions because {1} closes the statement.
            subsb.Append(" group by a.card_type ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Date conditions test z, the left-joined sale rows; a card without sale rows has
                // a null oper_date and fails them.
                sb.Append(" AND z.oper_date >= @beginDate ");
            }
            //营业截止日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND z.oper_date <= @endDate ");
            }
            //积分开始日期
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                // Both validity-date bounds compare vip_start_date: the card's start must fall
                // between jfbegin and jfend at 23:59:59.
                sb.Append(" AND x.vip_start_date >= @jfbegin ");
            }
            //积分结束日期
            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                sb.Append(" AND x.vip_start_date <= @jfend ");
            }
            //性别
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                sb.Append(" AND x.vip_sex = @vip_sex ");
            }
            //年龄范围（起始）
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // The year gap is truncated to tens, so a gap of 42 counts as 40 and a missing
                // birthday as 0. Example: ageend 45 therefore keeps gaps up to 49.
                sb.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) >= @agebegin ");
            }
            //年龄范围（截至）
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                sb.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) <= @ageend ");
            }
            if (currentOperId != "1001")
            {
                // Operator id 1001 skips this block. For others grantBranch is the granted branch
                // list placed inside IN(...), and vip_manage_area is a card type list.
                var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                string vip_manage_area = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // Branch 0000 with area login: the card type list if there is one, else the first
                // four characters of z.branch_no must be granted, else 1=2. Branch 0000 without
                // area login gets no limit here.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(vip_manage_area))
                    {
                        sb.Append(" and x.card_type in (" + vip_manage_area + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                            sb.Append(" AND left(z.branch_no,4) IN(" + grantBranch + ")");
                        else
                            sb.Append(" AND 1=2");
                    }
                }
                else
                {
                    if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vip_manage_area))
                        {
                            sb.Append(" and x.card_type in (" + vip_manage_area + ") ");
                        }
                        else
                        {
                            // Trade type 1 admits every branch whose branch_header equals
                            // grantBranch, plus grantBranch itself when its trade_type is 1; here
                            // grantBranch is used as a single value.
                            if (currentBranchTradeType == "1")
                            {
                                sb.Append(" AND z.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                sb.Append(" AND z.branch_no IN(" + grantBranch + ")");
                            }
                        }
                    }
                }
            }
            #region 数据权限设置
            DataRightType dataRightType;
            string operList;
            bool priceDataAuthorization = UsePriceDataAuthorization();
            // Applies only when UsePriceDataAuthorization returns true: no grant gives 1=2; a
            // Brand right limits i.item_brand, and an ItemArgno right limits i.item_clsno, by its
            // first two or first character, while brand_one_level_6bit 1 needs an exact brand
            // match.
            bool isGrant = CheckDataGrant(currentOperId, out dataRightType, out operList);
            if (priceDataAuthorization)
            {
                if (isGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // Read from system settings every time the query is built.
                        var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level == "1")
                        {
                            sb.AppendFormat(" AND (i.item_brand IN({0})) ", operList);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", operList);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemArgno)
                    {
                        sb.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", operList);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            #endregion
            // Appended last because the inner GROUP BY must follow every WHERE condition in {0};
            // grouping by card_id makes count(distinct x.card_id) 1 on each inner row.
            sb.Append(" group by t.type_name,x.card_id");
            //组合主sql语句动态参数
            string strWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            //组合二次sql语句动态参数
            string strWhere_2 = subsb.Length > 0 ? string.Format(" WHERE 1=1 {0}", subsb.ToString()) : "";
            //组合sql
            string mainSql = string.Format(sql, strWhere, strWhere_2);
            return mainSql;
        }
        #endregion
        /// <summary>
        /// 获取报表数据的sql语句
        /// </summary>
        /// <param name="conditions">筛选条件</param>
        /// <param name="currentOperId">当前登录用户ID</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店交易类型</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //sql有两个占位符 
            string sql = @"
  SELECT item_no ,
        item_name ,
        sale_money ,
        sale_qty ,
        item_size ,
        unit_no
 FROM   ( SELECT    b.item_no ,
                    b.item_name ,
                    b.item_size ,
                    b.unit_no ,
                    sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                    sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) 
          FROM      t_rm_saleflow a ,
                    t_rm_vip_info c ,
                    t_bd_item_info b,
					t_bd_branch_info as bd 
                    {0}
          GROUP BY  b.item_no ,
                    b.item_name ,
                    item_size ,
                    unit_no
        ) aa
{1}";
            //创建动态参数
            StringBuilder sb = new StringBuilder();
            //创建二次过滤动态参数
            StringBuilder subsb = new StringBuilder();
            //营业起始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Item sales by members: the inner select joins sale lines a, members c, items b
                // and the member's home branch bd, and sums signed quantity and money per item,
                // and {1} then filters those item totals. sale_qty negates B lines only, while
                // sale_money also turns C lines into 0. The dates bound a.oper_date.
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            //营业截止日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate ");
            }
            //表关联条件
            sb.Append(" AND c.card_id = a.card_id");
            // The join conditions for the comma-separated tables are always appended, so the main
            // WHERE is never empty; bd is matched on the member's branch, not on the sale branch.
            sb.Append(" AND b.item_no = a.item_no");
            sb.Append(" AND bd.branch_no = c.branch_no");
            //会员ID
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams ends each of these text values with %, so every LIKE condition here is
                // a prefix match.
                sb.Append(" AND c.card_id LIKE @card_id");
            }
            //会员号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND c.card_no LIKE @card_no");
            }
            //会员类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sb.Append(" AND c.card_type LIKE @card_type");
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.branch_no LIKE @branch_no");
            }
            //会员所属门店
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND c.branch_no LIKE @vipbranch_no");
            }
            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_no LIKE @item_no");
            }
            //商品小类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_brand LIKE @item_brand");
            }
            //操作员
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_id LIKE @oper_id");
            }
            //营业员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sb.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            //营业额(最小值)
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // A min_money or max_money of 0 counts as absent; the bounds apply to each item's
                // summed sale_money in the outer select.
                subsb.Append(" AND aa.sale_money >=@min_money");
            }
            //营业额(最大值)
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                subsb.Append(" AND aa.sale_money <=@max_money");
            }
            //连锁小类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Keeps sale lines whose branch has a branch_clsno matching the prefix.
                sb.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }
            if (currentOperId != "1001")
            {
                var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true only members whose sale_id equals @sale_id are kept, and the
                // card type and home branch limits below are skipped; the other-branch limit after
                // them still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sb.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    //判断是否启用了VIP区域统一管理
                    //0000  门店混合
                    //非0000  普通或区域登录
                    string vip_manage_area = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // The limits in this block test c, the member record and its home branch,
                    // rather than the branch of the sale.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(vip_manage_area))
                        {
                            sb.Append(" and c.card_type in (" + vip_manage_area + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                                sb.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                            else
                                sb.Append(" AND 1=2");
                        }
                    }
                    else
                    {
                        if (currentBranchNo != "0000")
                        {
                            if (!string.IsNullOrEmpty(vip_manage_area))
                            {
                                sb.Append(" and c.card_type in (" + vip_manage_area + ") ");
                            }
                            else
                            {
                                if (currentBranchTradeType == "1")
                                {
                                    // conditions must hold IsVipOnly on this path, because it is
                                    // read without a key check; the value 0 also admits members
                                    // whose home branch has isviponly 0.
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        sb.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                    }
                                    else
                                    {
                                        sb.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                    }
                                }
                                else
                                {
                                    // Other trade types: IsVipOnly 0 keeps only members whose home
                                    // branch has isviponly 0; any other value needs isviponly 1
                                    // and a granted home branch.
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        sb.Append(" AND bd.isviponly='0'");
                                    }
                                    else
                                    {
                                        sb.Append(" AND bd.isviponly='1'");
                                        sb.Append(" AND c.branch_no IN(" + grantBranch + ")");
                                    }

                                }
                            }
                        }
                    }
                }
                //会员其它门店消费权限控制
                if (!(currentBranchNo == "0000" && !isAreaLogin))
                {
                    // Except for branch 0000 without area login, when the vip_otherbranch_qty
                    // setting is 0 or IsVipOnly is 1, the sale branch is limited as well: its
                    // first four characters must be granted or, for a branch header, belong to a
                    // branch it heads or to itself with trade type 1. An empty grant gives 1=2.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                sb.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                            sb.Append(" AND 1=2");
                    }
                }
            }
            #region 数据权限设置
            DataRightType dataRightType;
            string operList;
            bool priceDataAuthorization = UsePriceDataAuthorization();
            // Same data-right rules as the profit query, applied to the item alias b.
            bool isGrant = CheckDataGrant(currentOperId, out dataRightType, out operList);
            if (priceDataAuthorization)
            {
                if (isGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level == "1")
                        {
                            sb.AppendFormat(" AND (b.item_brand IN({0})) ", operList);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", operList);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemArgno)
                    {
                        sb.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", operList);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            #endregion
            //组合主sql语句
            string strWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            //组合二次过滤sql语句
            string strWhere_2 = subsb.Length > 0 ? string.Format(" WHERE 1=1 {0}", subsb.ToString()) : "";
            //组合sql
            string mainSql = string.Format(sql, strWhere, strWhere_2);
            // {0} is the main WHERE inside the grouped select, and {1} the item-total WHERE on aa.
            return mainSql;
        }

        protected override string GetSumSqlString()
        {
            // Totals for the detail grid use the aliases sale_qty and sale_money from
            // GetSqlString.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Adds one parameter for each present condition, using the builders' presence checks,
            // so every @name written into either template has a value; both the profit and the
            // detail SQL read this list, and entries a statement does not reference are still
            // sent.
            List<SqlParameter> list = new List<SqlParameter>();
            DateTime? value;
            DateTime dtime;
            //营业起始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                value = conditions["beginDate"].ToObject<DateTime?>();
                dtime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (value.HasValue)
                    dtime = value.Value;
                list.Add(new SqlParameter("@beginDate", dtime));
            }
            //营业截止日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                value = conditions["endDate"].ToObject<DateTime?>();
                dtime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (value.HasValue)
                {
                    // An endDate of today or later with a caller-given time is capped at that
                    // moment; otherwise the bound is the end of the day. Example: a past day D
                    // gives D at 23:59:59. A null value gives a bound in the year 9999.
                    if (DateTime.Compare(value.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtime = time.Value;
                    }
                    else
                    {
                        dtime = value.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", dtime));
            }
            //积分开始日期
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                value = conditions["jfbegin"].ToObject<DateTime?>();
                dtime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (value.HasValue)
                    dtime = value.Value;
                list.Add(new SqlParameter("@jfbegin", dtime));
            }
            //积分结束日期
            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                value = conditions["jfend"].ToObject<DateTime?>();
                // jfend ignores time: a given day always runs to 23:59:59.
                dtime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (value.HasValue)
                {
                    dtime = value.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                list.Add(new SqlParameter("@jfend", dtime));
            }
            //性别
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@vip_sex", conditions["sex"].ToObject<string>()));
            }
            //年龄范围（起始）
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@agebegin", conditions["agebegin"].ToObject<decimal>()));
            }
            //年龄范围（截至）
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@ageend", conditions["ageend"].ToObject<decimal>()));
            }
            //营业额(最小值)
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@amtbegin", conditions["amtbegin"].ToObject<decimal>()));
            }
            //营业额(最大值)
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@amtend", conditions["amtend"].ToObject<decimal>()));
            }
            //营业员会员
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id is the token's text, or empty when the key is absent; the parameter is
                // added whenever sale_flag is true.
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : "";
                list.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }
            // Text conditions become trimmed prefixes. Example: item_no 123 is sent as 123% for
            // the LIKE clauses.
            foreach (string key in new[] { "card_id", "card_no", "card_type", "branch_no", "vipbranch_no", "item_no", "item_clsno", "item_brand", "oper_id", "sale_man", "branch_clsno" })
            {
                if (conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim()))
                    list.Add(new SqlParameter("@" + key, conditions[key].ToObject<string>().Trim() + "%"));
            }
            // Skips 0 just as the builder does, so 0 means no bound.
            foreach (string key in new[] { "min_money", "max_money" })
            {
                if (conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim()) && conditions[key].ToObject<string>().Trim() != "0")
                    list.Add(new SqlParameter("@" + key, conditions[key].ToObject<decimal>()));
            }
            return list;
        }
        protected override string GetDefaultSort()
        {
            // Default detail order: highest signed sales first.
            return "sale_money desc";
        }
    }
    #region 会员类型毛利dto
    /// <summary>
    /// 会员类型毛利DTO
    /// </summary>
    public class RptVipPolicySupportDutyProfitDTO : BaseReportDTO
    {
        /// <summary>
        /// DTO构造函数
        /// </summary>
        public RptVipPolicySupportDutyProfitDTO()
        {
        }
        /// <summary>
        /// Filled by column name from the profit query; card_type carries type_name from
        /// t_rm_vip_type, not the type code.
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// Number of cards of this type, as the sum of per-card counts of 1.
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// Signed sales total: B lines are negative and C lines count as 0.
        /// </summary>
        public decimal? total_amt { get; set; }
        /// <summary>
        /// Signed gross profit, sale_money minus sale_qnty times cost_price per line.
        /// </summary>
        public decimal? prof_amt { get; set; }
        /// <summary>
        /// Number of distinct sale flow numbers of the type's cards.
        /// </summary>
        public int num { get; set; }
    }
    #endregion
    /// <summary>
    /// 会员领到商品统计，会员商品销售统计DTO
    /// </summary>
    public class RptVipPolicySupportInShopAmtDTO : BaseReportDTO
    {
        /// <summary>
        /// 返回查询需要的会员rowid
        /// </summary>
        private string _intent;
        public string intent
        {
            get { return _intent; }
            set { _intent = value; }
        }

        private string _item_brandname;
        /// <summary>
        /// item_brandname, unit_no, sale_qnty, sale_money and main_supcust match the output aliases
        /// of the occupation detail query in RptVipPolicySupportCareerAppService.
        /// </summary>
        public string item_brandname
        {
            get { return _item_brandname; }
            set { _item_brandname = value; }
        }

        private string _unit_no;
        public string unit_no
        {
            get { return _unit_no; }
            set { _unit_no = value; }
        }

        private decimal? _sale_qnty;
        /// <summary>
        /// Nullable, so a null sum stays null rather than becoming 0.
        /// </summary>
        public decimal? sale_qnty
        {
            get { return _sale_qnty; }
            set { _sale_qnty = value; }
        }

        private decimal? _sale_money;
        public decimal? sale_money
        {
            get { return _sale_money; }
            set { _sale_money = value; }
        }

        private string _main_supcust;
        public string main_supcust
        {
            get { return _main_supcust; }
            set { _main_supcust = value; }
        }
    }
}
