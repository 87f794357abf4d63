/*
 * Validates rebate plans keyed by rebate_no. It gives the content checks, reads the key, loads the
 * stored plan and tells whether that plan is approved or stopped.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// 返利方案 (rebate plans, keyed by rebate_no): a name, a period that does not end before it starts, and
    /// lines that name their object with no negative rate. A stopped plan has a stop date.
    /// </summary>
    public class RebatePlanValidator : KeyedSheetValidator<t_rm_rebate_master, t_rm_rebate_detail>, IRebatePlanValidator
    {
        protected override bool CheckContent(t_rm_rebate_master master, List<t_rm_rebate_detail> details, ref string err, FocusHelper focus)
        {
            // Each check runs only if those before it passed; the three rate checks share the
            // label 返利比例 and differ only in the field name they pass.
            return SheetRules.Required(master.rebate_name, "rebate_name", "返利方案名称不能为空！", ref err, focus)
                && SheetRules.Period(master.begin_date, master.end_date, "end_date", ref err, focus)
                && SheetRules.LinesFilled(details, d => d.obj_no, "obj_no", "返利对象", ref err, focus)
                && SheetRules.NotNegative(details, d => d.reg_rate, "reg_rate", "返利比例", ref err, focus)
                && SheetRules.NotNegative(details, d => d.bigReg_rate, "bigReg_rate", "返利比例", ref err, focus)
                && SheetRules.NotNegative(details, d => d.branch_rate, "branch_rate", "返利比例", ref err, focus);
        }

        protected override string KeyOf(t_rm_rebate_master master)
        {
            return master.rebate_no;
        }

        protected override t_rm_rebate_master FindStored(string key)
        {
            using (var repository = new EvmetorRepository())
            {
                // Reads in its own context without tracking, and returns null when no plan has
                // this rebate_no.
                return repository.t_rm_rebate_master.AsNoTracking().FirstOrDefault(e => e.rebate_no == key);
            }
        }

        protected override bool IsApproved(t_rm_rebate_master stored)
        {
            // A null flag becomes empty before the trim, so null counts as not approved and "1 "
            // counts as approved.
            return (stored.approve_flag ?? string.Empty).Trim() == ApproveFlag.Approved;
        }

        protected override bool IsStopped(t_rm_rebate_master stored)
        {
            // Any stop date, past or future, counts as stopped.
            return stored.stop_date.HasValue;
        }
    }
}
