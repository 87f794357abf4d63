using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// 供应商对账单 (DZ): the branch, the supplier, a period that does not end before it starts, and item lines.
    /// </summary>
    public class DZValidator : SheetContentValidator<t_fm_recpay_ly_master, t_fm_recpay_dz_detail>
    {
        protected override bool CheckContent(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.sup_no, "sup_no", "供应商不能为空！", ref err, focus)
                && SheetRules.Period(master.start_date, master.end_date, "end_date", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, null, null, ref err, focus);
        }
    }
}
