/*
 * Checks an RP sheet: a trading partner in supcust_no and at least one detail line.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// 收付款单 (RP): the trading partner and at least one line.
    /// </summary>
    public class RPValidator : SheetContentValidator<t_fm_recpay_master, t_fm_recpay_detail>
    {
        protected override bool CheckContent(t_fm_recpay_master master, List<t_fm_recpay_detail> details, ref string err, FocusHelper focus)
        {
            // A missing partner sets the 往来单位 message and stops before the line check; no branch
            // is required on this sheet.
            return SheetRules.Required(master.supcust_no, "supcust_no", "往来单位不能为空！", ref err, focus)
                && SheetRules.HasLines(details, ref err);
        }
    }
}
