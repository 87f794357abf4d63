using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Pur.Implement
{
    /// <summary>
    /// 供应商进价调整单 (PF): the supplier, a period that does not end before it starts, and item lines whose new
    /// price is not negative.
    /// </summary>
    public class PFValidator : SheetContentValidator<t_pf_sheet_master, t_pf_sheet_detail>
    {
        protected override bool CheckContent(t_pf_sheet_master master, List<t_pf_sheet_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.supcust_no, "supcust_no", "供应商不能为空！", ref err, focus)
                && SheetRules.Period(master.start_date, master.end_date, "end_date", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, null, d => d.new_price, ref err, focus, priceField: "new_price");
        }
    }
}
