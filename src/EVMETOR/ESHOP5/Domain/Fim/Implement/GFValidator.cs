using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// 返利方案单 (GF): the branch, a period that does not end before it starts, and lines with no negative
    /// rebate rate.
    /// </summary>
    public class GFValidator : SheetContentValidator<t_fm_rebate_master, t_fm_rebate_detail>, IGFValidator
    {
        protected override bool CheckContent(t_fm_rebate_master master, List<t_fm_rebate_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Period(master.begin_date, master.end_date, "end_date", ref err, focus)
                && SheetRules.HasLines(details, ref err)
                && SheetRules.NotNegative(details, d => d.rebate_rate, "rebate_rate", "返利比例", ref err, focus);
        }
    }
}
