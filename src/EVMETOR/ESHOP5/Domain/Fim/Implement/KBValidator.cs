/*
 * Checks a KB sheet: a branch and a supplier (supcust_no) on the master, then its item lines by
 * item_no and new_price.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// 扣补单 (KB): the branch, the supplier and item lines.
    /// </summary>
    public class KBValidator : SheetContentValidator<t_kb_sheet_master, t_kb_sheet_detail>
    {
        protected override bool CheckContent(t_kb_sheet_master master, List<t_kb_sheet_detail> details, ref string err, FocusHelper focus)
        {
            // ItemLines gets item_no, null for the second selector and new_price for the price,
            // with priceField named "new_price". It runs only after both master fields pass.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.supcust_no, "supcust_no", "供应商不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, null, d => d.new_price, ref err, focus, priceField: "new_price");
        }
    }
}
