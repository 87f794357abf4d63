using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Bas.Implement
{
    /// <summary>
    /// 自动调价单 (PA): the branch, a period that does not end before it starts, and rule lines that name the
    /// price they set.
    /// </summary>
    public class PAValidator : SheetContentValidator<t_pc_price_auto_master, t_pc_price_auto_detail>, IPAValidator
    {
        protected override bool CheckContent(t_pc_price_auto_master master, List<t_pc_price_auto_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Period(master.start_date, master.end_date, "end_date", ref err, focus)
                && SheetRules.LinesFilled(details, d => d.price_type, "price_type", "价格类型", ref err, focus);
        }
    }
}
