/*
 * Checks the content of an MK sheet: the master must name a branch, and the detail lines go
 * through the shared item-line rule on item number, real quantity and valid price.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Lantelin.Implement
{
    /// <summary>
    /// MK sheet: the branch and item lines.
    /// </summary>
    public class MKValidator : SheetContentValidator<t_ms_sheet_master, t_ms_sheet_detail>, IMKValidator
    {
        protected override bool CheckContent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string err, FocusHelper focus)
        {
            // The && chain short-circuits, so a sheet with no branch fails on that rule and the
            // item-line rule is never called for it.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.real_qty, d => d.valid_price, ref err, focus);
        }
    }
}
