/*
 * Builds a rebate-flow summary report per branch and scheme, and turns unsettled rebate flows into
 * a prepayment charge sheet. GetSqlString and GetParams read the same condition keys with the same
 * present-and-nonblank test, so each SQL placeholder they add gets exactly one parameter.
 * SaveYSSheet first sums the unsettled flows that match the filters. Inside one transaction it
 * then writes a charge master and one detail row, marks those flows as settled under the new sheet
 * number, and commits only if the marked flows still add up to the summed amount.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Text;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Supplies the report SQL, totals expression, default sort and parameters to the base report
    /// service, and adds the prepayment-sheet generation used by the same screen.
    /// </summary>
    public class GFSheetReportSummaryAppService : BaseReportAppService<GFSheetReportSummaryDTO>
    {
        /// <summary>
        /// Fills the {0} slot of the report query with filter clauses, so the left joins to branch,
        /// item and scheme tables run before filtering and grouping.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"
               SELECT b.branch_no,
                          b.branch_name,
                        r.scheme_name,
                          sheet_amt = isnull(sum(f.sheet_amt),0),
                          rebate_amt = isnull(sum(f.rebate_amt),0)
                 FROM t_fm_rebate_flow f
                left join t_bd_branch_info b on b.branch_no = f.branch_no
                left join t_bd_item_info i on i.item_no = f.item_no
			    left join t_fm_rebate_master r on r.sheet_no = f.gf_sheet_no
	            {0}";

            // Collects the filter clauses, each starting with AND, in the order the conditions are
            // checked.
            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match, because GetParams appends % to the value; a filter of 01 also
                // matches branch 0101.
                sb.Append(" AND f.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.item_no = @item_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand and class filters use the joined item table i, so flows whose item has no
                // match in that table are excluded when either filter is set.
                sb.Append(" AND i.item_brand = @item_brand ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_clsno = @item_clsno ");
            }
            if (conditions.ContainsKey("ysType") && !string.IsNullOrEmpty(conditions["ysType"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.flow_status = @ysType ");
            }
            if (conditions.ContainsKey("gfSheetNo") && !string.IsNullOrEmpty(conditions["gfSheetNo"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.gf_sheet_no like @gfSheetNo ");
            }
            if (conditions.ContainsKey("ysSheetNo") && !string.IsNullOrEmpty(conditions["ysSheetNo"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.ys_sheet_no like @ysSheetNo ");
            }
            // The GROUP BY is appended after the filters, so the WHERE part always comes before it
            // in the final text.
            sb.Append(@" 	GROUP BY b.branch_no,
		                    b.branch_name,r.scheme_name");
            // The GROUP BY was just appended, so sb is never empty here and WHERE 1=1 is always
            // emitted; it lets every clause start with AND.
            string where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            String qrSql = String.Format(sql, where);
            return qrSql;
        }

        protected override string GetSumSqlString()
        {
            // Aggregate list over the report's two output amount columns, sheet_amt and
            // rebate_amt.
            return "SUM(sheet_amt) AS sheet_amt,SUM(rebate_amt) AS rebate_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Must add a parameter for every clause GetSqlString added, using the same test per key; a
        /// clause without its parameter would fail at execution.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ls = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound when the value is present but converts to no date, so the
                // clause still has a parameter.
                DateTime btime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                    btime = beginTime.Value;
                ls.Add(new SqlParameter("@beginDate", btime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound for the same case.
                DateTime etime = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endTime.HasValue)
                {
                    DateTime curTime = (DateTime)endTime;
                    // An end date of today or later is capped at the supplied time when one is
                    // given. An earlier day, or no time supplied, gives the end of that day.
                    if (DateTime.Compare(curTime, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        etime = time.Value;
                    }
                    else
                    {
                        // Stretches a midnight date to 23:59:59 so the whole end day is included
                        // in the <= comparison.
                        etime = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                ls.Add(new SqlParameter("@endDate", etime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE clause a prefix match; gfSheetNo and ysSheetNo
                // below work the same way.
                ls.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("ysType") && !string.IsNullOrEmpty(conditions["ysType"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@ysType", conditions["ysType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("gfSheetNo") && !string.IsNullOrEmpty(conditions["gfSheetNo"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@gfSheetNo", conditions["gfSheetNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("ysSheetNo") && !string.IsNullOrEmpty(conditions["ysSheetNo"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@ysSheetNo", conditions["ysSheetNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
            }
            return ls;
        }
        /// <summary>
        /// Produces the number of each generated charge sheet.
        /// </summary>
        private ISheetNoService _sheetNoSrv = new SheetNoService();

        /// <summary>
        /// Returns an empty string on success or a message describing why no sheet was made. The
        /// ysType and ysSheetNo filters are not read here; only flows with flow_status 0 are
        /// considered.
        /// </summary>
        public string SaveYSSheet(Dictionary<string, JToken> conditions, string current_operId, string current_branchNo)
        {
            //原查询信息
            string sql = @"
               SELECT
                            rebate_amt = isnull(sum(f.rebate_amt),0)
               FROM t_fm_rebate_flow f
	           WHERE flow_status = '0'";

            StringBuilder sb = new StringBuilder();
            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND oper_date >= @beginDate ");
                // The begin date is passed as the raw string, and SQL Server converts it when
                // comparing with oper_date.
                paramValues.Add("@beginDate", conditions["beginDate"].ToObject<string>());
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND oper_date <= @endDate ");
                // Appends an end-of-day time to the raw string, which assumes a date-only value; a
                // given day becomes that day at 23:59:59.
                paramValues.Add("@endDate", conditions["endDate"].ToObject<string>() + " 23:59:59");
            }
            string branch_no = conditions["branch_no"].ToObject<string>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Column names are unqualified because this clause text is reused in an UPDATE on
                // t_fm_rebate_flow alone.
                sb.Append(" AND branch_no like @branch_no");
                paramValues.Add("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND item_no = @item_no ");
                paramValues.Add("@item_no", conditions["item_no"].ToObject<string>());
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand and class use subqueries instead of the report's join, for the same
                // reason: the UPDATE below has no joined item table.
                sb.Append(" AND item_no in (select item_no from t_bd_item_info i where i.item_brand = @item_brand )");
                paramValues.Add("@item_brand", conditions["item_brand"].ToObject<string>());
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND item_no in (select item_no from t_bd_item_info i where i.item_clsno = @item_clsno )");
                paramValues.Add("@item_clsno", conditions["item_clsno"].ToObject<string>());
            }
            if (conditions.ContainsKey("gfSheetNo") && !string.IsNullOrEmpty(conditions["gfSheetNo"].ToObject<string>().Trim()))
            {
                sb.Append(" AND gf_sheet_no like @gfSheetNo ");
                paramValues.Add("@gfSheetNo", conditions["gfSheetNo"].ToObject<string>().Trim() + "%");
            }
            String qrSql = sql + sb.ToString();
            //查询数据
            var check = Repository.Database.SqlQuery<decimal>(qrSql, paramValues.Select(p => new SqlParameter(p.Key, p.Value)).ToArray()).ToList();
            // No rows, or a zero sum, means nothing to settle, so no sheet is created.
            if (check.Count() == 0 || check[0] == 0) return "没有需要生成预付款单的数据";
            // A negative sum is rejected before anything is written.
            if (check[0] < 0) return "生成失败：预付款单金额不能为负";

            // This amount becomes both the master total and the single detail line, and is the
            // value the in-transaction check compares against.
            decimal total_amt = check[0];
            t_fm_charge_master master = new t_fm_charge_master();
            master.branch_no = current_branchNo;
            // The memo reads beginDate and endDate directly and formats them as month-day, so both
            // keys are expected here.
            master.memo = "返利账款生成，时间" + Convert.ToDateTime(conditions["beginDate"]).ToString("MM-dd") + "~" + Convert.ToDateTime(conditions["endDate"]).ToString("MM-dd");
            // The counterparty is the branch from the filter, while branch_no, branch_flag and
            // create_branch take the operator's current branch.
            master.supcust_no = branch_no;
            master.inout_flag = 1;
            master.is_internal = "0";
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.oper_id = current_operId;
            master.pay_date = master.oper_date;
            master.com_flag = "0";
            master.is_fl = "1";
            master.sheet_amt = total_amt;
            // The HB sheet number is requested with the filter branch and is also written into the
            // detail row and onto the settled flows.
            master.sheet_no = _sheetNoSrv.GetSheetNo("HB", branch_no);
            master.trans_no = "HB";
            master.branch_flag = current_branchNo;
            master.create_date = master.oper_date;
            master.create_branch = current_branchNo;
            master.create_operid = current_operId;
            // One YS line carries the full amount, so the detail total equals master.sheet_amt.
            var fm_detail = new List<t_fm_charge_detail>()
                {
                    new t_fm_charge_detail{row_id=1,
                        sheet_no=master.sheet_no,
                        sub_amt=total_amt,
                        charge_no="YS",
                        remark="",}
                };
            // The update reuses the query's filter text and parameter values, so it marks the same
            // set of flows that was summed. Flows written between the sum and this update also
            // match, so the settled total is compared with the sheet total before commit.
            string up_flow = "update t_fm_rebate_flow set flow_status = '1',ys_sheet_no = @ys_sheet_no where flow_status = '0'" + sb.ToString();
            // New SqlParameter objects are built for the UPDATE instead of reusing the query's,
            // since the same values must be bound to a second command.
            List<SqlParameter> upParams = paramValues.Select(p => new SqlParameter(p.Key, p.Value)).ToList();
            upParams.Add(new SqlParameter("@ys_sheet_no", master.sheet_no ?? ""));

            // Detail rows, the master row, the flow update and the check all run in this
            // transaction, so any failure leaves neither the sheet nor the status change.
            using (var trans = Repository.Database.BeginTransaction())
            {
                try
                {
                    if (fm_detail != null && fm_detail.Count > 0)
                    {
                        Repository.Add<t_fm_charge_detail>(fm_detail);
                        Repository.Save();
                    }
                    // The master is saved after its details; both use the sheet number already set
                    // on the master.
                    Repository.Add(master);
                    Repository.Save();
                    // Runs inside the open transaction, setting flow_status to 1 and stamping the
                    // new sheet number on every matching unsettled flow.
                    Repository.Database.ExecuteSqlCommand(up_flow, upParams.ToArray());
                    var settled = Repository.Database.SqlQuery<decimal>("select isnull(sum(rebate_amt),0) from t_fm_rebate_flow where ys_sheet_no = @ys_sheet_no", new SqlParameter("@ys_sheet_no", master.sheet_no ?? "")).ToList();
                    // Compares the amount actually stamped with this sheet number against the
                    // earlier sum; a difference means matching flows changed in between, so
                    // everything is undone.
                    if (settled.Count == 0 || settled[0] != total_amt)
                    {
                        trans.Rollback();
                        return "生成失败：数据已变化，请重试";
                    }
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back before rethrowing, so a failed save or update leaves no partial
                    // sheet.
                    trans.Rollback();
                    throw ex;
                }
            }
            // The empty string tells the caller the sheet was created and committed.
            return "";
        }
    }
}
