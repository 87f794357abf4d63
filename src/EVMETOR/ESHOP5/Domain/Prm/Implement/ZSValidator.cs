using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Prm.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Prm.Implement
{
    /// <summary>
    /// 会员赠送单 (ZS): the plan it hands out under and lines that name their member card with no negative
    /// quantity.
    /// </summary>
    public class ZSValidator : SheetContentValidator<t_rm_vipmmzs_master, t_rm_vipmmzs_detail>, IZSValidator
    {
        protected override bool CheckContent(t_rm_vipmmzs_master master, List<t_rm_vipmmzs_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.plan_no, "plan_no", "方案不能为空！", ref err, focus)
                && SheetRules.LinesFilled(details, d => d.card_id, "card_id", "会员卡号", ref err, focus)
                && SheetRules.NotNegative(details, d => d.real_qty, "real_qty", "数量", ref err, focus);
        }
    }
}
