/*
 * Builds and runs the takeout order report: each query batch first executes a stored procedure,
 * then selects from the global temporary table ##item_takeout, joined to item, branch, class,
 * brand, member and, when it exists, refund tables. GetSqlString assembles the filtered SELECT
 * from the request conditions, and GetParams supplies the matching SqlParameter values. Query
 * wraps that SELECT in a ROW_NUMBER paging CTE. CreateReportSum wraps it in a COUNT/SUM aggregate.
 * A separate column controller appends the sale price and amount grid columns only for operators
 * whose price rights include All or Unit.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Rtm;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Report service for takeout orders whose row type is RptTakeOutQueryDTO; the base class calls
    /// the overrides below to get the procedure text, the detail SQL, the sum expressions, the
    /// default sort and the parameters.
    /// </summary>
    public class RptTakeOutQueryAppService : BaseReportAppService<RptTakeOutQueryDTO>
    {
        /// <summary>
        /// Returns one page of detail rows: the procedure call, the detail SELECT as CTE det,
        /// optional grid filter and row-number window are concatenated into one batch and executed
        /// inside a read-uncommitted transaction.
        /// </summary>
        public override List<RptTakeOutQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null, DateTime? time = null)
        {
            string StoredProcedureSql = GetSPSqlString();
            // The procedure takes no parameters here, because GetSPParams always returns an empty
            // list.
            List<SqlParameter> SPSqlParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(StoredProcedureSql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Passing time lets GetParams cap @endDate at that moment when the requested end date
            // is today or later.
            List<SqlParameter> querySqlParams = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();
            string itmprSql = string.Empty;
            // The grid filter text goes through GridFilter.Checked, and its result is appended to
            // the WHERE clause of the ret CTE, so it can refer to any output column alias of det.
            if (conditions.ContainsKey("filter")) itmprSql = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Both offsets are -1 unless begin and end are supplied together; for begin 21 and end
            // 40 this gives offset 21 and count 20.
            int beginRowOffset = (beginPosition.HasValue && endPosition.HasValue) ? beginPosition.Value : -1;
            int rowCount = (beginPosition.HasValue && endPosition.HasValue) ? endPosition.Value - beginPosition.Value + 1 : -1;
            string querySort = defaultSort;
            // A caller's sort replaces the default only if it consists solely of word characters,
            // dots, commas and whitespace, because it is spliced directly into ORDER BY; otherwise
            // the default order_no is used.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\.,\s]+$")) querySort = sort;
            // Batch layout is: procedure call, ARITHABORT ON, det = detail SQL, ret = det numbered
            // by the sort and filtered by the grid filter, then rows whose rn lies in [begin, end]
            // inclusive. ASC/DESC is emitted only when a sort was passed. Each bound is applied
            // independently, so begin 1 and end 20 returns rn 1 through 20, and a missing bound
            // leaves that side open.
            var finalSql = string.Format(@"{0}; set ARITHABORT ON;  WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF "
                , StoredProcedureSql
                , sql
                , querySort
                , !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : ""
                , !string.IsNullOrEmpty(itmprSql) ? string.Format("AND {0}", itmprSql) : ""
                , beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : ""
                , endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                );

            // ReadUncommitted lets the report read rows that other transactions have not yet
            // committed, instead of waiting on their locks.
            using (var transaction =  Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var queryResult = Repository.Database.SqlQuery<RptTakeOutQueryDTO>(finalSql, querySqlParams.ToArray());
                    // SqlQuery is deferred, so ToList is what actually runs the batch; it must
                    // happen before Commit so the rows are read inside the transaction.
                    List<RptTakeOutQueryDTO> retList = queryResult.ToList();
                    transaction.Commit();
                    return retList;
                }
                catch (Exception ex)
                {
                    // On any failure the transaction is rolled back before the exception
                    // propagates to the caller.
                    transaction.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns the total row count and the summed quantity and amount for the same filtered
        /// detail set that Query pages through, plus the time the totals were taken.
        /// </summary>
        public override ReportSumDTO<RptTakeOutQueryDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null)
        {
            ReportSumDTO<RptTakeOutQueryDTO> sumObj = new ReportSumDTO<RptTakeOutQueryDTO>();
            string StoredProcedureSql = GetSPSqlString();
            List<SqlParameter> SPSqlParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(StoredProcedureSql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetSumSqlString();
            string itmprSql = string.Empty;
            if (conditions.ContainsKey("filter")) itmprSql = GridFilter.Checked(conditions["filter"].ToObject<string>());
            // No time is passed, so a supplied end date always becomes 23:59:59 of that day here,
            // while Query may use the current moment instead.
            List<SqlParameter> querySqlParams = GetParams(conditions);

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Same procedure call and det CTE as Query, but selecting COUNT(1) AS total followed
            // by the sum expressions from GetSumSqlString, with the grid filter applied to det.
            // There is no paging and no sort.
            var finalSql = string.Format(@"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}", StoredProcedureSql, sql
            , !string.IsNullOrEmpty(sumSql) ? "," + sumSql : ""
            , !string.IsNullOrEmpty(itmprSql) ? string.Format("AND {0}", itmprSql) : ""
            );

            // Runs through a raw SqlCommand on the context's connection, filling a DataTable so
            // the aggregate columns can be read by name.
            var sqlConn = Repository.Database.Connection as SqlConnection;
            SqlCommand cmd = new SqlCommand(finalSql, sqlConn);
            if (querySqlParams != null && querySqlParams.Count > 0) cmd.Parameters.AddRange(querySqlParams.ToArray());
            DataTable queryDt = new DataTable();
            SqlDataAdapter myAdp1 = new SqlDataAdapter(cmd);
            myAdp1.Fill(queryDt);
            // The aggregate yields one row; total is read from it, its other columns are handed to
            // SyncPropertyValue for the summary row, and the summary row's level is set to 0.
            if (queryDt != null && queryDt.Rows.Count > 0)
            {
                DataRow orderSumRow = queryDt.Rows[0];
                sumObj.total = orderSumRow["total"].TryInt();
                SyncPropertyValue(sumObj.row, orderSumRow);
                sumObj.row.level = 0;
            }
            // The timestamp is set whether or not a row came back, so an empty result still
            // returns total unset with the current time.
            sumObj.time = DateTime.Now;
            return sumObj;
        }

        /// <summary>
        /// 外卖
        /// 存储过程
        /// </summary>
        /// <returns></returns>
        protected override string GetSPSqlString()
        {
            // The trailing semicolon separates the EXEC from the statements that the callers
            // append after it in the same batch.
            string StoredProcedureSql = " Exec pr_rpt_takeout;  ";

            return StoredProcedureSql;
        }

        /// <summary>
        /// The takeout procedure is called with no arguments, so this returns an empty list
        /// regardless of conditions.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time = null, string currentOperId = null, string currentBranchNo = null, bool isAreaLogin = false, string currentAreaNo = null)
        {
            List<SqlParameter> SPSqlParams = new List<SqlParameter>();

            return SPSqlParams;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null)
        {

            //是否退款表判断
            string shifoutuiSql = @"if  exists(select 1 from sysobjects where id = OBJECT_ID('waimai_order_refund') and type = 'U') 
											BEGIN
											 select '1'	
											end
											else 
											select '0'
							";
            List<SqlParameter> querySqlParams1 = new List<SqlParameter>();
            // The probe returns '1' if a user table (type 'U') named waimai_order_refund exists
            // and '0' otherwise; element [0] of this result chooses the template and the
            // order_state predicates below.
            List<string> shifoutui = Repository.Database.SqlQuery<string>(shifoutuiSql, querySqlParams1.ToArray()).ToList();

                // Template used when the refund table exists: any order with a matching refund row
                // is labelled as refunded ahead of the ch_state mapping. States 1 and 9 share one
                // label, and so do states 4 and 5. Rows with no matching item get the fallback
                // item name, and sale_amt is quantity times price. The {0} placeholder receives
                // the WHERE clause.
                string sqlCommand = @"
                            select orderno as order_no,ch_billno as bill_no,ch_state as state,
						    CASE WHEN re.OrderId  IS not NULL THEN '已退款'
							ELSE 
                            (case q.ch_state when '0' then '新订单' 
                                            when '1' then '待结算' 
                                            when '9' then '待结算' 
                                            when '2' then '已结算'
                                            when '4' then '已取消'
                                            when '5' then '已取消' END) end
							as stateDesc,
                            q.ch_branchno as branch_no,contact,q.mobile,ch_dishno as item_no,num_num as sale_qty,isnull(num_price,0) as sale_price,sale_amt = (num_num * num_price),dt_operdate as oper_date,vch_operID as oper_id,
                            diningtime as send_date,ch_memberno as card_id,vch_address as address,
                            case when isnull(back_reason,'') = 'invalid' then '订单已无效' else back_reason end back_reason,
                            vch_memo,ch_payflag as payflag,
                            case when ch_payflag = '1' then '是' else '否' end as payflagDesc,ch_paymode as pay_mode,ch_payno as payno,
                            q.note,
                            isnull(i.item_name,'其他费用') item_name,b.branch_name,i.item_clsno,c.item_clsname,i.item_brand,bd.item_brandname,v.vip_name,v.card_no
                            from ##item_takeout q
                                 left join t_bd_item_info i on q.ch_dishno = i.item_no
                                 inner join  t_bd_branch_info b on q.ch_branchno = b.branch_no
                                 left join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                 left join t_bd_item_brand bd on i.item_brand = bd.item_brand
                                 left join t_rm_vip_info v on v.card_id = q.ch_memberno
								 left join waimai_order_refund re ON q.orderno=re.OrderId
                           {0}
                           ";
            if (shifoutui[0] == "0")
            {
                // Same columns without the refund join, so stateDesc comes only from ch_state; the
                // two templates must keep identical output columns because the DTO, sort and sums
                // depend on them.
                sqlCommand = @"
                            select orderno as order_no,ch_billno as bill_no,ch_state as state,						    
                            (case q.ch_state when '0' then '新订单' 
                                            when '1' then '待结算' 
                                            when '9' then '待结算' 
                                            when '2' then '已结算'
                                            when '4' then '已取消'
                                            when '5' then '已取消' END) 
							as stateDesc,
                            q.ch_branchno as branch_no,contact,q.mobile,ch_dishno as item_no,num_num as sale_qty,isnull(num_price,0) as sale_price,sale_amt = (num_num * num_price),dt_operdate as oper_date,vch_operID as oper_id,
                            diningtime as send_date,ch_memberno as card_id,vch_address as address,
                            case when isnull(back_reason,'') = 'invalid' then '订单已无效' else back_reason end back_reason,
                            vch_memo,ch_payflag as payflag,
                            case when ch_payflag = '1' then '是' else '否' end as payflagDesc,ch_paymode as pay_mode,ch_payno as payno,
                            q.note,
                            isnull(i.item_name,'其他费用') item_name,b.branch_name,i.item_clsno,c.item_clsname,i.item_brand,bd.item_brandname,v.vip_name,v.card_no
                            from ##item_takeout q
                                 left join t_bd_item_info i on q.ch_dishno = i.item_no
                                 inner join  t_bd_branch_info b on q.ch_branchno = b.branch_no
                                 left join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                 left join t_bd_item_brand bd on i.item_brand = bd.item_brand
                                 left join t_rm_vip_info v on v.card_id = q.ch_memberno								
                           {0}
                           ";
            }
            StringBuilder sqlParams = new StringBuilder();

            // The date bounds compare against dt_operdate; GetParams always supplies both
            // @beginDate and @endDate, so these predicates only need to be added when a date was
            // given.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlParams.Append(" AND q.dt_operdate >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlParams.Append(" AND q.dt_operdate <= @endDate ");
            }
            // Each text filter is a LIKE against a parameter that GetParams suffixes with %, so it
            // matches by prefix; a branch_no of 01 also matches 010 and 0123.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Append(" AND b.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Append(" AND i.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlParams.Append(" AND q.orderno like @sheet_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Append(" AND i.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Append(" AND v.card_no like @card_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Append(" AND i.item_no like @item_no");
            }
            // order_state selects state groups: 0, 1 (states 1 or 9), 2, and 4|5 (states 4 or 5).
            // When the refund table exists, each group also excludes refunded orders, matching the
            // refunded-first label. Any other value adds no state predicate.
            if (conditions.ContainsKey("order_state") && !string.IsNullOrEmpty(conditions["order_state"].ToObject<string>().Trim()))
            {
                if (conditions["order_state"].ToObject<string>().Trim() == "0")
                {
                    if (shifoutui[0] == "1")
                    {
                        sqlParams.Append(" AND (q.ch_state like '0' ) and re.OrderId  IS  NULL ");
                    }
                    else
                    {
                        sqlParams.Append(" AND (q.ch_state like '0' )  ");
                    }
                }
                else if (conditions["order_state"].ToObject<string>().Trim() == "1")
                {
                    if (shifoutui[0] == "1")
                    {
                        sqlParams.Append(" AND (q.ch_state like '1' or q.ch_state like '9') and re.OrderId  IS  NULL ");
                    }
                    else
                    {
                        sqlParams.Append(" AND (q.ch_state like '1' or q.ch_state like '9')  ");
                    }
                }
                else if (conditions["order_state"].ToObject<string>().Trim() == "2")
                {
                    if (shifoutui[0] == "1")
                    {
                        sqlParams.Append(" AND (q.ch_state like '2' ) and re.OrderId  IS  NULL ");
                    }
                    else
                    {
                        sqlParams.Append(" AND (q.ch_state like '2' )  ");
                    }
                }
                else if (conditions["order_state"].ToObject<string>().Trim() == "4|5")
                {
                    if (shifoutui[0] == "1")
                    {
                        sqlParams.Append(" AND (q.ch_state like '4' or q.ch_state like '5')  and re.OrderId  IS  NULL ");
                    }
                    else
                    {
                        sqlParams.Append(" AND (q.ch_state like '4' or q.ch_state like '5')  ");
                    }
                }
                else if(conditions["order_state"].ToObject<string>().Trim() == "10")
                {
                    if (shifoutui[0] == "1")
                    {
                        sqlParams.Append("  and re.OrderId  IS not NULL ");
                    }
                    else
                    {
                        sqlParams.Append("  and 1=0 ");
                    }
                }
            }
            // range 0 keeps only rows whose dish code matched an item record, dropping rows that
            // would show the fallback item name; any other range value leaves the rows unfiltered.
            if (conditions.ContainsKey("range") && !string.IsNullOrEmpty(conditions["range"].ToObject<string>().Trim()))
            {
                if (conditions["range"].ToObject<string>().Trim() == "0")
                {
                    sqlParams.Append(" AND isnull(i.item_no,'')<>''  ");
                }
            }
            #region  门店权限

            // The grant helpers receive the table aliases used in the template (b for branch, i
            // for item) and return SQL fragments that are appended after the user filters.
            var grantBranchSql = GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlParams.Append(grantBranchSql);
            var grantClsSql = GrantByClass("i", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlParams.Append(grantClsSql);
            var grantBrandSql = GrantByBrand("i", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlParams.Append(grantBrandSql);
            #endregion
            // WHERE 1=1 is prepended only when some predicate was collected, so each fragment can
            // start with AND; with none, the placeholder becomes empty.
            string sqlParamsStr = (sqlParams.Length > 0) ? string.Format(" WHERE 1=1 {0}", sqlParams.ToString()) : "";

            string retSql = string.Format(sqlCommand, sqlParamsStr);

            return retSql;
        }

        /// <summary>
        /// The aliases repeat the detail column names, so the summary row carries sale_qty and
        /// sale_amt under the same names as the grid columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt";
        }


        /// <summary>
        /// order_no is the output alias of orderno, so the default sort works inside the ret CTE
        /// built over det.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "order_no";
        }
        /// <summary>
        /// 外卖报表的参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {

            List<SqlParameter> querySqlParams = new List<SqlParameter>();
            // Both date parameters are always added. When no date is supplied, they default to
            // 1900-01-01 and 9999-01-01.
            DateTime minBeginDate = new DateTime(1900, 01, 01, 00, 00, 00);
            DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null) minBeginDate = beginDate.Value;
            }
            querySqlParams.Add(new SqlParameter("@beginDate", minBeginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var tmpEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpEndDate != null)
                {
                    var openDate = tmpEndDate.Value;
                    // An end date of today or later is replaced by the caller's time when one is
                    // given; otherwise the end is moved to 23:59:59 of that day, so a date-only
                    // value still covers the whole day.
                    if (DateTime.Compare(openDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = tmpEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            querySqlParams.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                querySqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                querySqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                var sheet_no = conditions["sheet_no"].ToObject<string>().Trim();
                // Hyphens are removed from the order number before matching, so input A-01-2
                // becomes the pattern A012%.
                if (sheet_no.Contains('-'))
                {
                    sheet_no = sheet_no.Replace("-", "");
                }
                querySqlParams.Add(new SqlParameter("@sheet_no", sheet_no + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                querySqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                querySqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                querySqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_state") && !string.IsNullOrEmpty(conditions["order_state"].ToObject<string>().Trim()))
            {
                var orderState = conditions["order_state"].ToObject<string>().Trim();
                // The order state is also added as @order_state, while the SQL built in
                // GetSqlString writes the state values as literals.
                querySqlParams.Add(new SqlParameter("@order_state", orderState));
            }

            return querySqlParams;

        }

    }

    /// <summary>
    /// Grid column controller for the takeout report: it applies the base column handling and then
    /// appends the price-sensitive columns when the operator's price rights allow.
    /// </summary>
    public class RptTakeOutQueryColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Base handling runs first on the operator's column list, and the two money columns are
        /// then appended after it.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var grantService = new Domain.Admin.Implement.OperGrantService();
            // Sale price column definition for the RptTakeOutQuery grid, with orderIndex 9 placing
            // it just before the amount column.
            t_sys_grid_column_setting priceCtrlCol = new t_sys_grid_column_setting()
            {
                flag = "RptTakeOutQuery",
                field = "sale_price",
                title = "售价",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            // Sale amount column definition, orderIndex 10; its field name matches the sale_amt
            // alias produced by the detail SQL and sums.
            t_sys_grid_column_setting amtCtrlCol = new t_sys_grid_column_setting()
            {
                flag = "RptTakeOutQuery",
                field = "sale_amt",
                title = "销售金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            //价格权限
            var priceGrantTypeList = grantService.GetPriceRights(operId);
            // Operators with All or with Unit price rights both receive both columns; operators
            // with neither right do not get these columns added by this method.
            if (priceGrantTypeList.Contains(PriceGrantType.All))
            {
                cols.Add(priceCtrlCol);
                cols.Add(amtCtrlCol);
            }
            else if (priceGrantTypeList.Contains(PriceGrantType.Unit))
            {
                cols.Add(priceCtrlCol);
                cols.Add(amtCtrlCol);
            }
        }
    }
}
