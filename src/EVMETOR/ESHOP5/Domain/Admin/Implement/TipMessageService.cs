/*
 * Builds the home page's reminder counts and sale figures by running SQL text over the sheet
 * master tables and t_rm_saleflow. Each query method creates a SqlParameter list, lets Scope and
 * SaleFlowWhere append their condition text and parameters to it, then runs the statement through
 * a new EvmetorRepository that is disposed at the end of the call. The reminder queries map their
 * rows through Tips into TipModData. The operId-only overloads first look up the operator's branch
 * with OperatorBranch. Period turns a dateFlag into a half-open day range, and Signed turns sales
 * and returns into signed amounts.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// The home page's reminders and sale figures. Reminders count the business sheets of
    /// t_im_sheet_master, t_pm_sheet_master and t_wm_sheet_master; sale figures read
    /// t_rm_saleflow.
    /// </summary>
    public class TipMessageService : ITipMessageService, IHomeSheetService
    {
        /// <summary>
        /// A menuId of "MENULIST" (after trimming) means "all menus", so the three-argument
        /// GetNoticeTip applies no menu filter for it.
        /// </summary>
        private const string MenuList = "MENULIST";
        /// <summary>
        /// A branch whose first four characters are this value gets no branch condition from Scope,
        /// so it sees every branch.
        /// </summary>
        private const string HeadOffice = "0000";

        #region reminders

        /// <summary>
        /// Runs both reminder queries and sums each list's MsgNum; for example, notice counts 3 and
        /// 2 plus one waiting count of 4 give NoticeNum 5, UnApproveNum 4 and three Msgs, with
        /// notices first.
        /// </summary>
        public MailMsgData GetMailMsgs(string operId, string tradeType, string branch, bool isArea, string branchArea)
        {
            List<TipModData> notices = GetNoticeTip(operId, branch, tradeType, null, null, null, isArea, branchArea);
            List<TipModData> waiting = GetUnApproveSheetTip(operId, branch, tradeType, null, null, null, isArea, branchArea);
            // MsgNum is the string Tips made from an int count, so int.Parse reads it back without
            // loss.
            return new MailMsgData
            {
                NoticeNum = notices.Sum(t => int.Parse(t.MsgNum)),
                UnApproveNum = waiting.Sum(t => int.Parse(t.MsgNum)),
                Msgs = notices.Concat(waiting).ToList()
            };
        }

        /// <summary>
        /// Counts approved im and pm sheets whose order_status is neither "2" nor "5" (a null
        /// status is treated as "0"). Rows are grouped by trans_no and sending branch, and the
        /// scope is applied to the receiving branch d_branch_no.
        /// </summary>
        public List<TipModData> GetNoticeTip(string operId, string branch, string tradeType, string dataGrant, string dataItemClsv,
            string dataItemBrandv, bool isArea, string branchAreav)
        {
            var parameters = new List<SqlParameter>();
            // The scope is on d_branch_no, the receiving side, while the result's param reports
            // branch_no, the sending side.
            string scope = Scope("s.d_branch_no", branch, isArea, branchAreav, parameters);
            // The scope text either is empty or begins with " AND", so it can follow the IS NOT
            // NULL condition directly.
            string sql = "SELECT s.trans_no AS menu_id, s.branch_no AS param, CAST(COUNT(1) AS INT) AS num FROM ("
                + " SELECT trans_no, branch_no, d_branch_no FROM t_im_sheet_master WHERE approve_flag = '1' AND ISNULL(order_status, '0') NOT IN ('2', '5')"
                + " UNION ALL SELECT trans_no, branch_no, d_branch_no FROM t_pm_sheet_master WHERE approve_flag = '1' AND ISNULL(order_status, '0') NOT IN ('2', '5')"
                + ") s WHERE s.d_branch_no IS NOT NULL" + scope
                + " GROUP BY s.trans_no, s.branch_no ORDER BY s.trans_no, s.branch_no";
            return Tips(sql, parameters);
        }

        /// <summary>
        /// A blank or unknown operator gives a null branch, and Scope adds no condition for a null
        /// branch, so every branch is counted.
        /// </summary>
        public List<TipModData> GetNoticeTip(string operId)
        {
            return GetNoticeTip(operId, OperatorBranch(operId), null, null, null, null, false, null);
        }

        /// <summary>
        /// Filters in memory after the query; Tips already trims MenuID and Param, so the trimmed
        /// arguments compare like with like.
        /// </summary>
        public List<TipModData> GetNoticeTip(string operId, string menuId, string param)
        {
            IEnumerable<TipModData> tips = GetNoticeTip(operId);
            if (!string.IsNullOrWhiteSpace(menuId) && menuId.Trim() != MenuList)
                tips = tips.Where(t => t.MenuID == menuId.Trim());
            if (!string.IsNullOrWhiteSpace(param))
                tips = tips.Where(t => t.Param == param.Trim());
            return tips.ToList();
        }

        /// <summary>
        /// Counts im, pm and wm sheets that are not approved (a null approve_flag counts as not
        /// approved) and whose order_status is not "5". Counts are grouped by trans_no only, so
        /// param is always empty; the scope is on the sheet's own branch_no.
        /// </summary>
        public List<TipModData> GetUnApproveSheetTip(string operId, string branch, string tradeType, string dataGrant,
            string dataItemClsv, string dataItemBrandv, bool isArea, string branchAreav)
        {
            var parameters = new List<SqlParameter>();
            string scope = Scope("s.branch_no", branch, isArea, branchAreav, parameters);
            string sql = "SELECT s.trans_no AS menu_id, '' AS param, CAST(COUNT(1) AS INT) AS num FROM ("
                + " SELECT trans_no, branch_no FROM t_im_sheet_master WHERE ISNULL(approve_flag, '0') <> '1' AND ISNULL(order_status, '0') <> '5'"
                + " UNION ALL SELECT trans_no, branch_no FROM t_pm_sheet_master WHERE ISNULL(approve_flag, '0') <> '1' AND ISNULL(order_status, '0') <> '5'"
                + " UNION ALL SELECT trans_no, branch_no FROM t_wm_sheet_master WHERE ISNULL(approve_flag, '0') <> '1' AND ISNULL(order_status, '0') <> '5'"
                + ") s WHERE s.trans_no IS NOT NULL" + scope
                + " GROUP BY s.trans_no ORDER BY s.trans_no";
            return Tips(sql, parameters);
        }

        public List<TipModData> GetUnApproveSheetTip(string operId)
        {
            return GetUnApproveSheetTip(operId, OperatorBranch(operId), null, null, null, null, false, null);
        }

        #endregion

        #region sale figures

        /// <summary>
        /// endDate is inclusive: one day is added to its date because SaleFlowWhere uses "&lt;
        /// end", so equal begin and end dates cover one whole day.
        /// </summary>
        public SaleStatistic SaleStatistics(DateTime beginDate, DateTime endDate, string branchNo)
        {
            var parameters = new List<SqlParameter>();
            string where = SaleFlowWhere(beginDate.Date, endDate.Date.AddDays(1), branchNo, parameters);
            // ISNULL(SUM(...), 0) turns "no rows" into 0 rather than null, and Signed lets returns
            // reduce both totals.
            string sql = "SELECT CAST(ISNULL(SUM(" + Signed("f.sale_money") + "), 0) AS DECIMAL(18, 2)) AS SaleAmt,"
                + " CAST(ISNULL(SUM(" + Signed(Profit) + "), 0) AS DECIMAL(18, 2)) AS SaleSaleProfitAmt"
                + " FROM t_rm_saleflow f" + where;
            using (var repository = new EvmetorRepository())
            {
                // An ungrouped aggregate yields one row; the fallback object only covers a query
                // that returns none.
                return repository.Database.SqlQuery<SaleStatistic>(sql, parameters.ToArray()).FirstOrDefault() ?? new SaleStatistic();
            }
        }

        /// <summary>
        /// Period gives [begin, end) with end set to tomorrow; one day is subtracted because the
        /// other overload adds it back. For example, flag "1" yields today minus 6 through today,
        /// which is seven days.
        /// </summary>
        public SaleStatistic SaleStatistics(string operId, string dateFlag, string branchNo)
        {
            DateTime begin, end;
            Period(dateFlag, out begin, out end);
            return SaleStatistics(begin, end.AddDays(-1), branchNo);
        }

        /// <summary>
        /// Sums signed quantity, money and cost (quantity times cost_price, with a null cost
        /// treated as 0) per item. It keeps items whose cost exceeds their sales and returns the
        /// ten with the largest loss, ties ordered by item_no. Items missing from t_bd_item_info
        /// get an empty name through the LEFT JOIN.
        /// </summary>
        public List<LossDTO> GetLossList(string operId, string dateFlag, string branchNo)
        {
            DateTime begin, end;
            Period(dateFlag, out begin, out end);
            var parameters = new List<SqlParameter>();
            string sql = "SELECT TOP 10 t.item_no, ISNULL(i.item_name, '') AS item_name, t.sale_qty, t.sale_amt, t.cost_amt,"
                + " t.cost_amt - t.sale_amt AS loss_amt FROM ("
                + " SELECT f.item_no, CAST(SUM(" + Signed("f.sale_qnty") + ") AS DECIMAL(18, 4)) AS sale_qty,"
                + " CAST(SUM(" + Signed("f.sale_money") + ") AS DECIMAL(18, 2)) AS sale_amt,"
                + " CAST(SUM(" + Signed("f.sale_qnty * ISNULL(f.cost_price, 0)") + ") AS DECIMAL(18, 2)) AS cost_amt"
                + " FROM t_rm_saleflow f" + SaleFlowWhere(begin, end, branchNo, parameters) + " GROUP BY f.item_no) t"
                + " LEFT JOIN t_bd_item_info i ON i.item_no = t.item_no"
                + " WHERE t.cost_amt > t.sale_amt ORDER BY t.cost_amt - t.sale_amt DESC, t.item_no";
            using (var repository = new EvmetorRepository())
            {
                return repository.Database.SqlQuery<LossDTO>(sql, parameters.ToArray()).ToList();
            }
        }

        /// <summary>
        /// Per operator, gives the signed sale money and the number of distinct flow_no values over
        /// every row in the range, whatever its sell_way. Operators missing from t_sys_operator get
        /// an empty name.
        /// </summary>
        public List<PosOperateDTO> GetPosOperateList(string operId, string dateFlag, string branchNo)
        {
            DateTime begin, end;
            Period(dateFlag, out begin, out end);
            var parameters = new List<SqlParameter>();
            string sql = "SELECT t.oper_id, ISNULL(o.oper_name, '') AS oper_name, t.sale_amt, t.bill_count FROM ("
                + " SELECT f.oper_id, CAST(SUM(" + Signed("f.sale_money") + ") AS DECIMAL(18, 2)) AS sale_amt,"
                + " CAST(COUNT(DISTINCT f.flow_no) AS INT) AS bill_count"
                + " FROM t_rm_saleflow f" + SaleFlowWhere(begin, end, branchNo, parameters) + " GROUP BY f.oper_id) t"
                + " LEFT JOIN t_sys_operator o ON o.oper_id = t.oper_id"
                + " ORDER BY t.sale_amt DESC, t.oper_id";
            using (var repository = new EvmetorRepository())
            {
                return repository.Database.SqlQuery<PosOperateDTO>(sql, parameters.ToArray()).ToList();
            }
        }

        #endregion

        #region helpers

        /// <summary>
        /// Sale money less quantity times cost price, with a null cost price taken as 0; it is
        /// always wrapped in Signed, so returns reduce profit.
        /// </summary>
        private const string Profit = "f.sale_money - f.sale_qnty * ISNULL(f.cost_price, 0)";

        /// <summary>A sale counts as is, a return negated, any other sell_way not at all.</summary>
        private static string Signed(string value)
        {
            // The expression is pasted in twice and must refer to the alias f; for example, a row
            // with sell_way 'B' and sale_money 10 adds -10.
            return "CASE f.sell_way WHEN 'A' THEN " + value + " WHEN 'B' THEN -(" + value + ") ELSE 0 END";
        }

        /// <summary>
        /// The period a dateFlag names, as [begin, end): "1" the last seven days, "2" this month,
        /// "3" this year, anything else today.
        /// </summary>
        internal static void Period(string dateFlag, out DateTime begin, out DateTime end)
        {
            // Uses the local DateTime.Today; a null or unknown flag, including "0", gives just
            // today, as [today, tomorrow).
            DateTime today = DateTime.Today;
            end = today.AddDays(1);
            switch ((dateFlag ?? string.Empty).Trim())
            {
                case "1":
                    begin = today.AddDays(-6);
                    break;
                case "2":
                    begin = new DateTime(today.Year, today.Month, 1);
                    break;
                case "3":
                    begin = new DateTime(today.Year, 1, 1);
                    break;
                default:
                    begin = today;
                    break;
            }
        }

        /// <summary>
        /// The parameter names are fixed, so this can be called only once per parameter list; the
        /// branch scope here never uses an area.
        /// </summary>
        private static string SaleFlowWhere(DateTime begin, DateTime end, string branchNo, List<SqlParameter> parameters)
        {
            parameters.Add(new SqlParameter("@begin_date", begin));
            parameters.Add(new SqlParameter("@end_date", end));
            return " WHERE f.oper_date >= @begin_date AND f.oper_date < @end_date" + Scope("f.branch_no", branchNo, false, null, parameters);
        }

        /// <summary>
        /// The branch condition on column: none at head office, the branches of the area at an
        /// area login, else the branch's own number and its warehouses (the first four characters).
        /// </summary>
        private static string Scope(string column, string branch, bool isArea, string areaNo, List<SqlParameter> parameters)
        {
            // Needs both isArea and a non-blank area number. LIKE 'area%' matches every branch
            // class starting with that number, and otherwise the branch rule below applies.
            if (isArea && !string.IsNullOrWhiteSpace(areaNo))
            {
                parameters.Add(new SqlParameter("@scope_area", areaNo.Trim() + "%"));
                return " AND LEFT(" + column + ", 4) IN (SELECT b.branch_no FROM t_bd_branch_info b WHERE b.branch_clsno LIKE @scope_area)";
            }
            // Only the first four characters are compared. For example, "000101" becomes "0001"
            // and matches column values starting with "0001", while "0000" or a blank branch
            // returns no condition.
            string own = string.IsNullOrWhiteSpace(branch) ? string.Empty : branch.Trim();
            if (own.Length > 4)
                own = own.Substring(0, 4);
            if (own.Length == 0 || own == HeadOffice)
                return string.Empty;
            // The names @scope_branch and @scope_area are fixed, so each query can call Scope only
            // once.
            parameters.Add(new SqlParameter("@scope_branch", own));
            return " AND LEFT(" + column + ", 4) = @scope_branch";
        }

        /// <summary>
        /// Returns null for a blank id or an unknown operator, which Scope treats as no
        /// restriction.
        /// </summary>
        private static string OperatorBranch(string operId)
        {
            if (string.IsNullOrWhiteSpace(operId))
                return null;
            string id = operId.Trim();
            using (var repository = new EvmetorRepository())
            {
                return repository.t_sys_operator.Where(e => e.oper_id == id).Select(e => e.branch_no).FirstOrDefault();
            }
        }

        /// <summary>
        /// ToList runs the SQL first, so the mapping, with its trimming and int-to-string
        /// conversion, happens in memory.
        /// </summary>
        private static List<TipModData> Tips(string sql, List<SqlParameter> parameters)
        {
            using (var repository = new EvmetorRepository())
            {
                return repository.Database.SqlQuery<TipRow>(sql, parameters.ToArray()).ToList()
                    .Select(r => new TipModData
                    {
                        MenuID = (r.menu_id ?? string.Empty).Trim(),
                        Param = (r.param ?? string.Empty).Trim(),
                        MsgNum = r.num.ToString(),
                        IsShow = r.num > 0
                    }).ToList();
            }
        }

        /// <summary>
        /// The property names match the SQL column aliases menu_id, param and num, which SqlQuery
        /// maps by name.
        /// </summary>
        internal sealed class TipRow
        {
            public string menu_id { get; set; }

            public string param { get; set; }

            public int num { get; set; }
        }

        #endregion
    }
}
