using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Prc.Implement
{
    /// <summary>
    /// 配送清单 (delivery plan): a period that does not end before it starts, and item lines
    /// with no negative scheme price.
    /// </summary>
    public class PDeliveryValidator : PDeliveryBusinessValidator<t_pd_sheet_master, t_pd_sheet_detail>
    {
        protected override bool CheckContent(t_pd_sheet_master master, List<t_pd_sheet_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Period(master.start_date, master.end_date, "end_date", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, null, d => d.scheme_price, ref err, focus, priceField: "scheme_price");
        }
    }
}
