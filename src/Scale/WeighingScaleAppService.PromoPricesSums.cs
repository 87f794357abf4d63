/*
 * Reads promotion prices for a branch and item from plan and DM sheet tables with raw SQL, and
 * builds count totals and paged rows for the weighing-scale grids. The total and paging paths
 * share one shape: a SQL body from GetSqlString or GetSqlItemString becomes a CTE named det, the
 * grid filter string is appended as an AND clause, and the query runs under read-uncommitted
 * isolation. CreateReportSum chooses between the inline count in QuerySum and a stored-procedure
 * variant, and both copy the first result row into the sum DTO through SyncPropertyValue. LoadData
 * uses the same det body but numbers rows with ROW_NUMBER to cut out one page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Data;
using Quartz;
using EVMETOR.ESHOP5.Domain.Core;
using System.Reflection;

namespace EVMETOR.ESHOP5.Application.Scale
{
    public partial class WeighingScaleAppService
    {

        /// <summary>
        /// 获取促销价额
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public decimal GetPSPrice(string branchNo, string itemNo)
        {
            // The item's category code is read first because the category-discount branch of the
            // promotion query matches plans on it; an unknown item gives null, which is sent on as
            // an empty string.
            string sql = "select item_clsno from t_bd_item_info where item_no=@itemNo ";
            string item_clsno= Repository.Database.SqlQuery<string>(sql.Trim().ToString(), new SqlParameter("@itemNo", itemNo ?? "")).FirstOrDefault();
            // Only the first four characters of the branch code go into @branchNo, so branch
            // prices and plan branches are matched under that prefix, e.g. "0001A" becomes "0001".
            // A code shorter than four characters throws ArgumentOutOfRangeException, and a null
            // code throws NullReferenceException.
            string branchPrefix = branchNo.Substring(0, 4);
            // The query below takes the lowest value across its five union branches; when every
            // branch yields null, the outer isnull falls back to the item's branch sale price,
            // which exists only for status '1' or '0' and sale_flag other than '2'.
            string sqlDi = "";
            // Each branch keeps approved, non-stopped plans inside their date window, for all
            // members, and for today's weekday: the weekday expression gives Monday 1 through
            // Sunday 7 whatever DATEFIRST is set to, and that position of the week string must be
            // '1'. The PS branch takes its R-row value as the price itself, while the DD branches
            // multiply the branch sale price by the R1 value, e.g. 10.00 × 0.8 = 8.00. The
            // whole-store DD branch alone has no plan-branch join.
            sqlDi = @"select isnull(min(a.rule_val),(
                    select cast(t_pc_branch_price.sale_price as real)
                    from t_bd_item_info left join t_pc_branch_price 
                    on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branchNo )
                    where 
                        t_bd_item_info.status in ('1','0') and 
                        t_bd_item_info.sale_flag<>'2' and 
                        rtrim(t_bd_item_info.item_no)=@itemNo   
                )) as rule_val
                                from
                                (
	                                ------------针对具体商品
	                                select min( b.rule_val) as rule_val  from 
	                                ( 
		                                select  t_rm_plan_detail.* 
		                                from t_rm_plan_master, t_rm_plan_detail 
		                                where rule_no = 'PS' and approve_flag = '1' and begin_date <= GETDATE() and  end_date >= GETDATE()
						                                and ((Datepart(weekday, getdate() + @@DateFirst - 1)>0 and SUBSTRING([week] , Datepart(weekday, getdate() + @@DateFirst - 1),1) = '1') 
						                                OR (Datepart(weekday, getdate() + @@DateFirst - 1)='0' and SUBSTRING([week], 7, 1) = '1')) 		
		                                and (vip_type like '%ALL%' or vip_type is null or vip_type = '无')
		                                and t_rm_plan_master.plan_no = t_rm_plan_detail.plan_no 
		                                and t_rm_plan_detail.rule_para like 'ITEM%' and rule_val =@itemNo
                                        and t_rm_plan_detail.stop_flag<>'1' 
	                                ) a left join t_rm_plan_detail b on (b.plan_no = a.plan_no and a.row_id = b.row_id and  b.rule_para like 'R%')
                                    inner join t_rm_plan_branch d on a.plan_no = d.plan_no and d.branch_no=@branchNo

	                                union

	                                ------------折扣 全场
	                                select MIN(b.sale_price*a.rule_val) as rule_val
	                                from
	                                (
		                                select  t_rm_plan_detail.* 
		                                from t_rm_plan_master, t_rm_plan_detail 
		                                where rule_no = 'DD' AND range_flag='A' and approve_flag = '1' and begin_date <= GETDATE() and  end_date >= GETDATE()
						                                and ((Datepart(weekday, getdate() + @@DateFirst - 1)>0 and SUBSTRING([week] , Datepart(weekday, getdate() + @@DateFirst - 1),1) = '1') 
						                                OR (Datepart(weekday, getdate() + @@DateFirst - 1)='0' and SUBSTRING([week], 7, 1) = '1')) 	 	
		                                and (vip_type like '%ALL%' or vip_type is null or vip_type = '无')
		                                and t_rm_plan_master.plan_no = t_rm_plan_detail.plan_no 
                                        and t_rm_plan_detail.stop_flag<>'1' 
		                                and t_rm_plan_detail.rule_para = 'R1'
	                                ) a
	                                left outer join t_pc_branch_price b on 1=1 and b.item_no=@itemNo and b.branch_no=@branchNo

	                                union

	                                ------------折扣 类别
	                                select MIN(b.sale_price*c.rule_val) as rule_val
	                                from
	                                (
		                                select  t_rm_plan_detail.* 
		                                from t_rm_plan_master, t_rm_plan_detail
		                                where rule_no = 'DD' AND range_flag='C' and approve_flag = '1' and begin_date <= GETDATE() and  end_date >= GETDATE()
						                                and ((Datepart(weekday, getdate() + @@DateFirst - 1)>0 and SUBSTRING([week] , Datepart(weekday, getdate() + @@DateFirst - 1),1) = '1') 
						                                OR (Datepart(weekday, getdate() + @@DateFirst - 1)='0' and SUBSTRING([week], 7, 1) = '1')) 		
		                                and (vip_type like '%ALL%' or vip_type is null or vip_type = '无')
		                                and t_rm_plan_master.plan_no = t_rm_plan_detail.plan_no
		                                and t_rm_plan_detail.rule_val in (@itemClsno)
                                        and t_rm_plan_detail.stop_flag<>'1' 
	                                ) a
	                                left outer join t_pc_branch_price b on 1=1 and b.item_no=@itemNo and b.branch_no=@branchNo
	                                inner join t_rm_plan_detail c on a.plan_no=c.plan_no and a.row_id=c.row_id and c.rule_para='R1'
                                    inner join t_rm_plan_branch d on a.plan_no=d.plan_no and d.branch_no=@branchNo

	                                union

	                                --------折扣 品牌
	                                select MIN(b.sale_price*c.rule_val) as rule_val
	                                from
	                                (
		                                select  t_rm_plan_detail.* 
		                                from t_rm_plan_master, t_rm_plan_detail
		                                where rule_no = 'DD' AND range_flag='B' and approve_flag = '1' and begin_date <= GETDATE() and  end_date >= GETDATE()
						                                and ((Datepart(weekday, getdate() + @@DateFirst - 1)>0 and SUBSTRING([week] , Datepart(weekday, getdate() + @@DateFirst - 1),1) = '1') 
						                                OR (Datepart(weekday, getdate() + @@DateFirst - 1)='0' and SUBSTRING([week], 7, 1) = '1')) 		
		                                and (vip_type like '%ALL%' or vip_type is null or vip_type = '无')
		                                and t_rm_plan_master.plan_no = t_rm_plan_detail.plan_no
		                                and t_rm_plan_detail.rule_val=(select item_brand from t_bd_item_info where item_no=@itemNo)
                                        and t_rm_plan_detail.stop_flag<>'1' 
	                                ) a
	                                left outer join t_pc_branch_price b on 1=1 and b.item_no=@itemNo and b.branch_no=@branchNo
	                                inner join t_rm_plan_detail c on a.plan_no=c.plan_no and a.row_id=c.row_id and c.rule_para='R1'
                                    inner join t_rm_plan_branch d on a.plan_no=d.plan_no and d.branch_no=@branchNo

	                                union

                                    --------折扣 商品
	                                select MIN(b.sale_price*c.rule_val) as rule_val
	                                from
	                                (
		                                select  t_rm_plan_detail.* 
		                                from t_rm_plan_master, t_rm_plan_detail
		                                where rule_no = 'DD' AND range_flag='I' and approve_flag = '1' and begin_date <= GETDATE() and  end_date >= GETDATE()
						                                and ((Datepart(weekday, getdate() + @@DateFirst - 1)>0 and SUBSTRING([week] , Datepart(weekday, getdate() + @@DateFirst - 1),1) = '1') 
						                                OR (Datepart(weekday, getdate() + @@DateFirst - 1)='0' and SUBSTRING([week], 7, 1) = '1')) 	
		                                and (vip_type like '%ALL%' or vip_type is null or vip_type = '无')
		                                and t_rm_plan_master.plan_no = t_rm_plan_detail.plan_no
		                                and t_rm_plan_detail.rule_val=@itemNo
                                        and t_rm_plan_detail.stop_flag<>'1' 
	                                ) a
	                                left outer join t_pc_branch_price b on 1=1 and b.item_no=@itemNo and b.branch_no=@branchNo
	                                inner join t_rm_plan_detail c on a.plan_no=c.plan_no and a.row_id=c.row_id and c.rule_para='R1'
                                    inner join t_rm_plan_branch d on a.plan_no=d.plan_no and d.branch_no=@branchNo
                                ) a";
            // @branchNo carries the four-character prefix, not the full code, and @itemClsno fills
            // "in (@itemClsno)" as a single value, so the category branch is an equality match on
            // the item's own category.
            Nullable<decimal> list0 = Repository.Database.SqlQuery<Nullable<decimal>>(sqlDi.Trim().ToString(),
                new SqlParameter("@branchNo", branchPrefix),
                new SqlParameter("@itemNo", itemNo ?? ""),
                new SqlParameter("@itemClsno", item_clsno ?? "")).FirstOrDefault();
            // A null result, meaning no promotion and no branch price row, is handed to TryDec for
            // conversion.
            return list0.TryDec();
        }
        /// <summary>
        /// 获取dm促销
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public decimal GetDMPrice(string branchNo, string itemNo)
        {
            // DM price: the lowest special sale price among approved DM sheets inside their date
            // window and open to all members, whose branch list holds 'ALL' or a code with the
            // same first four characters as branchNo.
            string sql = "";
            // Unlike GetPSPrice, the four-character cut happens in SQL with left(), so a short or
            // null branch code does not throw here; null is sent as an empty string and can then
            // match only 'ALL' rows or empty branch codes. The inner list is joined back to
            // t_dm_sheet_detail on sheet and item, so every detail row of a matching sheet for
            // that item counts toward the minimum, which is converted to numeric(16,4).
            sql= @"         select min(convert(numeric(16,4),detail.spec_saleprice))
                                from 
                                (select a.sheet_no ,a.item_no from t_dm_sheet_detail a,
                                t_dm_sheet_master b,t_dm_sheet_branch c
                                where b.trans_no='DM' and 
                                b.approve_flag ='1'  and (b.vip_type like '%ALL%' or b.vip_type is null or b.vip_type = '无')  and
                                b.start_date <= GETDATE() and  b.end_date >= GETDATE() and 
                                a.sheet_no = b.sheet_no and
                                b.sheet_no = c.sheet_no and
                                (left(c.branch_no,4) = left(@branchNo,4) or c.branch_no ='ALL') and 
                                a.item_no = @itemNo) as list,
                                t_dm_sheet_detail detail
                                where list.sheet_no = detail.sheet_no  and list.item_no = detail.item_no ";
            // The aggregate returns one row, holding null when no sheet matches.
            Nullable<decimal> list = Repository.Database.SqlQuery<Nullable<decimal>>(sql.Trim().ToString(),
                new SqlParameter("@branchNo", branchNo ?? ""),
                new SqlParameter("@itemNo", itemNo ?? "")).FirstOrDefault();
            // As in GetPSPrice, a null minimum is handed to TryDec.
            return list.TryDec();
        }

        /// <summary>
        /// 获取dm促销价格
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<DMPriceModel> GetDMPriceList(string branchNo)
        {
            string sql = "";
            // Returns DM prices for all items at once under the same sheet, date, member and
            // branch-prefix rules as GetDMPrice. An item appears once per matching detail row, and
            // ordering by item then ascending price puts each item's lowest price first, so a
            // caller that takes the first row per item gets its lowest DM price.
            sql= @"         select a.item_no,a.spec_saleprice from t_dm_sheet_detail a,
                                t_dm_sheet_master b,t_dm_sheet_branch c
                                where b.trans_no='DM' and 
                                b.approve_flag ='1'  and (b.vip_type like '%ALL%' or b.vip_type is null or b.vip_type = '无') and
                                b.start_date <= GETDATE() and  b.end_date >= GETDATE() and 
                                a.sheet_no = b.sheet_no and
                                b.sheet_no = c.sheet_no and
                                (left(c.branch_no,4) = left(@branchNo,4) or c.branch_no ='ALL')
                                order by item_no,spec_saleprice asc ";
            // Result columns map by name onto DMPriceModel; a sheet set with no matching rows
            // gives an empty list.
            List<DMPriceModel> list = Repository.Database.SqlQuery<DMPriceModel>(sql.Trim().ToString(), new SqlParameter("@branchNo", branchNo ?? "")).ToList();
            return list;
        }

        /// <summary>
        /// 获取明细查询的查询参数
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="pageIndex">页码（从1开始）</param>
        /// <param name="pageSize">分页大小，若为null则全量查询</param>
        /// <param name="total"></param>
        protected virtual IQueryable<t_pc_price_flow_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, out int total)
        {
            List<t_pc_price_flow_detail> collection = new List<t_pc_price_flow_detail>();
            // The only filter is the sheet number; rows are ordered by flow_id and paged through
            // Repository.Query, which also sets total.
            var filterFields = new List<Expression<Func<t_pc_price_flow_detail, bool>>> { d => d.sheet_no == sheetNo };
            var queryableFlow = this.Repository.Query<t_pc_price_flow_detail, decimal?>(filterFields, d => d.flow_id, true, pageIndex, pageSize, out total);
            return queryableFlow;
        }

        #region 报表求和
        ///<summary><![CDATA[
        /// 创建报表求和。
        /// conditions为查询条件，已封装为键值对，具体请参考前台search_wrapper对象。如果存在其他参数，
        /// 可以自行添加。
        /// currentBranchNo表示当前操作员所属网点。
        /// currentOperId表示当前操作员编码
        /// isAreaLogin为是否是区域证登录
        /// currentAreaNo为区域证当前选择区域
        ///]]></summary>
        /// <param name="conditions">查询参数条件集合</param>
        /// <returns>返回报表求和对象</returns>
        public virtual ReportSumDTO<WeighingScaleGridDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<WeighingScaleGridDTO> result = new ReportSumDTO<WeighingScaleGridDTO>();

            // The stored-procedure path runs only when the key exists and its token converts to
            // true; a missing key or false uses the inline count, and a token that cannot convert
            // to bool makes ToObject throw.
            if (conditions.ContainsKey("IsQueryByProc") && conditions["IsQueryByProc"].ToObject<bool>()) //存储过程查询
            {
                return CreateReportSumProc(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            }
            else
            {
                // Here the time is stamped before the query runs; the procedure path stamps it
                // after commit.
                result.time = DateTime.Now;
                DataTable query = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, result.time);

                //默认规则：所有数值型字段求和
                if (query != null && query.Rows.Count > 0)
                {
                    // Only the first row is read: total through TryInt, then each DTO property
                    // whose name matches a column. Level 0 marks this row as the grand total. With
                    // an empty table the result keeps only its time.
                    DataRow sum = query.Rows[0];
                    result.total = sum["total"].TryInt();
                    SyncPropertyValue(result.row, sum);
                    result.row.level = 0; //默认为0，合计
                }

                return result;
            }
        }

        /// <summary>
        /// Same steps as the inline path of CreateReportSum but for the item grid: the SQL body and
        /// parameters come from GetSqlItemString and GetItemParams, and there is no
        /// stored-procedure branch.
        /// </summary>
        public virtual ReportSumDTO<ScaleItemInfoDTO> CreateItemSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<ScaleItemInfoDTO> result = new ReportSumDTO<ScaleItemInfoDTO>();

            result.time = DateTime.Now;
            DataTable query = QueryItemSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, result.time);

            //默认规则：所有数值型字段求和
            if (query != null && query.Rows.Count > 0)
            {
                DataRow sum = query.Rows[0];
                result.total = sum["total"].TryInt();
                SyncPropertyValue(result.row, sum);
                result.row.level = 0; //默认为0，合计
            }

            return result;
        }

        /// <summary>
        /// 查询sum
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private DataTable QueryItemSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sqlstr = GetSqlItemString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // sumColumn stays empty, so the statement selects only COUNT(1) AS total and no summed
            // columns.
            string sumColumn = "";
            string filter = string.Empty;
            // The filter passes through GridFilter.Checked and is then written into the SQL text
            // rather than bound as a parameter.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            List<SqlParameter> paramter = GetItemParams(conditions);


            // An empty body throws ArgumentNullException before any connection is opened.
            if (string.IsNullOrEmpty(sqlstr)) { throw new System.ArgumentNullException("sql查询语句", Message.ArgNull); }
            // Example: body "select item_no from t" with filter "item_no='1'" gives "WITH det
            // AS(select item_no from t) SELECT COUNT(1) AS total FROM det WHERE 1=1 AND
            // item_no='1'", wrapped in set ARITHABORT ON and OFF. WHERE 1=1 lets the AND clause be
            // added or dropped without changing the rest.
            string sql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ", sqlstr, !string.IsNullOrEmpty(sumColumn) ? "," + sumColumn : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            // A new SqlConnection is built from the repository's connection string, so this count
            // runs on its own connection rather than the repository's; the using block below
            // disposes it.
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            // Read-uncommitted isolation lets the count read without waiting on shared locks, and
            // it may include rows other transactions have not committed.
            using (conn)
            using (SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var command = new SqlCommand(sql, conn, trans);
                    // Counts over large sets get 360 seconds before the command times out.
                    command.CommandTimeout = 360;
                    command.Parameters.AddRange(paramter.ToArray());
                    DataTable dt = new DataTable();
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(dt);
                    // Nothing is written; the commit only closes the read transaction after Fill
                    // has loaded the table.
                    trans.Commit();
                    return dt;
                }
                catch (Exception e)
                {
                    // On failure the transaction is rolled back and the exception rethrown; the
                    // using blocks then dispose the transaction and connection.
                    trans.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// 查询sum
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Same steps as QueryItemSum, but the body comes from GetSqlString and the parameters
            // from GetParams; a change to the wrapping SQL or connection handling in one usually
            // belongs in the other as well.
            string sqlstr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumColumn = "";
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            List<SqlParameter> paramter = GetParams(conditions);


            if (string.IsNullOrEmpty(sqlstr)) { throw new System.ArgumentNullException("sql查询语句", Message.ArgNull); }
            // Same det count shape as QueryItemSum: only COUNT(1) AS total, with the checked
            // filter appended after WHERE 1=1.
            string sql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ", sqlstr, !string.IsNullOrEmpty(sumColumn) ? "," + sumColumn : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            using (conn)
            using (SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var command = new SqlCommand(sql, conn, trans);
                    command.CommandTimeout = 360;
                    command.Parameters.AddRange(paramter.ToArray());
                    DataTable dt = new DataTable();
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(dt);
                    trans.Commit();
                    return dt;
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// 采用存储过程生成报表求和。
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public virtual ReportSumDTO<WeighingScaleGridDTO> CreateReportSumProc(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<WeighingScaleGridDTO> result = new ReportSumDTO<WeighingScaleGridDTO>();

            // A derived class must override GetSPSqlString; the base returns an empty string,
            // which makes this method throw below.
            string spSql = GetSPSqlString();
            // GetSPParams must also be overridden to return a list, since the page bounds and sum
            // flag are appended to it; time is passed as null.
            List<SqlParameter> paramter = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSql)) { throw new System.ArgumentNullException("没有存储过程", Message.ArgNull); }
            // Page bounds go as database null and @sumFlag as 1, and the whole list is bound to
            // the single batch built below.
            paramter.Add(new SqlParameter("@beginPosition", System.DBNull.Value));
            paramter.Add(new SqlParameter("@endPosition", System.DBNull.Value));
            paramter.Add(new SqlParameter("@sumFlag", 1));

            string sqlstr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumColumn = "";
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlstr)) { throw new System.ArgumentNullException("sql查询语句", Message.ArgNull); }

            // spSql and the det count run as one batch on one command and one transaction; unlike
            // QuerySum there is no ARITHABORT wrapping.
            string sql = string.Format(@"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}", spSql, sqlstr, !string.IsNullOrEmpty(sumColumn) ? "," + sumColumn : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                var command = new SqlCommand(sql, conn, trans);
                // The procedure path gets 600 seconds, longer than the inline count.
                command.CommandTimeout = 600;
                command.Parameters.AddRange(paramter.ToArray());
                DataTable result1 = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter(command);
                da.Fill(result1);
                if (result1 != null && result1.Rows.Count > 0)
                {
                    DataRow sum = result1.Rows[0];
                    result.total = sum["total"].TryInt();
                    SyncPropertyValue(result.row, sum);
                    result.row.level = 0; //默认为0，合计
                }
                trans.Commit();
                // The time is stamped only after the commit succeeds.
                result.time = DateTime.Now;
                return result;
            }
            catch (Exception e)
            {
                trans.Rollback();
                throw e;
            }
            finally
            {
                // Transaction and connection are disposed in finally here, since this method does
                // not wrap them in using blocks.
                if (trans != null)
                    trans.Dispose();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 获取存储过程的sql，用createsumbyproc的查询，前台需要传入isqueryproc=true
        /// </summary>
        /// <returns></returns>
        protected virtual string GetSPSqlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// 根据查询条件拼接存储过程参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected virtual List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            return null;
        }

        /// <summary>
        /// 属性同步、根据source的列名字典匹配相关属性名字，同步获取名字对应的属性值
        /// source不能为null
        /// </summary>
        /// <param name="target"></param>
        /// <param name="source"></param>
        protected void SyncPropertyValue(object target, DataRow source)
        {
            //利用属性比数据库列多这个特性
            PropertyInfo[] properties = target.GetType().GetProperties();
            // Property names are matched against column names, and only properties that have a
            // column receive a value; extra properties keep what they held.
            foreach (var property in properties)
            {
                if (source.Table.Columns.Contains(property.Name))
                {
                    object val = source[property.Name];
                    // Database nulls are skipped, so the property keeps its previous value instead
                    // of being cleared.
                    if (val == System.DBNull.Value) continue;
                    // SetValue does not convert types: the column's value must already fit the
                    // property, e.g. an Int32 column cannot be set into a decimal? property and
                    // throws ArgumentException.
                    property.SetValue(target, val);
                }
            }
        }
        #endregion

        /// <summary>
        /// LoadData orders by this column when no sort is given or the given one is rejected.
        /// </summary>
        protected string GetDefaultSort()
        {
            return "oper_date";
        }

        protected string GetDefaultSorts()
        {
            return "branch_no";
        }

        /// <summary>
        /// 加载数据、入口函数。
        /// 更多代码参考BranchAppService或者ItemCardAppService
        /// </summary>
        /// <param name="beginPosition"></param>
        /// <param name="endPosition"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public virtual List<WeighingScaleListDTO> LoadData(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlstr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> paramter = GetParams(conditions);
            //默认排序
            string sordColumn = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlstr)) { throw new System.ArgumentNullException("sql查询语句", Message.ArgNull); }

            int begin = beginPosition != null && endPosition != null ? beginPosition.Value : -1;
            int length = beginPosition != null && endPosition != null ? endPosition.Value - beginPosition.Value + 1 : -1;

            string orderColumn = sordColumn;
            // A sort name is accepted only if every character is a letter, digit or underscore,
            // since it is written into the ORDER BY text: "sale_price" passes, while "price desc"
            // fails on the space and falls back to oper_date.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) orderColumn = sort;

            // Rows are numbered in descending order of the chosen column after the filter, and
            // both bounds are inclusive: begin 21 and end 40 return rn 21 to 40, twenty rows. Each
            // bound applies on its own when the other is null, and with both null every row comes
            // back.
            string sql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF "
                   , sqlstr, orderColumn, "DESC", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "", beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "", endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
            // This transaction is begun on the repository's own Database, so the SqlQuery below
            // runs inside it.
            var trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                var source = Repository.Database.SqlQuery<WeighingScaleListDTO>(sql, paramter.ToArray());
                // ToList runs the query while the transaction is still open, before the commit.
                List<WeighingScaleListDTO> list = source.ToList();
                trans.Commit();
                return list;
            }
            catch (Exception e)
            {
                trans.Rollback();
                throw e;
            }
            finally
            {
                // The transaction is disposed whether the query succeeded or failed.
                if (trans != null)
                    trans.Dispose();
            }
        }
    }
}
