/*
 * Validates birthday plan sheets: CheckContent needs a plan name and an ordered period, and the
 * overrides give the keyed base class the plan_no key, the saved row and its approval and stop
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// 会员生日方案 (birthday plans, keyed by plan_no): a name and a period that does not end before it starts.
    /// approve_flag is Approve once approved and Stop once stopped.
    /// </summary>
    public class VBValidator : KeyedSheetValidator<t_vip_birthday_plan_master, t_vip_birthday_plan_detail>
    {
        protected override bool CheckContent(t_vip_birthday_plan_master master, List<t_vip_birthday_plan_detail> details, ref string err, FocusHelper focus)
        {
            // A missing name is reported before the period is checked, because && stops at the
            // first false rule.
            return SheetRules.Required(master.plan_name, "plan_name", "方案名称不能为空！", ref err, focus)
                && SheetRules.Period(master.begin_date, master.end_date, "end_date", ref err, focus);
        }

        protected override string KeyOf(t_vip_birthday_plan_master master)
        {
            return master.plan_no;
        }

        protected override t_vip_birthday_plan_master FindStored(string key)
        {
            using (var repository = new EvmetorRepository())
            {
                // Read without change tracking; null when no saved plan has this plan_no.
                return repository.Set<t_vip_birthday_plan_master>().AsNoTracking().FirstOrDefault(e => e.plan_no == key);
            }
        }

        protected override bool IsApproved(t_vip_birthday_plan_master stored)
        {
            // Any non-zero approve_flag counts as approved, so a stopped plan (Stop = 2) also
            // reads as approved.
            return stored.approve_flag != 0;
        }

        protected override bool IsStopped(t_vip_birthday_plan_master stored)
        {
            // Either sign is enough: a row still flagged Approve but with a stop_date set counts
            // as stopped.
            return stored.approve_flag == ApprovalStatus.Stop || stored.stop_date.HasValue;
        }
    }
}
