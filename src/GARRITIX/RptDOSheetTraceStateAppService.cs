/*
 * Builds the SQL for a report that traces each approved DO sheet to the approved DI sheets whose
 * voucher_no points back at it. The output has one row per DO/DI pair, or a single row when a DO
 * has no DI. GetSqlString fills three WHERE placeholders: {0} for the per-DO DI amount subquery,
 * {1} for the DO sheet filter and {2} for the branch-permission filter on the outer result.
 * GetParams must declare an SqlParameter for each @name those clauses use, so both methods test
 * the same condition keys. GetSumSqlString and GetDefaultSort supply the totals and the default
 * ordering over the outer columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 同步追溯明细报表业务逻辑
    /// </summary>
    public class RptDOSheetTraceStateAppService : BaseReportAppService<RptDOSheetTraceStateDTO>
    {
        #region Query
        /// <summary>
        /// Returns the final query text. Only WHERE fragments are built here; the filter values
        /// travel separately as the parameters from GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The LEFT JOIN to alias a repeats the DO columns once per matching DI sheet.
            // do_row_no numbers those repeats within each DO sheet so that DO-level totals can be
            // counted once. di_sheet_amt is the DI detail value, SUM(real_qty * valid_price) as
            // DECIMAL(16,4), and falls to 0 when there is no DI: a detail with quantity 2 and
            // price 3.5 gives 7.0000. The only braces in the text are the three placeholders,
            // because string.Format would fail on any others.
            var sql = @"
SELECT  *
FROM    ( SELECT    t_im_sheet_master.sheet_no ,
                    t_im_sheet_master.branch_no ,
                    t_im_sheet_master.d_branch_no ,
                    branch_name = ( SELECT TOP 1
                                            branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   branch_no = t_im_sheet_master.branch_no
                                  ) ,
                    d_branch_name = ( SELECT    branch_name
                                      FROM      t_bd_branch_info
                                      WHERE     branch_no = t_im_sheet_master.d_branch_no
                                    ) ,
                    CONVERT(VARCHAR(10), t_im_sheet_master.work_date, 121) AS work_date ,
                    t_im_sheet_master.confirm_man ,
                    confirm_manname = ( SELECT TOP 1
                                                oper_name
                                        FROM    t_sys_operator
                                        WHERE   oper_id = t_im_sheet_master.confirm_man
                                      ) ,
                    t_im_sheet_master.sheet_amt ,
                    ( CASE t_im_sheet_master.order_status
                        WHEN '0' THEN '待处理'
                        WHEN '1' THEN '部分发货'
                        WHEN '2' THEN '全部发货'
                        WHEN '3' THEN '部分收货'
                        WHEN '5' THEN '终止'
                        WHEN '4' THEN '全部收货'
                        ELSE '未收货'
                      END ) AS order_status ,
                    di_sheet_no = a.sheet_no ,
                    di_work_date = a.work_date ,
                    di_confirm_man = a.confirm_man ,
                    di_confirm_manname = ( SELECT TOP 1
                                                    oper_name
                                           FROM     t_sys_operator
                                           WHERE    oper_id = a.confirm_man
                                         ) ,
                    di_sheet_amt = ISNULL(( SELECT  SUM(CONVERT(DECIMAL(16, 4), real_qty
                                                        * valid_price))
                                            FROM    t_im_sheet_detail i
                                            WHERE   i.sheet_no = a.sheet_no
                                          ), 0) ,
                    di_sum_amt = ISNULL(b.sum_amt, 0) ,
                    real_qty_total = ISNULL(( SELECT    SUM(x.real_qty)
                                              FROM      t_im_sheet_detail x
                                              WHERE     x.sheet_no = t_im_sheet_master.sheet_no
                                            ), 0) ,
                    real_qty_di_total = ISNULL(( SELECT SUM(x.real_qty)
                                                 FROM   t_im_sheet_detail x
                                                 WHERE  x.sheet_no = a.sheet_no
                                               ), 0),
					t_im_sheet_master.memo as do_memo,
					a.memo as di_memo,
                    do_row_no = ROW_NUMBER() OVER ( PARTITION BY t_im_sheet_master.sheet_no ORDER BY a.sheet_no )
          FROM      t_im_sheet_master
                    LEFT JOIN ( SELECT  voucher_no ,
                                        sheet_no ,
                                        work_date ,
                                        confirm_man ,
                                        sheet_amt,memo
                                FROM    t_im_sheet_master
                                WHERE   ISNULL(approve_flag, '0') = '1'
                                        AND trans_no = 'DI'
                              ) a ON t_im_sheet_master.sheet_no = a.voucher_no
                    LEFT JOIN ( SELECT  a.sheet_no ,
                                        SUM(b.sheet_amt) AS sum_amt
                                FROM    t_im_sheet_master a ,
                                        t_im_sheet_master b
                                {0}
                                GROUP BY a.sheet_no
                              ) b ON ( t_im_sheet_master.sheet_no = b.sheet_no )
          {1}
        ) aa
{2}";
            // The three builders map to placeholders {0}, {1} and {2} in order.
            StringBuilder sqlWheretext = new StringBuilder();
            StringBuilder sqlWheretext1 = new StringBuilder();
            StringBuilder sqlWheretext2 = new StringBuilder();
            // These clauses pair DO sheets (a) with approved DI sheets (b) through b.voucher_no.
            // Without them the comma join in the {0} subquery would be a plain cross product
            // before GROUP BY.
            sqlWheretext.Append(" AND a.trans_no = 'DO'");
            sqlWheretext.Append(" AND b.trans_no = 'DI'");
            sqlWheretext.Append(" AND ISNULL(a.approve_flag, '0') = '1'");
            sqlWheretext.Append(" AND ISNULL(b.approve_flag, '0') = '1'");
            sqlWheretext.Append(" AND a.sheet_no = b.voucher_no");
            // These clauses go into the main FROM, which has no alias, so the columns are
            // unqualified or qualified by the table name rather than by a.
            sqlWheretext1.Append(" AND trans_no = 'DO'");
            // A DO sheet whose voucher_no starts with MD is dropped. A null voucher_no is compared
            // as an empty string, so it passes.
            sqlWheretext1.Append(" AND LEFT(ISNULL(t_im_sheet_master.voucher_no, ''), 2) <> 'MD'");
            sqlWheretext1.Append(" AND ISNULL(approve_flag, '0') = '1'");
            // Each filter below is added only when the key exists and its trimmed text is
            // non-empty. GetParams applies the same test so that every @name used here is
            // declared.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWheretext.Append(" AND a.oper_date >= @beginDate ");
                sqlWheretext1.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWheretext.Append(" AND a.oper_date <= @endDate ");
                sqlWheretext1.Append(" AND oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The parameter value gets a trailing % in GetParams, making this a prefix match:
                // "12" matches branch "1201".
                sqlWheretext.Append(" AND a.branch_no LIKE @branch_no");
                sqlWheretext1.Append(" AND branch_no LIKE @branch_no");

            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sqlWheretext.Append(" AND a.d_branch_no LIKE @d_branch_no");
                sqlWheretext1.Append(" AND d_branch_no LIKE @d_branch_no");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The sheet number filter is applied only to the main DO query. The DI amount
                // subquery is joined on sheet_no, so its extra rows simply find no match.
                sqlWheretext1.Append(" AND t_im_sheet_master.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                // This compares the raw stored status code, with null treated as 0, not the
                // display text the CASE produces for the order_status output column.
                sqlWheretext1.Append(" AND isnull(t_im_sheet_master.order_status,0)=@order_status");
            }

            if (conditions.ContainsKey("isNewsQuery") && conditions["isNewsQuery"].ToObject<string>().Trim() == "1")
            {

            }

            // grantBranch is inserted as-is between IN( ... ), so it must already be a
            // comma-separated list of quoted branch codes.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // A null branch number becomes empty, and each single quote is doubled so the value
            // stays inside the quoted SQL literals built below.
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");

            // The operator id "1001" gets no branch restriction, so {2} stays empty for it.
            if (currentOperId != "1001")
            {
                // For an area login, both the sending and receiving branch must fall in the
                // granted list and be top-level branches under header '0000' with trade_type other
                // than '1'. Only the first four characters of each branch code are compared.
                if (isAreaLogin)
                {
                    sqlWheretext2.Append(" AND left(aa.branch_no,4) IN(" + grantBranch + ") and left(aa.d_branch_no,4) in (" + grantBranch + ")");
                    //供应商出库）任意供应商账号下都能看到属于当前供应商的单据
                    sqlWheretext2.Append(" and left(aa.branch_no,4) IN(select branch_no from t_bd_branch_info where branch_header='0000' and trade_type!='1') ");
                    sqlWheretext2.Append(" and left(aa.d_branch_no,4) IN(select branch_no from t_bd_branch_info where branch_header='0000' and trade_type!='1')");
                }
                else
                {
                    // Branch "0000" gets the header-'0000' restriction without the grant list.
                    if (currentBranchNo == "0000")
                    {
                        //供应商出库）任意供应商账号下都能看到属于当前供应商的单据
                        sqlWheretext2.Append(" and left(aa.branch_no,4) IN(select branch_no from t_bd_branch_info where branch_header='0000' and trade_type!='1') ");
                        sqlWheretext2.Append(" and left(aa.d_branch_no,4) IN(select branch_no from t_bd_branch_info where branch_header='0000' and trade_type!='1')");
                    }
                    else
                    {
                        // A header branch sees rows whose branch belongs to it, or the row of its
                        // own branch when that branch's trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sqlWheretext2.Append(" and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            // Any other branch sees only rows whose first four branch characters
                            // equal its own number. d_branch_no is not restricted here.
                            sqlWheretext2.Append(" and left(aa.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }
                }
            }


            // sqlWheretext and sqlWheretext1 always hold clauses, so only wheretext2 can come out
            // empty. "1=1" lets every appended clause begin with AND.
            var wheretext = sqlWheretext.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWheretext.ToString()) : "";
            var wheretext1 = sqlWheretext1.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWheretext1.ToString()) : "";
            var wheretext2 = sqlWheretext2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWheretext2.ToString()) : "";
            var sqlStr = string.Format(sql, wheretext, wheretext1, wheretext2);
            return sqlStr;
        }

        /// <summary>
        /// A DO sheet with two DI sheets yields two rows that repeat its quantity and amount. The
        /// CASE on do_row_no = 1 counts those once, while the DI columns are summed across every
        /// row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(CASE WHEN do_row_no = 1 THEN real_qty_total ELSE 0 END) AS real_qty_total,SUM(CASE WHEN do_row_no = 1 THEN sheet_amt ELSE 0 END) AS sheet_amt,SUM(real_qty_di_total) AS real_qty_di_total,SUM(di_sheet_amt) AS di_sheet_amt";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// Builds the values for the placeholders chosen in GetSqlString, under the same key and
        /// non-empty tests.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? systemTime)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var param = conditions["beginDate"].ToObject<DateTime?>();
                // If the text does not parse to a date, the 1900-01-01 lower bound is used, which
                // admits every row.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (param != null)
                    beginDate = param.Value;

                list.Add(new SqlParameter("@beginDate", beginDate));//订单开始时间
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var param = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (param != null)
                {
                    DateTime queryEndDate = param.Value;
                    // An end date of today or later is replaced by systemTime when one is
                    // supplied. Otherwise an earlier day D becomes D 23:59:59, so the whole of
                    // that day is included. The same stretch happens for a future date when
                    // systemTime is null.
                    if (DateTime.Compare(queryEndDate, DateTime.Now.Date) >= 0 && systemTime != null)//大于当前时间
                        endDate = systemTime.Value;
                    else
                        endDate = param.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }


                list.Add(new SqlParameter("@endDate", endDate));//订单结束时间
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % matches the LIKE clauses, so each of these filters selects codes
                // that start with the typed text.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                // The status code is passed unchanged, without a %, because its clause uses =
                // rather than LIKE.
                list.Add(new SqlParameter("@order_status", conditions["order_status"].ToObject<string>().Trim()));
            }
            return list;
        }

        #endregion
    }
}
