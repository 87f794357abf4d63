using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// 供应商付款单 (CP): the branch, the supplier and at least one line (at approval the supplier and the lines).
    /// </summary>
    public class CPValidator : SheetContentValidator<t_fm_recpay_gx_master, t_fm_recpay_detail>
    {
        protected override bool CheckContent(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.sup_no, "sup_no", "供应商不能为空！", ref err, focus)
                && SheetRules.HasLines(details, ref err);
        }

        /// <summary>At approval the sheet names the supplier and its lines; the branch stays as saved.</summary>
        protected override bool CheckApproveContent(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.sup_no, "sup_no", "供应商不能为空！", ref err, focus)
                && SheetRules.HasLines(details, ref err);
        }
    }
}
