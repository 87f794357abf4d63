/*
 * Checks a communication record sheet in a fixed order: the head must carry a plan number, then
 * every line a card id, and the first rule that fails decides the message and focus.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// 沟通登记单 (communication records): the plan it records and lines that name their member.
    /// </summary>
    public class ComRegValidator : SheetContentValidator<t_vip_ta_flow_master, t_vip_ta_flow_detail>, ICommunicationValidator<t_vip_ta_flow_master, t_vip_ta_flow_detail>
    {
        protected override bool CheckContent(t_vip_ta_flow_master master, List<t_vip_ta_flow_detail> details, ref string err, FocusHelper focus)
        {
            // The && chain stops at the first false rule, so a missing plan_no is reported before
            // any line is looked at.
            return SheetRules.Required(master.plan_no, "plan_no", "沟通计划不能为空！", ref err, focus)
                && SheetRules.LinesFilled(details, d => d.card_id, "card_id", "会员卡号", ref err, focus);
        }
    }
}
