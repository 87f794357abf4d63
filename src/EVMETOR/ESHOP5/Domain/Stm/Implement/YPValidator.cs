/*
 * Checks 盘点记录单 count records. Each one needs a branch and item lines whose count is c_qty, with no
 * price checked. After that, f_qty and m_qty on every line must not be negative.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// 盘点记录单 (YP): the branch and count lines with an item and no negative count.
    /// </summary>
    public class YPValidator : SheetContentValidator<t_im_checkrecord_master, t_im_checkrecord_detail>, IYPValidator
    {
        protected override bool CheckContent(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, ref string err, FocusHelper focus)
        {
            // The null price selector leaves prices out of the line rule. f_qty and m_qty share
            // the label 数量 and differ only in the field name given to focus.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.c_qty, null, ref err, focus, "c_qty")
                && SheetRules.NotNegative(details, d => d.f_qty, "f_qty", "数量", ref err, focus)
                && SheetRules.NotNegative(details, d => d.m_qty, "m_qty", "数量", ref err, focus);
        }
    }
}
