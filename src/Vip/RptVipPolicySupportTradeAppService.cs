/*
 * Builds and runs SQL Server report queries over member sales: a per-card-type profit report,
 * which is a summary row plus paged rows, and an item-level sales report through the overridden
 * builder methods. Both SQL builders turn the conditions dictionary into WHERE terms that use
 * named parameters. They then add branch or card-type limits taken from the current operator's
 * login, and brand or class limits when price-data authorization is on. GetParams creates the
 * matching SqlParameter values under the same presence tests, so every "@name" a builder emits has
 * a value. CreateProfitReportSum and QueryProfit wrap the profit SQL in a CTE named det, apply the
 * grid filter to it, and read inside READ UNCOMMITTED transactions.
 */
using Newtonsoft.Json;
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
    /// Report service whose generic type RptVipPolicySupportTradeAmtDTO belongs to the overridden
    /// GetSqlString family. The profit methods instead return RptVipPolicySupportTradeProfitDTO
    /// rows built by GetProfitSqlString.
    /// </summary>
    public class RptVipPolicySupportTradeAppService : BaseReportAppService<RptVipPolicySupportTradeAmtDTO>
    {
        /// <summary>
        /// IsVipManageByAreaActive on this service returns a string; when it is non-empty, both
        /// builders paste it as is into a "card_type in (...)" list instead of restricting by
        /// branch.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipPolicySupportTradeAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the profit grid summary. total is the number of det rows left after the grid
        /// filter, and the same single row carries the sums from GetProfitSumSqlString. If no row
        /// comes back, dto keeps its defaults; time is set in every case.
        /// </summary>
        public ReportSumDTO<RptVipPolicySupportTradeProfitDTO> CreateProfitReportSum(
            Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            ReportSumDTO<RptVipPolicySupportTradeProfitDTO> dto = new ReportSumDTO<RptVipPolicySupportTradeProfitDTO>();

            DataTable dt = this.QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The query always yields exactly one aggregate row, holding total together with
                // count, total_amt, prof_amt and num.
                DataRow row = dt.Rows[0];
                dto.total = SIConverter.TryInt(row["total"]);
                this.SyncPropertyValue(dto.row, row);
                dto.row.level = 0;
            }

            dto.time = DateTime.Now;

            return dto;
        }

        /// <summary>
        /// Runs the profit SQL as det and selects COUNT(1) plus the column sums in a single row. It
        /// works on a SqlConnection opened on the repository's connection string, so the result
        /// comes back as a DataTable rather than mapped objects. GetParams gets a null time here,
        /// so an endDate of today or later ends at 23:59:59 of that day.
        /// </summary>
        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetProfitSumSqlString();

            string filter = string.Empty;
            // The grid filter goes through GridFilter.Checked and is then appended after AND
            // against det. It can therefore only refer to det's columns: card_type, count,
            // total_amt, prof_amt and num.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            List<SqlParameter> parameters = GetParams(conditions, null);

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // ARITHABORT is switched on for the batch and off at its end. Example: with filter
            // "num > 2", the statement reads WITH det AS(...) SELECT COUNT(1) AS total ,sum(count)
            // as count,... FROM det WHERE 1=1 AND num > 2.
            string sqlStr = string.Format(@"set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ", sql, !string.IsNullOrEmpty(sumSql) ? "," + sumSql : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString);

            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            // Read-uncommitted isolation lets the report read rows that other transactions have
            // not yet committed. The transaction is committed only after the adapter has filled
            // the table.
            SqlTransaction tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

            try
            {
                SqlCommand command = new SqlCommand(sqlStr, conn, tran);
                // Timeout in seconds, raised above the ADO.NET default of 30 for long report
                // scans.
                command.CommandTimeout = 360;
                command.Parameters.AddRange(parameters.ToArray());

                DataTable dt = new DataTable();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dt);

                tran.Commit();

                return dt;
            }
            catch (Exception ex)
            {
                tran.Rollback();//事务回滚
                throw ex;
            }
            finally
            {
                if (tran != null) tran.Dispose();
            }
        }

        /// <summary>
        /// Returns one page of profit rows. Positions are inclusive 1-based row numbers over the
        /// filtered det rows: beginPosition 21 and endPosition 40 return rn 21 to 40. A supplied
        /// time replaces the end of day for an endDate of today or later, as described in
        /// GetParams.
        /// </summary>
        public List<RptVipPolicySupportTradeProfitDTO> QueryProfit(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> parameters = GetParams(conditions, time);
            string defaultSort = GetProfitDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            int start = beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1;
            int range = beginPosition.HasValue && endPosition.HasValue ? endPosition.Value - beginPosition.Value + 1 : -1;

            string orderBySql = defaultSort;

            // A caller sort is used only when every character is a letter, digit or underscore.
            // Example: sort "prof_amt" with asc false gives ORDER BY prof_amt DESC. Without a
            // sort, the default "total_amt desc" is used and no direction is appended.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) orderBySql = sort;

            // ROW_NUMBER numbers rows after the grid filter, and the rn bounds are applied in the
            // outer SELECT, so paging counts filtered rows only. Either bound may be missing: with
            // only beginPosition, every row from that number onward is returned.
            string sqlStr = string.Format(@"set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                            sql,
                            orderBySql,
                            !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "",
                            !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                            beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                            endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");


            // This method goes through the EF Database, which maps result columns by name onto
            // RptVipPolicySupportTradeProfitDTO properties.
            DbContextTransaction tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);

            try
            {
                IEnumerable<RptVipPolicySupportTradeProfitDTO> results = Repository.Database.SqlQuery<RptVipPolicySupportTradeProfitDTO>(sqlStr, parameters.ToArray());
                // ToList runs the deferred SqlQuery now, while the transaction is still open and
                // before Commit.
                List<RptVipPolicySupportTradeProfitDTO> dto = results.ToList<RptVipPolicySupportTradeProfitDTO>();

                tran.Commit();

                return dto;
            }
            catch (Exception ex)
            {
                tran.Rollback();//事务回滚
                throw ex;
            }
            finally
            {
                if (tran != null) tran.Dispose();
            }
        }

        #region --- 查询方法 ---
        /// <summary>
        /// 获取会员类型盈利数据默认排序
        /// </summary>
        /// <returns></returns>
        protected string GetProfitDefaultSort()
        {
            return @"total_amt desc";
        }

        /// <summary>
        /// These aliases repeat det's column names, so the summary row exposes count, total_amt,
        /// prof_amt and num under the same names as the detail rows.
        /// </summary>
        protected string GetProfitSumSqlString()
        {
            return "sum(count) as count,SUM(total_amt) AS total_amt,SUM(prof_amt) AS prof_amt,sum(num) as num";
        }

        /// <summary>
        /// Builds the profit query in two levels. The inner query filters by pwhere and groups each
        /// card's sale lines per card. The outer query filters by swhere and sums those per-card
        /// rows by card_type. Because amtbegin and amtend sit in swhere, they test each card's own
        /// total_amt, not the total of its card type.
        /// </summary>
        private string GetProfitSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // For each sale line, sell_way 'C' adds 0, 'B' is subtracted and any other value is
            // added. Example: a card with one ordinary line of 100 (qty 2, cost 30) and one 'B'
            // line of 20 (qty 1, cost 15) gets total_amt 80 and prof_amt (100-60)-(20-15)=35. Per
            // card, count is 1 and num is the number of distinct flow_no values, so the outer sums
            // give the number of cards and the number of sales per type.
            string sqlTemplate = @"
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

            StringBuilder pwhere = new StringBuilder();
            StringBuilder swhere = new StringBuilder();

            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                swhere.Append(" and isnull(a.total_amt,0) >= @amtbegin");
            }

            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                swhere.Append(" and isnull(a.total_amt,0) <= @amtend");
            }
            // The outer GROUP BY is appended after the amount terms, so swhere is never empty and
            // always ends with the grouping. Any new outer filter must be appended before this
            // line.
            swhere.Append(" group by a.card_type ");
                       
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND z.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND z.oper_date <= @endDate ");
            }

           
          
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND x.vip_start_date >= @jfbegin ");
            }

            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND x.vip_start_date <= @jfend ");
            }


            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                pwhere.Append(@" AND x.vip_sex = @vip_sex ");
            }

            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // Age is the difference in calendar years, truncated to a multiple of ten by
                // ROUND(...,-1,-1). A member born 37 years before the current year counts as 30. A
                // null birthday counts as 0.
                pwhere.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) >= @agebegin ");
            }

            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) <= @ageend ");
            }

            // Operator id "1001" skips every branch and card-type restriction below.
            if (currentOperId != "1001")
            {
                // branch is used both as an IN list and, for trade type "1", in "branch_header = "
                // comparisons, where it must be a single value.
                string branch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                string IsVipManageByOrg = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                // For a "0000" area login, the card_type list from IsVipManageByOrg takes
                // priority. Otherwise the first four characters of the sale branch must be in the
                // granted list, and an empty grant adds 1=2, which returns nothing. A "0000" login
                // without area login gets no restriction from this block.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(IsVipManageByOrg))
                    {
                        pwhere.Append(" and x.card_type in (" + IsVipManageByOrg + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(branch)) pwhere.Append(" AND left(z.branch_no,4) IN(" + branch + ")");
                        else pwhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(IsVipManageByOrg))
                    {
                        pwhere.Append(" and x.card_type in (" + IsVipManageByOrg + ") ");
                    }
                    else
                    {
                        // Trade type "1" admits sales from every branch whose branch_header equals
                        // branch, plus branch itself when its own trade_type is '1'.
                        if (currentBranchTradeType == "1")
                        {
                            
                                pwhere.Append(@" AND z.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branch + " or (trade_type = '1' and branch_no =" + branch + ") )");
                           
                        }
                        else
                        {
                            pwhere.Append(@" AND z.branch_no IN(" + branch + ")");
                        }
                    }
                }
            }

            DataRightType dataRightType;
            string authorizationData;

            // With price-data authorization on, an operator without a grant gets 1=2, which means
            // an empty report. With a grant, Sort rights filter by item_brand and Big rights
            // filter by item_clsno, each using authorizationData as an IN list. Any other
            // DataRightType adds nothing.
            bool usePriceDataAuthorization = this.UsePriceDataAuthorization();

            bool grantFlag = this.CheckDataGrant(currentOperId, out dataRightType, out authorizationData);

            if (usePriceDataAuthorization)
            {
                if (grantFlag)
                {
                    if (dataRightType == DataRightType.Sort)
                    {
                        // When brand_one_level_6bit is "1", the whole brand code is compared.
                        // Otherwise a brand matches when its first two or its first character is
                        // in the list.
                        string value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (value == "1")
                        {
                            pwhere.AppendFormat(" AND (i.item_brand IN({0})) ", authorizationData);
                        }
                        else
                        {
                            pwhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", authorizationData);
                        }

                    }
                    else if (dataRightType == DataRightType.Big)
                    {
                        // Class codes match on their first two or first character, the same prefix
                        // rule used for brands.
                        pwhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", authorizationData);
                    }
                }
                else
                {
                    pwhere.Append(" AND 1=2");
                }
            }
            // The inner GROUP BY closes pwhere, so every inner restriction must be appended before
            // this line; a term added after it would land behind GROUP BY.
            pwhere.Append(" group by t.type_name,x.card_id");
               
            string pwhereSql = pwhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", pwhere.ToString()) : "";
            string swhereSql = swhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", swhere.ToString()) : "";

            string sqlStr = string.Format(sqlTemplate, pwhereSql, swhereSql);

            return sqlStr;
        }


        /// <summary>
        /// Builds the item-level sales query for member cards. Sale lines are joined to member
        /// info, item info and the member card's branch through WHERE terms and summed per item;
        /// the money bounds then test those per-item totals in the outer WHERE. sale_qty subtracts
        /// 'B' quantities and still counts 'C' quantities, while sale_money counts 'C' lines as 0.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlTemplate = @"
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

            StringBuilder pwhere = new StringBuilder();
            StringBuilder swhere = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND a.oper_date <= @endDate ");
            }

            pwhere.Append(" AND c.card_id = a.card_id");//---标识卡必须是会员卡
            // The FROM clause lists the tables comma-separated, so these unconditional terms are
            // its joins, and pwhere is never empty. bd is the branch of the member card, not the
            // branch of the sale.
            pwhere.Append(" AND b.item_no = a.item_no");
            pwhere.Append(" AND bd.branch_no = c.branch_no");


            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Together with GetParams, which appends '%' to the value, each LIKE here is a
                // prefix match: card_no "88" matches "88012".
                pwhere.Append(" AND c.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND c.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND c.branch_no LIKE @vipbranch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND a.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }


            //--- 品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND b.item_brand LIKE @item_brand");
            }


            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND a.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                pwhere.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            // A money bound of "0" is treated as absent, both here and in GetParams.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                swhere.Append(" AND aa.sale_money >=@min_money");
            }

            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                swhere.Append(" AND aa.sale_money <=@max_money");
            }


            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Keeps only sales whose branch has a branch_clsno starting with the given value.
                pwhere.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }

            if (currentOperId != "1001")
            {
                string branch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // With sale_flag true, only cards whose sale_id equals @sale_id are kept, and the
                // card-type and card-branch block is skipped. The sale-branch block further down
                // still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())//限顾客办卡导购
                {
                    pwhere.Append(@" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    string IsVipManageByOrg = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(IsVipManageByOrg))
                        {
                            pwhere.Append(" and c.card_type in (" + IsVipManageByOrg + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(branch)) pwhere.Append(" AND left(c.branch_no,4) IN(" + branch + ")");
                            else pwhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(IsVipManageByOrg))
                        {
                            pwhere.Append(" and c.card_type in (" + IsVipManageByOrg + ") ");
                        }
                        else
                        {
                            if (currentBranchTradeType == "1")
                            {
                                {
                                    // IsVipOnly must be present in conditions on this path,
                                    // because the indexer throws KeyNotFoundException for a
                                    // missing key. The same holds for the sale-branch check below,
                                    // which is reached whenever the operator is not "1001".
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        // With IsVipOnly "0", a card also qualifies when its own
                                        // branch has isviponly '0', in addition to cards issued in
                                        // the header group.
                                        pwhere.Append(@" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branch + " or (trade_type = '1' and branch_no =" + branch + ") ) )");
                                    }
                                    else {
                                        pwhere.Append(@" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branch + " or (trade_type = '1' and branch_no =" + branch + ") )");
                                    }
                                }
                            }
                            else
                            {
                                // Outside trade type "1", IsVipOnly "0" keeps only cards from
                                // isviponly '0' branches with no branch list. Any other value
                                // requires isviponly '1' and a card branch in the granted list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    pwhere.Append(@" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    pwhere.Append(@" AND bd.isviponly='1'");
                                    pwhere.Append(@" AND c.branch_no IN(" + branch + ")");
                                }                                
                            }
                        }
                    }
                }

                // This condition reduces to currentBranchNo != "0000" or an area login. The sale
                // branch is then restricted when vip_otherbranch_qty reads "0" or IsVipOnly is
                // "1", on top of any restriction on the card's branch.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(branch))
                        {
                            // A header branch admits sales from its whole header group; any other
                            // branch uses the granted list, matched on the first four characters
                            // of the sale branch.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                pwhere.Append(@" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branch + " or (trade_type = '1' and branch_no =" + branch + ") )");
                            }
                            else
                            {
                                pwhere.Append(@" AND left(a.branch_no,4) IN(" + branch + ")");
                            }
                        }
                        else pwhere.Append(" AND 1=2");
                    }
                }
            }

            DataRightType dataRightType;
            string authorizationData;

            bool usePriceDataAuthorization = this.UsePriceDataAuthorization();

            bool grantFlag = this.CheckDataGrant(currentOperId, out dataRightType, out authorizationData);

            // Same price-data authorization rules as the profit query, applied here to the item
            // alias b.
            if (usePriceDataAuthorization)
            {
                if (grantFlag)
                {
                    if (dataRightType == DataRightType.Sort)
                    {
                        string value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (value == "1")
                        {
                            pwhere.AppendFormat(" AND (b.item_brand IN({0})) ", authorizationData);
                        }
                        else
                        {
                            pwhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", authorizationData);
                        }

                    }
                    else if (dataRightType == DataRightType.Big)
                    {
                        pwhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", authorizationData);
                    }
                }
                else
                {
                    pwhere.Append(" AND 1=2");
                }
            }

            string pwhereSql = pwhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", pwhere.ToString()) : "";
            string swhereSql = swhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", swhere.ToString()) : "";

            string sqlStr = string.Format(sqlTemplate, pwhereSql, swhereSql);

            return sqlStr;
        }

        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }
        /// <summary>
        /// Creates the parameter values for both builders, using the same presence, non-blank and
        /// non-"0" tests they use, so the names line up. Parameters for terms that a given builder
        /// did not emit are still sent with the command.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? filter = conditions["beginDate"].ToObject<DateTime?>();
                // A blank value never reaches this point. A token that converts to null falls back
                // to a fixed early date, which leaves the lower bound effectively open.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (filter.HasValue) beginDate = filter.Value;
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? filter = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (filter.HasValue)
                {
                    // endDate covers the whole day it names. An earlier day becomes that day at
                    // 23:59:59. Today or a later day becomes time when time is supplied, and
                    // 23:59:59 of that day when it is not.
                    if ((DateTime.Compare(filter.Value, DateTime.Now.Date) >= 0) && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = filter.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                DateTime? ratingDate = conditions["jfbegin"].ToObject<DateTime?>();
                DateTime jfBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (ratingDate.HasValue) jfBeginDate = ratingDate.Value;
                parameters.Add(new SqlParameter("@jfbegin", jfBeginDate));
            }
            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                DateTime? ratingDate = conditions["jfend"].ToObject<DateTime?>();
                DateTime jfEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // As with endDate, the inclusive upper bound for vip_start_date is the end of the
                // given day.
                if (ratingDate.HasValue) jfEndDate = ratingDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                parameters.Add(new SqlParameter("@jfend", jfEndDate));
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@vip_sex", conditions["sex"].ToObject<string>()));
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                // Age and amount bounds are sent as decimal, to be compared with the computed age
                // bucket and with the per-card total_amt.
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
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool?>() == true)
            {
                // An absent sale_id becomes an empty string, so with sale_flag set and no sale_id,
                // the filter matches cards whose sale_id is empty.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }

            // Every LIKE condition gets its trimmed value plus '%', so "A12" is sent as "A12%".
            foreach (string key in new[] { "card_id", "card_no", "card_type", "branch_no", "vipbranch_no", "item_no", "item_clsno", "item_brand", "oper_id", "sale_man", "branch_clsno" })
            {
                if (conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim()))
                    parameters.Add(new SqlParameter("@" + key, conditions[key].ToObject<string>().Trim() + "%"));
            }
            foreach (string key in new[] { "min_money", "max_money" })
            {
                if (conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim()) && conditions[key].ToObject<string>().Trim() != "0")
                    parameters.Add(new SqlParameter("@" + key, conditions[key].ToObject<decimal>()));
            }
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
        #endregion

       
    }
}
