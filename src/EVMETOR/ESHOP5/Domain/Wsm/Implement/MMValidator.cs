using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Wsm.Implement
{
    /// <summary>
    /// 鲜奶订奶单 (MM): the branch and item lines, and the milk plans its lines deliver.
    /// </summary>
    public class MMValidator : SheetContentValidator<t_wm_sheet_master, t_wm_sheet_detail>
    {
        protected override bool CheckContent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.real_qty, d => d.valid_price, ref err, focus);
        }

        /// <summary>
        /// Checks the milk plans the lines deliver (plan_id of t_wm_sheet_detail_extension): each named
        /// plan must exist and be running (plan_state "0"; "1" is paused, others cancelled). Unlike the
        /// Validate methods it returns true when the sheet must NOT be approved, with the reason in err.
        /// Lines without a plan (no plan_id, or 0) are not checked.
        /// </summary>
        public virtual bool ValidateMilkPlanFlag(List<t_wm_sheet_detail_extension> extensionDetails, ref string err, FocusHelper focus = null)
        {
            if (extensionDetails == null || extensionDetails.Count == 0)
                return false;
            var planIds = new List<int>();
            for (int i = 0; i < extensionDetails.Count; i++)
            {
                string planId = extensionDetails[i].plan_id.GetValueOrDefault() != 0 ? extensionDetails[i].plan_id.ToString() : null;
                if (string.IsNullOrWhiteSpace(planId))
                    continue;
                int id;
                if (!int.TryParse(planId.Trim(), out id))
                {
                    err = string.Format("第{0}行订奶计划[{1}]不存在！", i + 1, planId.Trim());
                    if (focus != null) focus.Focus("plan_id", i);
                    return true;
                }
                planIds.Add(id);
            }
            if (planIds.Count == 0)
                return false;
            using (var repository = new EvmetorRepository())
            {
                var plans = repository.t_rm_vip_reserve_milk_plan.AsNoTracking()
                    .Where(p => planIds.Contains(p.id))
                    .Select(p => new { p.id, p.plan_state }).ToList();
                for (int i = 0; i < extensionDetails.Count; i++)
                {
                    string planId = extensionDetails[i].plan_id.GetValueOrDefault() != 0 ? extensionDetails[i].plan_id.ToString() : null;
                    if (string.IsNullOrWhiteSpace(planId))
                        continue;
                    int id = int.Parse(planId.Trim());
                    var plan = plans.FirstOrDefault(p => p.id == id);
                    if (plan == null)
                    {
                        err = string.Format("第{0}行订奶计划[{1}]不存在！", i + 1, id);
                    }
                    else if ((plan.plan_state ?? string.Empty).Trim() != "0")
                    {
                        err = string.Format("第{0}行订奶计划[{1}]已暂停或退订，不能送货！", i + 1, id);
                    }
                    else
                    {
                        continue;
                    }
                    if (focus != null) focus.Focus("plan_id", i);
                    return true;
                }
            }
            return false;
        }
    }
}
