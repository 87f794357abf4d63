/*
 * Checks an FB sheet's content: the master must name a branch, and the sheet must have detail
 * lines.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// 礼券优惠分摊结算单 (FB): the branch and at least one line.
    /// </summary>
    public class FBValidator : SheetContentValidator<t_fm_recpay_ft_master, t_fm_recpay_ft_detail>
    {
        protected override bool CheckContent(t_fm_recpay_ft_master master, List<t_fm_recpay_ft_detail> details, ref string err, FocusHelper focus)
        {
            // The && chain short-circuits, so a missing branch is reported and the lines are not
            // checked; no supplier is required on this sheet.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.HasLines(details, ref err);
        }
    }
}
