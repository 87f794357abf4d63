/*
 * Checks a customer sales sheet: branch, customer, then item lines, with the earliest failing rule
 * deciding the error and focus.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Wsm.Implement
{
    /// <summary>
    /// 客户销售单 (SS, also US): the branch, the customer and item lines.
    /// </summary>
    public class SSValidator : SheetContentValidator<t_wm_sheet_master, t_wm_sheet_detail>
    {
        protected override bool CheckContent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err, FocusHelper focus)
        {
            // Line rules run only once the branch and customer are both present.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.supcust_no, "supcust_no", "客户不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.real_qty, d => d.valid_price, ref err, focus);
        }
    }
}
