/*
 * Validates communication plans keyed by plan_no. CheckContent chains the name, period and
 * member-card line rules and stops at the first that fails. KeyOf, FindStored, IsApproved and
 * IsStopped give the keyed base class the plan's key, its saved row, and that row's approval and
 * stop state.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// 沟通计划 (communication plans, keyed by plan_no): a name, a period that does not end before it starts,
    /// and lines that name their member. A stopped plan has a stop date.
    /// </summary>
    public class ComPlanValidator : KeyedSheetValidator<t_vip_gt_plan_master, t_vip_gt_plan_detail>, ICommunicationValidator<t_vip_gt_plan_master, t_vip_gt_plan_detail>
    {
        protected override bool CheckContent(t_vip_gt_plan_master master, List<t_vip_gt_plan_detail> details, ref string err, FocusHelper focus)
        {
            // The period rule reports on end_date, and the lines are checked only when both the
            // name and the period pass.
            return SheetRules.Required(master.plan_name, "plan_name", "计划名称不能为空！", ref err, focus)
                && SheetRules.Period(master.begin_date, master.end_date, "end_date", ref err, focus)
                && SheetRules.LinesFilled(details, d => d.card_id, "card_id", "会员卡号", ref err, focus);
        }

        protected override string KeyOf(t_vip_gt_plan_master master)
        {
            return master.plan_no;
        }

        protected override t_vip_gt_plan_master FindStored(string key)
        {
            using (var repository = new EvmetorRepository())
            {
                // The row is read without tracking from a repository that is disposed before
                // returning. An unknown plan_no gives null.
                return repository.Set<t_vip_gt_plan_master>().AsNoTracking().FirstOrDefault(e => e.plan_no == key);
            }
        }

        protected override bool IsApproved(t_vip_gt_plan_master stored)
        {
            // A null flag counts as not approved, and padding is trimmed before comparing with
            // ApproveFlag.Approved.
            return (stored.approve_flag ?? string.Empty).Trim() == ApproveFlag.Approved;
        }

        protected override bool IsStopped(t_vip_gt_plan_master stored)
        {
            // Any stop_date value at all marks the plan as stopped; only a null date means it is
            // still running.
            return stored.stop_date.HasValue;
        }
    }
}
