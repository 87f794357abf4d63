/*
 * Checks 现金收支单 cash sheets. The master must name a branch first, and then every detail line must
 * carry a fee_code.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Rtm.Implement
{
    /// <summary>
    /// 现金收支单 (AO): the branch and lines that name their fee item.
    /// </summary>
    public class AOValidator : SheetContentValidator<t_fm_cash_master, t_fm_cash_detail>
    {
        protected override bool CheckContent(t_fm_cash_master master, List<t_fm_cash_detail> details, ref string err, FocusHelper focus)
        {
            // While the branch is missing, the lines are never looked at. 费用项目 is the label the
            // line rule uses for a line with no fee_code.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.LinesFilled(details, d => d.fee_code, "fee_code", "费用项目", ref err, focus);
        }
    }
}
