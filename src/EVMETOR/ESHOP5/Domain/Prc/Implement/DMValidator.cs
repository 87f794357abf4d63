using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Prc.Implement
{
    /// <summary>
    /// DM促销单 (DM): a period that does not end before it starts, and item lines with no negative promotion
    /// price or limit.
    /// </summary>
    public class DMValidator : SheetContentValidator<t_dm_sheet_master, t_dm_sheet_detail>
    {
        protected override bool CheckContent(t_dm_sheet_master master, List<t_dm_sheet_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Period(master.start_date, master.end_date, "end_date", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.limit_qty, d => d.spec_saleprice, ref err, focus, "limit_qty", "spec_saleprice");
        }
    }
}
