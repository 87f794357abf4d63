using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// 会员费用单 (VF): the branch, the member card and lines that name their charge with no negative amount.
    /// </summary>
    public class VFValidator : SheetContentValidator<t_vf_sheet_master, t_vf_sheet_detail>
    {
        protected override bool CheckContent(t_vf_sheet_master master, List<t_vf_sheet_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.card_id, "card_id", "会员卡号不能为空！", ref err, focus)
                && SheetRules.LinesFilled(details, d => d.charge_no, "charge_no", "费用项目", ref err, focus)
                && SheetRules.NotNegative(details, d => d.fee_amount, "fee_amount", "金额", ref err, focus);
        }
    }
}
