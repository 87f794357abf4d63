using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Rtm.Implement
{
    /// <summary>
    /// 交款单 (JK): the branch and lines that name their payment way with no negative amount.
    /// </summary>
    public class JKValidator : SheetContentValidator<t_rm_payin_master, t_rm_payin_detail>
    {
        protected override bool CheckContent(t_rm_payin_master master, List<t_rm_payin_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.LinesFilled(details, d => d.pay_way, "pay_way", "付款方式", ref err, focus)
                && SheetRules.NotNegative(details, d => d.amount, "amount", "金额", ref err, focus);
        }
    }
}
