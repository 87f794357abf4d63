/*
 * Builds the SQL and parameters behind two lists: items sent to scales, and the scale settings of
 * items. It also turns approved price-change sheets into plain key-value rows, and builds and
 * writes transfer rows and scale settings. Each SQL builder appends a filter clause only when
 * HasCondition finds a non-blank value for its key, and the matching parameter builder adds the
 * parameter under the same test. Both must therefore get the same conditions dictionary and change
 * together. The save methods stage rows through Repository and return true when Save returns more
 * than zero.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Scale
{
    /// <summary>
    /// The queries and writes the scale service's pages call: the list of items sent to scales
    /// (t_bd_scale_transfer_flow), the scale settings of items (t_rm_balance_info), and the
    /// price-change sheets whose items can be sent.
    /// </summary>
    public partial class WeighingScaleAppService
    {
        /// <summary>
        /// Items sent to scales, with branch, scale and item names. Filters: branch_no and
        /// item_no (prefix), scale_code, down_flag, beginDate/endDate on oper_date.
        /// </summary>
        protected string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // WHERE 1=1 lets every optional filter be appended as " AND ..." without tracking
            // which one comes first. The LEFT JOINs keep transfer rows whose branch, scale or item
            // has no match, with null names. The operator, branch, trade-type and area arguments
            // play no part in this query.
            var sql = new StringBuilder(@"SELECT a.id, a.branch_no, b.branch_name, a.scale_code, c.scale_name, a.item_no, d.item_name,
                d.sale_price, d.measure_flag, a.down_flag, a.oper_date, a.down_date, a.department_no
                FROM t_bd_scale_transfer_flow a
                LEFT JOIN t_bd_branch_info b ON b.branch_no = a.branch_no
                LEFT JOIN t_bd_scale_info c ON c.scale_code = a.scale_code
                LEFT JOIN t_bd_item_info d ON d.item_no = a.item_no
                WHERE 1=1");
            // Branch and item are prefix matches. The trailing % is added to the parameter value
            // in GetParams, not written into the SQL.
            if (HasCondition(conditions, "branch_no")) sql.Append(" AND a.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "scale_code")) sql.Append(" AND a.scale_code = @scale_code");
            if (HasCondition(conditions, "item_no")) sql.Append(" AND a.item_no LIKE @item_no");
            if (HasCondition(conditions, "down_flag")) sql.Append(" AND a.down_flag = @down_flag");
            // beginDate is inclusive and endDate exclusive. GetParams moves endDate to the next
            // midnight, so an endDate of day D keeps rows up to the end of D.
            if (HasCondition(conditions, "beginDate")) sql.Append(" AND a.oper_date >= @beginDate");
            if (HasCondition(conditions, "endDate")) sql.Append(" AND a.oper_date < @endDate");
            return sql.ToString();
        }

        /// <summary>The parameters of GetSqlString's filters.</summary>
        protected List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var pars = new List<SqlParameter>();
            // Each parameter is added under the same HasCondition test as its clause in
            // GetSqlString, so the SQL text and the parameter list stay in step.
            if (HasCondition(conditions, "branch_no")) pars.Add(new SqlParameter("@branch_no", Condition(conditions, "branch_no") + "%"));
            if (HasCondition(conditions, "scale_code")) pars.Add(new SqlParameter("@scale_code", Condition(conditions, "scale_code")));
            if (HasCondition(conditions, "item_no")) pars.Add(new SqlParameter("@item_no", Condition(conditions, "item_no") + "%"));
            if (HasCondition(conditions, "down_flag")) pars.Add(new SqlParameter("@down_flag", Condition(conditions, "down_flag")));
            // DateTime.Parse throws FormatException on a non-blank value that is not a date. .Date
            // drops any time, so the range starts at midnight.
            if (HasCondition(conditions, "beginDate")) pars.Add(new SqlParameter("@beginDate", DateTime.Parse(Condition(conditions, "beginDate")).Date));
            // The end date counts as a whole day.
            if (HasCondition(conditions, "endDate")) pars.Add(new SqlParameter("@endDate", DateTime.Parse(Condition(conditions, "endDate")).Date.AddDays(1)));
            return pars;
        }

        /// <summary>
        /// Items with scale settings (t_rm_balance_info) and their names and sale prices. Filters:
        /// item_no and item_clsno (prefix).
        /// </summary>
        protected string GetSqlItemString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The class filter reads the joined item row. A settings row with no matching item has
            // a null item_clsno, so the LIKE fails and the class filter drops it.
            var sql = new StringBuilder(@"SELECT a.item_no, d.item_name, d.sale_price, d.measure_flag, a.id, a.weighing, a.usedate, a.unit,
                a.tare, a.packtype, a.packweight, a.packerror, a.account, a.other1, a.other2, a.other3, a.other4, a.other5,
                a.other6, a.other7, a.other8, a.depart_no
                FROM t_rm_balance_info a
                LEFT JOIN t_bd_item_info d ON d.item_no = a.item_no
                WHERE 1=1");
            if (HasCondition(conditions, "item_no")) sql.Append(" AND a.item_no LIKE @item_no");
            if (HasCondition(conditions, "item_clsno")) sql.Append(" AND d.item_clsno LIKE @item_clsno");
            return sql.ToString();
        }

        /// <summary>The parameters of GetSqlItemString's filters.</summary>
        protected List<SqlParameter> GetItemParams(Dictionary<string, JToken> conditions)
        {
            var pars = new List<SqlParameter>();
            if (HasCondition(conditions, "item_no")) pars.Add(new SqlParameter("@item_no", Condition(conditions, "item_no") + "%"));
            if (HasCondition(conditions, "item_clsno")) pars.Add(new SqlParameter("@item_clsno", Condition(conditions, "item_clsno") + "%"));
            return pars;
        }

        /// <summary>The sheet-number list of the approved price-change sheets: number, date, branch and memo.</summary>
        protected List<object> Convert2SheetNoDTO(IQueryable<t_pc_price_flow_master> masters, string loginBranchNo)
        {
            // ToList runs the query once, and the projection then happens in memory. Each sheet
            // becomes a dictionary keyed by column name, with sheet_no trimmed and a null sheet_no
            // turned into an empty string. loginBranchNo is not used.
            return masters.ToList().Select(m => (object)new Dictionary<string, object>
            {
                { "sheet_no", (m.sheet_no ?? string.Empty).Trim() },
                { "oper_date", m.oper_date },
                { "branch_no", m.branch_no },
                { "memo", m.memo }
            }).ToList();
        }

        /// <summary>
        /// One transfer row for every item on every chosen scale. A scale without a branch is
        /// taken as the operator's branch.
        /// </summary>
        protected List<t_bd_scale_transfer_flow> CreateNewMaster(List<ScaleDTO> scales, List<ScaleDetailDTO> details, string branchNo)
        {
            // One timestamp is taken, so every row of a batch shares the same oper_date.
            var now = DateTime.Now;
            // This is a cross join: 3 scales and 4 items give 12 rows. An empty list on either
            // side gives an empty result, which SaveNew then refuses. New rows start with
            // down_flag "0" and no down_date. A null bartype or depart_no is stored as an empty
            // string.
            return (from s in scales
                    from d in details
                    select new t_bd_scale_transfer_flow
                    {
                        // Only a null or empty scale branch falls back to the operator's branch.
                        branch_no = string.IsNullOrEmpty(s.branch_no) ? branchNo : s.branch_no,
                        scale_code = s.scale_code,
                        scale_type = s.bartype ?? "",
                        item_no = d.item_no,
                        oper_date = now,
                        down_date = null,
                        down_flag = "0",
                        department_no = d.depart_no ?? ""
                    }).ToList();
        }

        /// <summary>Writes the transfer rows; refuses an empty list.</summary>
        protected bool SaveNew(List<t_bd_scale_transfer_flow> rows, ref string err)
        {
            // The check comes before Repository.Add, so nothing is staged when no scale or item
            // was chosen. err carries the message back to the caller.
            if (rows.Count == 0)
            {
                err = "请选择电子秤和商品！";
                return false;
            }
            Repository.Add(rows);
            return Repository.Save() > 0;
        }

        /// <summary>The scale settings of each given item.</summary>
        protected List<t_rm_balance_info> CreateNewBalanceInfo(List<ScaleDetailDTO> details)
        {
            // An empty tare or packweight becomes null, and any other value goes through TryDec.
            // All other fields are copied as given.
            return details.Select(d => new t_rm_balance_info
            {
                item_no = d.item_no,
                id = d.id,
                weighing = d.weighing,
                usedate = d.usedate,
                unit = d.unit,
                tare = string.IsNullOrEmpty(d.tare) ? (decimal?)null : d.tare.TryDec(),
                packtype = d.packtype,
                packweight = string.IsNullOrEmpty(d.packweight) ? (decimal?)null : d.packweight.TryDec(),
                packerror = d.packerror,
                account = d.account,
                other1 = d.other1,
                other2 = d.other2,
                other3 = d.other3,
                other4 = d.other4,
                other5 = d.other5,
                other6 = d.other6,
                other7 = d.other7,
                other8 = d.other8,
                depart_no = d.depart_no
            }).ToList();
        }

        /// <summary>Replaces the scale settings of the given items; refuses an empty list.</summary>
        protected bool SaveNewBalanceInfo(List<t_rm_balance_info> rows, ref string err)
        {
            if (rows.Count == 0)
            {
                err = "请选择商品！";
                return false;
            }
            // Each delete runs on the database at once, one command per row and separate from the
            // later Save. An item listed twice is deleted twice and then added twice.
            foreach (var row in rows)
                Repository.Database.ExecuteSqlCommand("DELETE FROM t_rm_balance_info WHERE item_no=@item_no", new SqlParameter("@item_no", row.item_no));
            Repository.Add(rows);
            return Repository.Save() > 0;
        }

        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            // Returns false for a null dictionary, a missing key, a null token, or a value that is
            // empty or only whitespace. ToObject<string> gives null for a JSON null, and the ?.
            // covers that case.
            return conditions != null && conditions.ContainsKey(key) && conditions[key] != null
                && !string.IsNullOrEmpty(conditions[key].ToObject<string>()?.Trim());
        }

        private static string Condition(Dictionary<string, JToken> conditions, string key)
        {
            // This does no null checks. It is only safe after HasCondition has returned true for
            // the same key.
            return conditions[key].ToObject<string>().Trim();
        }
    }
}
