/*
 * Checks 组合拆分单 sheets. The master needs a branch, a combined item and a quantity that is not
 * negative; only then are the component lines checked.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// 组合拆分单 (CS): the branch, the combined item with no negative quantity, and component lines.
    /// </summary>
    public class CSValidator : SheetContentValidator<t_im_comb_split_master, t_im_comb_split_detail>, ICSValidator
    {
        protected override bool CheckContent(t_im_comb_split_master master, List<t_im_comb_split_detail> details, ref string err, FocusHelper focus)
        {
            // The positional "qty" and "price" name the line fields to the rule, matching the
            // selectors d.qty and d.price. The master's own qty is checked before any line.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.item_no, "item_no", "组合商品不能为空！", ref err, focus)
                && SheetRules.NotNegative(master.qty, "qty", "组合商品数量", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.qty, d => d.price, ref err, focus, "qty", "price");
        }
    }
}
