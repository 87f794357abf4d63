/*
 * Builds the rows of the pickers a sheet uses to choose its source sheet (voucher), each marked
 * with whether a sheet in t_im_sheet_master already names it as voucher_no. Of maps a page of
 * masters to DTOs, then fills branch names, supplier names and the used flags in memory from three
 * batched queries, one per lookup, not one per row. OfPI reuses Of and only adds SheetDate.
 * PmVouchers and ImVouchers instead return unexecuted queries that do those lookups as correlated
 * subqueries, so the caller can page or sort before they run.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// The sheet-number lists the distribution sheets pick a source sheet (voucher) from: each master of the page
    /// as a GARRITIXSheetNoDTO1 (or a subclass) with the names of its branches and supplier and whether a
    /// distribution sheet (t_im_sheet_master.voucher_no) already names it.
    /// </summary>
    public static class SheetNoLists
    {
        /// <summary>
        /// TDto needs a parameterless constructor so the projection can create it; the result is
        /// List&lt;object&gt; so callers with different DTO types can share it.
        /// </summary>
        public static List<object> Of<TDto>(EvmetorRepository repo, IEnumerable<BaseBusinessMaster> masters) where TDto : GARRITIXSheetNoDTO1, new()
        {
            List<BaseBusinessMaster> rows = masters.ToList();
            // sheet_no is trimmed, and null becomes empty, because the trimmed value is the key
            // the used check compares against.
            List<TDto> dtos = rows.Select(m => new TDto
            {
                sheet_no = (m.sheet_no ?? string.Empty).Trim(),
                trans_no = m.trans_no,
                branch_no = m.branch_no,
                d_branch_no = Column(m, "d_branch_no"),
                supcust_no = Column(m, "supcust_no"),
                sheet_amt = m.sheet_amt,
                order_status = Column(m, "order_status"),
                oper_id = m.oper_id,
                oper_date = m.oper_date,
                work_date = m.work_date,
                memo = m.memo
            }).ToList();
            // Issuing and receiving branch numbers go into one distinct, null-free list, so a
            // single query fetches every name the page needs.
            List<string> branches = dtos.Select(d => d.branch_no).Concat(dtos.Select(d => d.d_branch_no)).Where(b => b != null).Distinct().ToList();
            // ToList runs the query before grouping; GroupBy with First keeps one name per
            // branch_no, so a repeated branch row cannot make ToDictionary throw on a duplicate
            // key.
            Dictionary<string, string> branchNames = repo.t_bd_branch_info.Where(b => branches.Contains(b.branch_no))
                .Select(b => new { b.branch_no, b.branch_name }).ToList().GroupBy(b => b.branch_no).ToDictionary(g => g.Key, g => g.First().branch_name);
            // Supplier numbers are collected the same way: null-free and distinct.
            List<string> sups = dtos.Select(d => d.supcust_no).Where(s => s != null).Distinct().ToList();
            // As with branches, a repeated supcust_no row keeps its first sup_name.
            Dictionary<string, string> supNames = repo.t_bd_supcust_info.Where(s => sups.Contains(s.supcust_no))
                .Select(s => new { s.supcust_no, s.sup_name }).ToList().GroupBy(s => s.supcust_no).ToDictionary(g => g.Key, g => g.First().sup_name);
            List<string> nos = dtos.Select(d => d.sheet_no).ToList();
            // Stored voucher numbers are trimmed in memory before going into the set, so a stored
            // "A1  " counts as using sheet "A1".
            HashSet<string> used = new HashSet<string>(repo.t_im_sheet_master.Where(x => nos.Contains(x.voucher_no)).Select(x => x.voucher_no).ToList().Select(v => v.Trim()));
            foreach (TDto d in dtos)
            {
                // A null number, or one with no matching branch row, yields an empty string rather
                // than null.
                d.branch_name = d.branch_no != null && branchNames.ContainsKey(d.branch_no) ? branchNames[d.branch_no] : string.Empty;
                d.d_branch_name = d.d_branch_no != null && branchNames.ContainsKey(d.d_branch_no) ? branchNames[d.d_branch_no] : string.Empty;
                d.supply_name = d.supcust_no != null && supNames.ContainsKey(d.supcust_no) ? supNames[d.supcust_no] : string.Empty;
                // The flag and its text are both read from the same set, so they always agree.
                d.Used_Voucher = used.Contains(d.sheet_no) ? "1" : "0";
                d.Used_VoucherText = used.Contains(d.sheet_no) ? "已引用" : "未引用";
            }
            // Cast to object yields the shared List<object> shape.
            return dtos.Cast<object>().ToList();
        }

        /// <summary>The purchase receipts (PI) of the page, each with its work date as SheetDate.</summary>
        public static List<object> OfPI(EvmetorRepository repo, IEnumerable<BaseBusinessMaster> masters)
        {
            // The foreach cast below holds because Of created SheetNoPIDTO instances.
            List<object> rows = Of<SheetNoPIDTO>(repo, masters);
            foreach (SheetNoPIDTO row in rows) row.SheetDate = row.work_date;
            return rows;
        }

        /// <summary>
        /// Reads a string property by name through reflection, for columns the declared master type
        /// does not expose; it returns null when the runtime type lacks the property.
        /// </summary>
        private static string Column(object master, string name)
        {
            var p = master.GetType().GetProperty(name);
            // A property whose value is not a string also yields null.
            return p == null ? null : p.GetValue(master, null) as string;
        }

        /// <summary>
        /// The open, approved sheets of a type in t_pm_sheet_master (requisitions DY, pre-orders YD, receipts PI) whose
        /// number holds the query text, as voucher rows; Used_Voucher tells whether a distribution sheet names it.
        /// </summary>
        public static IQueryable<T> PmVouchers<T>(EvmetorRepository repo, string transNo, string query) where T : DOVoucherNoDTO, new()
        {
            // A null query counts as empty, and empty text turns the number and memo filter off.
            string text = (query ?? string.Empty).Trim();
            // Keeps only approved sheets of the given trans_no whose order_status is null, "0",
            // "1" or "3"; nothing runs until the caller enumerates.
            return from m in repo.t_pm_sheet_master
                   where m.trans_no == transNo && m.approve_flag == "1"
                         && (m.order_status == null || m.order_status == "0" || m.order_status == "1" || m.order_status == "3")
                         && (text == "" || m.sheet_no.Contains(text) || m.memo.Contains(text))
                   select new T
                   {
                       // Names come from FirstOrDefault subqueries, so a missing branch or
                       // supplier gives null here, not the empty string Of uses; can_do is true
                       // exactly when Used_Voucher is "0".
                       sheet_no = m.sheet_no,
                       trans_no = m.trans_no,
                       branch_no = m.branch_no,
                       branch_name = repo.t_bd_branch_info.Where(b => b.branch_no == m.branch_no).Select(b => b.branch_name).FirstOrDefault(),
                       d_branch_no = m.d_branch_no,
                       d_branch_name = repo.t_bd_branch_info.Where(b => b.branch_no == m.d_branch_no).Select(b => b.branch_name).FirstOrDefault(),
                       supply_name = repo.t_bd_supcust_info.Where(s => s.supcust_no == m.supcust_no).Select(s => s.sup_name).FirstOrDefault(),
                       order_status = m.order_status,
                       work_date = m.work_date,
                       memo = m.memo,
                       Used_Voucher = repo.t_im_sheet_master.Any(x => x.voucher_no == m.sheet_no) ? "1" : "0",
                       Used_VoucherText = repo.t_im_sheet_master.Any(x => x.voucher_no == m.sheet_no) ? "已引用" : "未引用",
                       can_do = !repo.t_im_sheet_master.Any(x => x.voucher_no == m.sheet_no)
                   };
        }

        /// <summary>The open, approved transfer requests (AP, t_im_sheet_master) whose number holds the query text, as voucher rows.</summary>
        /// <param name="agreedFor">when given, only the requests of that branch (d_branch_no) the head office agreed to (other_appr_flag "1")</param>
        public static IQueryable<T> ImVouchers<T>(EvmetorRepository repo, string query, string agreedFor = null) where T : DOVoucherNoDTO, new()
        {
            // As in PmVouchers, null or blank query text disables the text filter.
            string text = (query ?? string.Empty).Trim();
            // trans_no is fixed to "AP"; a null agreedFor skips the branch filter, otherwise
            // d_branch_no must equal it and other_appr_flag must be "1".
            return from m in repo.t_im_sheet_master
                   where m.trans_no == "AP" && m.approve_flag == "1"
                         && (agreedFor == null || (m.d_branch_no == agreedFor && m.other_appr_flag == "1"))
                         && (m.order_status == null || m.order_status == "0" || m.order_status == "1" || m.order_status == "3")
                         && (text == "" || m.sheet_no.Contains(text) || m.memo.Contains(text))
                   select new T
                   {
                       // Same projection as PmVouchers, so both feed the same DOVoucherNoDTO
                       // columns.
                       sheet_no = m.sheet_no,
                       trans_no = m.trans_no,
                       branch_no = m.branch_no,
                       branch_name = repo.t_bd_branch_info.Where(b => b.branch_no == m.branch_no).Select(b => b.branch_name).FirstOrDefault(),
                       d_branch_no = m.d_branch_no,
                       d_branch_name = repo.t_bd_branch_info.Where(b => b.branch_no == m.d_branch_no).Select(b => b.branch_name).FirstOrDefault(),
                       supply_name = repo.t_bd_supcust_info.Where(s => s.supcust_no == m.supcust_no).Select(s => s.sup_name).FirstOrDefault(),
                       order_status = m.order_status,
                       work_date = m.work_date,
                       memo = m.memo,
                       Used_Voucher = repo.t_im_sheet_master.Any(x => x.voucher_no == m.sheet_no) ? "1" : "0",
                       Used_VoucherText = repo.t_im_sheet_master.Any(x => x.voucher_no == m.sheet_no) ? "已引用" : "未引用",
                       can_do = !repo.t_im_sheet_master.Any(x => x.voucher_no == m.sheet_no)
                   };
        }
    }
}
