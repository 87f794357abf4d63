/*
 * Builds a per-branch daily sales and payment report by running a stored procedure into a session
 * temp table and then reading that table back, either one page at a time or as a single totals
 * row. Query and QuerySum follow the same steps. GetSPSqlString supplies the exec statement,
 * GrantByBranch adds a "branch_grant" entry to conditions, and GetSPParams turns conditions into
 * SqlParameters. GetSqlString supplies a template whose {0}, {1} and {2} receive a GUID table
 * suffix, the exec statement and a trailing SELECT. GetSqlStringNew and GetParams form a separate
 * pair: a direct aggregation over the payment flow table with its own @beginDate/@endDate
 * parameter names.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleDailyBranchAppService : BaseReportAppService<RptSaleDailyBranchDTO>
    {
        /// <summary>
        /// Overrides the base report flag and returns true unconditionally.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        #region 公共方法
        //主查询
        public override List<RptSaleDailyBranchDTO> Query(int? beginPosition, int? endPosition,
            string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
                string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string spSqlStr = GetSPSqlString(conditions);
            // The grant text is stored in conditions so that GetSPParams can pass it as
            // @branch_grant. Dictionary.Add throws ArgumentException if "branch_grant" is already
            // a key, so conditions must not already hold it.
            string branchGrant = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            conditions.Add("branch_grant", branchGrant);
            // Parameters are built before the empty-procedure check, so a malformed condition
            // value fails here first.
            List<SqlParameter> spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            if (string.IsNullOrEmpty(spSqlStr))
            {
                throw new System.ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            string sqlStr = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            // The raw filter passes through GridFilter.Checked, and the result is later spliced
            // into the WHERE of the ret CTE.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new System.ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // The "N" format gives 32 hex digits with no hyphens, so "#RptSaleDailyBranch_" plus
            // the suffix is a valid identifier. It is also distinct for each call, so concurrent
            // reports on a pooled connection do not reuse one table name.
            string tableNameSuffix = System.Guid.NewGuid().ToString("N");
            string orderByStr = defaultSort;
            // A caller sort is used only if every character is a letter, digit or underscore,
            // because it is placed into ORDER BY as text. For example, "branch_name" is accepted,
            // while "branch_name desc" (it has a space) falls back to "branch_no".
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) orderByStr = sort;
            // With beginPosition 21 and endPosition 40, the tail becomes " AND rn >= 21 AND rn <=
            // 40", giving rows 21 through 40 of the 1-based ROW_NUMBER. A null bound drops that
            // side, and both null returns every row. ASC/DESC is emitted only when sort is
            // non-empty, so a rejected sort still applies the requested direction to the default
            // column.
            string afterWhere = string.Format(";WITH det AS(select * from {0} ), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1  {4} {5}",
                "#RptSaleDailyBranch_" + tableNameSuffix,
                orderByStr,
                string.IsNullOrEmpty(sort) ? "" : (asc ? "ASC" : "DESC"),
                string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter),
                beginPosition == null ? "" : string.Format(" AND rn >= {0}", beginPosition.Value),
                endPosition == null ? "" : string.Format(" AND rn <= {0}", endPosition.Value)
                );

            // Only sqlStr is a format string. The braces inside spSqlStr and afterWhere are
            // inserted literally, so filter text cannot add format placeholders.
            string commandString = string.Format(sqlStr, tableNameSuffix, spSqlStr, afterWhere);

            this.UseHisDb(conditions, currentOperId);

            // The batch runs under READ UNCOMMITTED so the procedure and the temp-table reads use
            // dirty-read isolation for the whole call.
            using (var ctx = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var list = this.Repository.Database.SqlQuery<RptSaleDailyBranchDTO>(commandString, spParams.ToArray());


                    // Database.SqlQuery is deferred, so ToList is what actually executes the
                    // batch. It has to happen before Commit, or the query would run after the
                    // transaction ended.
                    var res = list.ToList();

                    ctx.Commit();
                    return res;
                }
                catch (System.Exception ex)
                {
                    // Rollback releases the transaction before the exception leaves the using
                    // block. The temp table belongs to the session and its DROP is part of the
                    // failed batch.
                    ctx.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 创建报表合计
        /// </summary>
        /// <returns></returns>
        public override ReportSumDTO<RptSaleDailyBranchDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
          string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptSaleDailyBranchDTO> sum = new ReportSumDTO<RptSaleDailyBranchDTO>();

            DataTable sumTable = this.QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);


            // A COUNT aggregate without GROUP BY yields exactly one row, so Rows[0] is the only
            // row to read.
            if (sumTable!=null && sumTable.Rows.Count > 0)
            {

                DataRow sumRow = sumTable.Rows[0];
                List<string> colNameList = new List<string>();
                foreach (DataColumn dc in sumTable.Columns)
                {

                    colNameList.Add(dc.ColumnName.ToString());
                }

                // total is the COUNT(1) column from QuerySum, that is, the number of temp-table
                // rows left after the grid filter, without paging.
                sum.total = sumTable.Rows[0]["total"].TryInt();
                // The DataRow is handed to base SyncPropertyValue to populate sum.row from the
                // summed columns.
                base.SyncPropertyValue(sum.row, sumRow);
                // level 0 is set on the totals row after the column values have been copied in.
                sum.row.level = 0;
            }
           

            sum.time = DateTime.Now;

            return sum;
        }

        /// <summary>
        /// Runs the same procedure-to-temp-table batch as Query, but ends with a single SELECT of
        /// COUNT(1) plus the column sums from GetSumSqlString. It uses its own SqlConnection opened
        /// from the repository's connection string rather than the repository context.
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string spSqlStr = GetSPSqlString(conditions);
            string branchGrant = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The same Dictionary.Add rule applies here: conditions must not already carry
            // "branch_grant", so a dictionary already passed through Query cannot be reused here
            // as-is.
            conditions.Add("branch_grant", branchGrant);
            List<SqlParameter> spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            if (string.IsNullOrEmpty(spSqlStr))
            {
                throw new System.ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            string sqlStr = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSqlStr = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new System.ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string tableNameSuffix = System.Guid.NewGuid().ToString("N");
            // When sumSqlStr is empty, the select list is just "COUNT(1) AS total". Otherwise a
            // comma joins it to the SUM list. The grid filter applies, but no ROW_NUMBER or page
            // bounds are used, so the totals cover every filtered row.
            string afterWhere = string.Format(";WITH det AS(select * from {0} ) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2}",
                "#RptSaleDailyBranch_" + tableNameSuffix,
                !string.IsNullOrEmpty(sumSqlStr) ? "," + sumSqlStr : "",
                string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter)
                );

            string commandString = string.Format(sqlStr, tableNameSuffix, spSqlStr, afterWhere);

            this.UseHisDb(conditions, currentOperId);
            // A new SqlConnection is always created closed, so the state check below always leads
            // to Open.
            using (SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString))
            {
                if (!(conn.State == ConnectionState.Open))
                {
                    conn.Open();
                }
                using (SqlTransaction ctx = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        // The command must be bound to the transaction because SqlClient rejects a
                        // command on a connection that has a pending local transaction unless that
                        // transaction is assigned.
                        var cmd = new SqlCommand(commandString, conn, ctx);

                        var timeOut = 0;
                        if (this.Repository.Database.CommandTimeout.HasValue)
                        {
                            timeOut = this.Repository.Database.CommandTimeout.Value;
                        }
                        // The timeout is never below 360 seconds. A null context timeout becomes 0
                        // and then 360, a timeout of 120 also becomes 360, and 600 stays 600.
                        cmd.CommandTimeout = timeOut > 360 ? timeOut : 360;

                        // These SqlParameter objects were built fresh by GetSPParams for this
                        // call; an SqlParameter can belong to only one collection at a time.
                        cmd.Parameters.AddRange(spParams.ToArray());

                        DataTable dt = new DataTable();
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        // Fill opens nothing new because the connection is already open, and it
                        // loads the single totals row into dt.
                        sda.Fill(dt);

                        ctx.Commit();
                        return dt;
                    }
                    catch (System.Exception ex)
                    {
                        ctx.Rollback();
                        throw ex;
                    }
                }
            }
        }
        #endregion

        #region 数据层代码块
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> dbParamterList = new List<SqlParameter>();

            DateTime? paramDateTime;

            // A key holding only whitespace is treated as absent, so no @bdate is added.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                    paramDateTime = conditions["beginDate"].ToObject<DateTime?>();
                    // The 1900-01-01 start applies only when the value is present and non-blank
                    // but converts to null.
                    DateTime SPbeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                    if (paramDateTime != null)
                        SPbeginDate = paramDateTime.Value;
                    dbParamterList.Add(new SqlParameter("@bdate", SPbeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                    paramDateTime = conditions["endDate"].ToObject<DateTime?>();
                    DateTime SPendDate = new DateTime(9999, 1, 1, 0, 0, 0); ;
                    if (paramDateTime != null)
                    {
                         // The comparison is against today's date at midnight. Query and QuerySum
                         // pass null for time, so for them this branch is never taken and the end
                         // date follows the rules below.
                         if (System.DateTime.Compare(paramDateTime.Value, System.DateTime.Now.Date) >= 0 && time != null)
                        {
                            SPendDate = time.Value;
                        }
                        else
                        {
                            // An end value that already carries a time of day is used as-is. A
                            // bare date such as midnight of a given day is pushed to 23:59:59 of
                            // that same day, so the whole day is included.
                            if (paramDateTime.Value.TimeOfDay.Ticks > 0)
                            {
                                SPendDate = paramDateTime.Value;
                            }
                            else
                            {
                                SPendDate = paramDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                            }
                        }
                    }
                    dbParamterList.Add(new SqlParameter("@edate", SPendDate));
            }

            if (conditions.ContainsKey("branch_clsno"))
            {
                // '%' is appended for a prefix LIKE, and there is no blank check. An empty value
                // becomes "%" and matches every class, and "01" becomes "01%".
                dbParamterList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("branch_no"))
            {
                // The same prefix rule applies: any branch_no key yields a parameter, and a blank
                // value becomes "%".
                dbParamterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                dbParamterList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + '%'));
            }
            else
            {
                // With no operator given, "%" is passed, which as a LIKE pattern matches every
                // operator.
                dbParamterList.Add(new SqlParameter("@oper_id", "%"));
            }
            if (conditions.ContainsKey("branch_grant"))
            {
                // The grant fragment from GrantByBranch is passed as a plain string value, trimmed
                // and without wildcards.
                dbParamterList.Add(new SqlParameter("@branch_grant", conditions["branch_grant"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("paytype"))
            {
                // paytype is passed through trimmed. The procedure receives it only when the key
                // exists.
                dbParamterList.Add(new SqlParameter("@paytype", conditions["paytype"].ToObject<string>().Trim()));
            }

            return dbParamterList;
        }

        /// <summary>
        /// 存储过程查询语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected string GetSPSqlString(Dictionary<string, JToken> conditions)
        {
            string spName = "pr_get_sale_daily_branch";
            return string.Format("exec {0} @bdate=@bdate,@edate=@edate,@branch_no=@branch_no,@branch_clsno=@branch_clsno,@paytype=@paytype,@branch_grant=@branch_grant,@oper_id=@oper_id;",
                spName);
        }

        /// <summary>
        /// Sql查询语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
              string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlSource = @"set ARITHABORT ON;
CREATE TABLE #RptSaleDailyBranch_{0}
    (
      branch_clsno VARCHAR(20) ,
      branch_clsname VARCHAR(20) ,
      branch_no VARCHAR(8) ,
      branch_name VARCHAR(30) ,
      sale_cash_RMB DECIMAL(16, 4) , 
      sale_cash_GZH DECIMAL(16, 4) ,
      sale_cash_GHK DECIMAL(16, 4) ,
      sale_cash_HKD DECIMAL(16, 4) ,
      sale_cash_USD DECIMAL(16, 4) ,
      sale_bill_RMB DECIMAL(16, 4) ,
      sale_card_BANK DECIMAL(16, 4) ,
      sale_card_SAV DECIMAL(16, 4) ,
      sale_card_SAV1 DECIMAL(16, 4) ,
      sale_card_SHP DECIMAL(16, 4) ,
      sale_card_VIP DECIMAL(16, 4) ,
      give_cash_RMB DECIMAL(16, 4) ,
      trade_cash_RMB DECIMAL(16, 4) ,
      crd_chg_RMB DECIMAL(16, 4) ,
      other_payway DECIMAL(16, 4) ,
      kz_payway DECIMAL(16, 4) ,
      sale_ZFB DECIMAL(16, 4) ,
      sale_WZF DECIMAL(16, 4) ,
      sale_wxf DECIMAL(16, 4) ,
      sale_CHG DECIMAL(16, 4) ,
      sale_cash_djf DECIMAL(16, 4) ,
      sum_pay_RMB DECIMAL(16, 4) ,
      sum_pay_RMB_CONVERT DECIMAL(16, 4) ,
      sum_pay_sj DECIMAL(16, 4) ,
      sale_SWX DECIMAL(16, 4) ,
      sale_SZF DECIMAL(16, 4) ,
      sale_spay_swx DECIMAL(16, 4) ,
      sale_spay_szf DECIMAL(16, 4) ,
      sale_spay_sup DECIMAL(16, 4)
    )  INSERT #RptSaleDailyBranch_{0} {1}
                            {2}
                            DROP TABLE #RptSaleDailyBranch_{0}
                            set ARITHABORT OFF";
            return sqlSource;
        }

        /// <summary>
        /// 直接查询付款流水的Sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected string GetSqlStringNew(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
              string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sale_cash_RMB adds LEV amounts on top of RMB/ORD. sum_pay_sj zeroes the card,
            // stored-value, deposit and K-prefixed ways, then subtracts all LEP amounts.
            // other_payway collects any code outside the listed set. sum_pay_RMB_CONVERT
            // multiplies by coin_rate except where b.pay_flag is '1'.
            string sqlSource = @" 
                 SELECT c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4)as branch_no,
                         branch_name = br.branch_name,                         
                         sale_cash_RMB  = sum(case 
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD') and sell_way='A' then isnull(pay_amount,0)
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD')  and (sell_way='B'and a.memo <> '订金返还') then  isnull(-pay_amount,0)
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD')  and (sell_way='B'and a.memo = '订金返还') then  isnull(pay_amount,0) 
                             when ( a.pay_way='RMB'or a.pay_way = 'ORD')  and (sell_way='B' or sell_way='D') then isnull(-pay_amount,0)
                             else 0  end )
                             + sum(case a.pay_way when 'LEV' THEN a.pay_amount else 0 end), --加上(零钱包存款)的总额
                         sale_cash_GZH = sum(case 
				             when a.pay_way='GZH' and a.sell_way='A' then isnull(a.pay_amount,0)
				             else 0  end ),
			             sale_cash_GHK=sum(case
				             when a.pay_way<>'GZH' and a.memo like '%挂账回款' and sell_way='A' then isnull(a.pay_amount,0)
				             else 0  end ), 
                         sale_cash_HKD  = sum(case 
                             when a.pay_way='HKD' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='HKD' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_cash_USD  = sum(case 
                             when a.pay_way='USD' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='USD' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_bill_RMB  = sum(case 
                             when a.pay_way='CHQ' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='CHQ' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_BANK  = sum(case 
                             when a.pay_way='CRD' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='CRD' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_SAV  = sum(case 
                             when a.pay_way='SAV' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='SAV' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                        sale_card_SAV1  = sum(case 
                             when a.pay_way='CFP' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='CFP' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_SHP  = sum(case 
                             when a.pay_way='SHP' and sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='SHP' and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ),
                         sale_card_VIP  = sum(case 
                             when a.pay_way='VIP' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='VIP' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
                         give_cash_RMB  = sum(case 
                             when a.pay_way='GIF' and a.sell_way='C' then isnull(a.pay_amount,0)
                             when a.pay_way='GIF' and a.sell_way='B' then isnull(-a.pay_amount,0)
                             else 0 end ),
                         trade_cash_RMB  = sum(case 
                             when a.pay_way='MOY' and a.sell_way='A' then isnull(a.pay_amount,0)
                             else 0 end ),
                        crd_chg_RMB  = sum(case 
                                     when a.pay_way='RMB' and a.sell_way='D' then isnull(a.pay_amount,0)
                                     else 0 end ),

                       other_payway  = sum(case 
									when a.pay_way = 'DJF' then 0
                                    when a.pay_way not in('RMB','ORD', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','CZ','CFP','GZH','LEV','WXF','ZFB','WZF','CHG','SWX','SZF','SUP','KSA','KBP','KPT','KCC','KDC','KPC','KMP','KCO','KRE') and sell_way='A' then isnull(a.pay_amount,0)
                                    when a.pay_way not in('RMB','ORD', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','CZ','CFP','GZH','LEV','WXF','ZFB','WZF','CHG','SWX','SZF','SUP','KSA','KBP','KPT','KCC','KDC','KPC','KMP','KCO','KRE') and (sell_way='B' or sell_way='D') then isnull(-a.pay_amount,0)
                                    else 0 end ),

						-- 客至支付方式
					   kz_payway=sum(case
								when a.pay_way in ('KSA','KBP','KPT','KCC','KDC','KPC','KMP','KCO','KRE') and sell_way='A' 
								then isnull(a.pay_amount,0)

								when a.pay_way in ('KSA','KBP','KPT','KCC','KDC','KPC','KMP','KCO','KRE') and (sell_way='B' or sell_way='D') 

								then isnull(-a.pay_amount,0)
								else 0 end),

                        sale_ZFB  = sum(case 
                             when a.pay_way='ZFB' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='ZFB' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
                       sale_WZF  = sum(case 
                   			when a.pay_way='WZF' and a.sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='WZF' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                            else 0 end ),
                        sale_wxf= sum(case 
                             when a.pay_way='WXF' and a.sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='WXF' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ), 
                        sale_CHG = sum(case 
                             when a.pay_way='CHG' and a.sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='CHG' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                             else 0 end ), 
                        sale_cash_djf = sum((case sell_way when 'A' then  1 when 'B' then -1 when 'D' then -1 else 0 end) * (case when a.pay_way = 'DJF' then pay_amount else 0 end)),
                        sum_pay_RMB = sum((case sell_way when 'A' then  1 when 'B' then -1 when 'D' then -1 else 0 end)*( pay_amount)),
						sum_pay_RMB_CONVERT = sum(case when b.pay_flag = '1' then (case a.sell_way when 'A' then 1 when 'B' then -1 when 'D' then -1 else 0 end)*(a.pay_amount) else (case a.sell_way when 'A' then 1 when 'B' then -1 when 'D' then -1 else 0 end)*(a.pay_amount*a.coin_rate) end),
                        sum_pay_sj = 
                                sum(
				                    (case when a.pay_way='SAV' and ISNULL(a.memo,'')<>'挂账回款' then 0
                                        when a.pay_way='SHP' then 0
										when a.pay_way='VIP' then 0
										when a.pay_way='GZH' then 0
										when a.pay_way='CHG' then 0 
										when a.pay_way = 'DJF' then 0  
										when (a.pay_way='CFP' and (a.memo='项目储值消费' OR a.memo='项目储值退货')) then 0
										when a.pay_way<>'GZH' and a.memo='挂账回款' then pay_amount
										--排除客至付款方式
										when a.pay_way in ('KSA','KBP','KPT','KCC','KDC','KPC','KMP','KCO','KRE') then 0
					                    else case sell_way when 'A' then pay_amount 
						                    when 'B' then -pay_amount when 'D' then -pay_amount 
						                    else 0 
						                    end 
					                    end)
				                    )-sum(case a.pay_way when 'LEP' then a.pay_amount else 0 end),--减去零钱包支付的总额
                        sale_SWX  = sum(case 
                   			 when a.pay_way='SWX' and a.sell_way='A' then isnull(a.pay_amount,0)
                             when a.pay_way='SWX' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                            else 0 end ),
                        sale_SZF  = sum(case 
                   			when a.pay_way='SZF' and a.sell_way='A' then isnull(a.pay_amount,0)
                            when a.pay_way='SZF' and (a.sell_way='B' or a.sell_way='D') then isnull(-a.pay_amount,0)
                            else 0 end ),

                        sale_spay_swx  =
                        sum(case 
                             when a.pay_way='SWX' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                 when a.pay_way='SWX' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                             else 0 end ),
                        sale_spay_szf  =
                        sum(case 
                                 when a.pay_way='SZF' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                     when a.pay_way='SZF' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end ),
                       sale_spay_sup  =
                        sum(case 
                                 when a.pay_way='SUP' and a.sell_way='A' then isnull(a.pay_amount,0) 
				                     when a.pay_way='SUP' and a.sell_way='B' then isnull( - a.pay_amount,0) 
                                 else 0 end )

                FROM t_rm_payflow a with(nolock)
                left join t_bd_payment_info b with(nolock) on b.pay_way = a.pay_way
                LEFT JOIN t_bd_branch_info br with(nolock) ON br.branch_no = left(a.branch_no,4)    
                LEFT JOIN t_bd_branch_area c with(nolock) on br.branch_clsno = c.branch_clsno                         
                {0}
                group by c.branch_clsno,c.branch_clsname,substring(a.branch_no,1,4),br.branch_name
                ";

            StringBuilder sqlFilter = new StringBuilder();
            // These three clauses are always appended, so sqlFilter is never empty and the WHERE
            // below is always emitted. The pay_flag test on b also drops payflow rows with no
            // matching t_bd_payment_info row, despite the LEFT JOIN.
            sqlFilter.Append(" AND a.pay_way not in ('GIF')");
            sqlFilter.Append(" AND ISNULL(a.memo,'') <> '积分转储值'");
            //只统计收银流水与折扣卡流水
            sqlFilter.Append(" and b.pay_flag IN ('0','1','6') ");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlFilter.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlFilter.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the branch code are matched, consistent with
                // the grouping above.
                sqlFilter.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlFilter.Append(" AND ISNULL(c.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlFilter.Append(" AND a.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
            {
                string paytype = conditions["paytype"].ToObject<string>().Trim();
                // "pay" excludes the four stored-value top-up memo texts, and "save" keeps only
                // those four. Any other paytype value adds no clause.
                if (paytype == "pay")
                {
                    sqlFilter.Append(" AND (ISNULL(a.memo,'') <> '储值卡充值' and (ISNULL(a.memo,'')) <> '储值卡项目充值' and (ISNULL(a.memo,'')) <> '储值卡批量充值'  and  (ISNULL(a.memo,'')) <> '批量制卡(预存金额)' )");
                }
                else if (paytype == "save")
                {
                    sqlFilter.Append(" AND (ISNULL(a.memo,'') = '储值卡充值' or (ISNULL(a.memo,'')) = '储值卡项目充值' or (ISNULL(a.memo,'')) = '储值卡批量充值' or (ISNULL(a.memo,''))='批量制卡(预存金额)') ");
                }
            }

            string branchGrant = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The grant text is appended verbatim after the other clauses, so it must be valid SQL
            // in that position, including any leading connector.
            sqlFilter.Append(branchGrant);

            string where = sqlFilter.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlFilter.ToString()) : "";

            string sql = string.Format(sqlSource, where);

            return sql;
        }

        /// <summary>
        /// Supplies the SUM list that QuerySum places after COUNT(1) AS total. Each alias matches
        /// its temp-table column name. give_cash_RMB, crd_chg_RMB, sale_SWX and sale_SZF are not in
        /// this list, so they do not appear in the totals DataTable.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_cash_RMB) AS sale_cash_RMB,SUM(sale_cash_HKD) AS sale_cash_HKD,
                     SUM(sale_cash_USD) AS sale_cash_USD,SUM(sale_bill_RMB) AS sale_bill_RMB,
                     SUM(sale_card_BANK) AS sale_card_BANK,SUM(sale_card_SAV) AS sale_card_SAV,
                     SUM(sale_card_SAV1) AS sale_card_SAV1,SUM(sale_card_SHP) AS sale_card_SHP,
                     SUM(sale_card_VIP) AS sale_card_VIP,SUM(sale_cash_GZH) AS sale_cash_GZH,
                     SUM(sale_cash_GHK) AS sale_cash_GHK,SUM(other_payway) AS other_payway,
				     SUM(kz_payway) AS kz_payway,
                     SUM(trade_cash_RMB) AS trade_cash_RMB,SUM(sum_pay_RMB) AS sum_pay_RMB,
                     SUM(sale_ZFB) AS sale_ZFB,SUM(sale_WZF) AS sale_WZF,
                     SUM(sum_pay_RMB_CONVERT) AS sum_pay_RMB_CONVERT,SUM(sum_pay_sj) AS sum_pay_sj,
                     SUM(sale_wxf) AS sale_wxf,
					 SUM(sale_cash_djf) AS sale_cash_djf,
                     SUM(sale_CHG) AS sale_CHG, 
                     SUM(sale_spay_swx) AS sale_spay_swx,
                     SUM(sale_spay_szf) AS sale_spay_szf,
                     SUM(sale_spay_sup) AS sale_spay_sup";
        }

        /// <summary>
        /// 查询默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 查询参数集
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> dbParamterList = new List<SqlParameter>();

            DateTime? paramDateTime;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                    paramDateTime = conditions["beginDate"].ToObject<DateTime?>();
                    DateTime SPbeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                    if (paramDateTime != null)
                        SPbeginDate = paramDateTime.Value;
                    dbParamterList.Add(new SqlParameter("@beginDate", SPbeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                    paramDateTime = conditions["endDate"].ToObject<DateTime?>();
                    DateTime SPendDate = new DateTime(9999, 1, 1, 0, 0, 0); ;
                    if (paramDateTime != null)
                    {

                        // This compares against the current moment rather than today's date. An
                        // end date later than now takes the supplied time when one is given;
                        // otherwise the end-of-day rules below apply.
                        if (System.DateTime.Compare(paramDateTime.Value, System.DateTime.Now) >= 0 && time != null)
                        {
                            SPendDate = time.Value;
                            if (System.DateTime.Compare(paramDateTime.Value, System.DateTime.Now) < 0)
                            {
                                SPendDate = paramDateTime.Value;
                            }
                        }
                        else
                        {
                            if (paramDateTime.Value.TimeOfDay.Ticks > 0)
                            {
                                SPendDate = paramDateTime.Value;
                            }
                            else
                            {
                                // A bare end date becomes 23:59:59 of that day, so the "<=
                                // @endDate" test covers the full day.
                                SPendDate = paramDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                            }
                        }
                    }
                    dbParamterList.Add(new SqlParameter("@endDate", SPendDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' makes the LIKE in GetSqlStringNew a prefix match on the
                // four-character branch code; for example, "00" matches "0001" and "0002".
                dbParamterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                dbParamterList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                dbParamterList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + '%'));
            }

            return dbParamterList;
        }
        #endregion
    }
}
