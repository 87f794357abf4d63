/*
 * Checks a DO sheet: the sending and receiving branch numbers must both be present and must
 * differ, then the item lines are checked, and the first rule that fails stops the rest.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Implement
{
    /// <summary>
    /// 直调出库单 (DO): the sending and receiving branches, which differ, and item lines.
    /// </summary>
    public class DOValidator : SheetContentValidator<t_im_sheet_master, t_im_sheet_detail>, IDOValidator
    {
        /// <summary>
        /// The order of the &amp;&amp; chain decides what is reported: an empty number is caught
        /// before the comparison, and a sheet whose two branches are the same is refused before any
        /// line is read.
        /// </summary>
        protected override bool CheckContent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.d_branch_no, "d_branch_no", "对方机构不能为空！", ref err, focus)
                && SheetRules.DifferentBranches(master.branch_no, master.d_branch_no, ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.real_qty, d => d.valid_price, ref err, focus);
        }
    }
}
