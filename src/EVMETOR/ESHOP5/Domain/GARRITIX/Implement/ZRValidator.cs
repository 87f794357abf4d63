/*
 * Checks a ZR sheet in a fixed order: the branch, then the supplier number, then the item lines,
 * stopping at the first failure.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Implement
{
    /// <summary>
    /// 赠品收货单 (ZR): the branch, the supplier and item lines.
    /// </summary>
    public class ZRValidator : SheetContentValidator<t_zm_sheet_master, t_zm_sheet_detail>
    {
        /// <summary>
        /// Each rule runs only when every earlier one has passed, so err holds the first failure
        /// and the lines are read only when both numbers are present.
        /// </summary>
        protected override bool CheckContent(t_zm_sheet_master master, List<t_zm_sheet_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.supcust_no, "supcust_no", "供应商不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.real_qty, d => d.valid_price, ref err, focus);
        }
    }
}
