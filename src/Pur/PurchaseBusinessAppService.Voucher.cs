using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// The distribution receipts (配送入库, DI: t_im_sheet_master / t_im_sheet_detail) that a
    /// purchase return is made against: the picker's rows, their lines as return lines, and the
    /// login branch the pickers limit by.
    /// </summary>
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>
    {
        /// <summary>The branch's archive row; null when there is none.</summary>
        protected t_bd_branch_info GetBranchInfo(string branchNo)
        {
            return Repository.t_bd_branch_info.FirstOrDefault(b => b.branch_no == branchNo);
        }

        /// <summary>
        /// 单号列表 of distribution receipts: the number, the sending (branch) and receiving
        /// (d_branch) warehouses with their names, the date and the remark.
        /// </summary>
        protected List<object> Convert2DISheetNoDTO(IQueryable<t_im_sheet_master> masters)
        {
            List<t_im_sheet_master> sheets = masters.ToList();
            List<string> branchNos = sheets.Select(m => m.branch_no).Concat(sheets.Select(m => m.d_branch_no)).Distinct().ToList();
            Dictionary<string, string> names = Repository.t_bd_branch_info.Where(b => branchNos.Contains(b.branch_no))
                .ToList().GroupBy(b => b.branch_no).ToDictionary(g => g.Key, g => g.First().branch_name);
            return sheets.Select(m => (object)new Dictionary<string, object>
            {
                { "sheet_no", (m.sheet_no ?? string.Empty).Trim() },
                { "branch_no", m.branch_no },
                { "branch_name", m.branch_no != null && names.ContainsKey(m.branch_no) ? names[m.branch_no] : null },
                { "d_branch_no", m.d_branch_no },
                { "d_branch_name", m.d_branch_no != null && names.ContainsKey(m.d_branch_no) ? names[m.d_branch_no] : null },
                { "oper_date", m.oper_date },
                { "memo", m.memo }
            }).ToList();
        }

        /// <summary>引单明细 of a distribution receipt: its lines as new lines of this sheet.</summary>
        protected List<TDetailDTO> ConvertVoucher2DIDetailDTO(IQueryable<t_im_sheet_detail> details)
        {
            return ConvertVoucher2DetailDTO(details);
        }
    }
}
