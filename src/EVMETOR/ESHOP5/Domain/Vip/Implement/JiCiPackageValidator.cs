/*
 * Validates service package sheets: CheckContent tests the head and then the lines, one rule at a
 * time, and the four overrides below give the keyed base class the package key, the saved row and
 * that row's approval and stop state.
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
    /// 计次套餐 (service packages, keyed by package_no): the branch, a name, and lines that name their service
    /// with no negative count or amount. A stopped package has stop_flag "1".
    /// </summary>
    public class JiCiPackageValidator : KeyedSheetValidator<t_rm_vip_packageinfo, t_rm_vip_packageinfo_detail>
    {
        protected override bool CheckContent(t_rm_vip_packageinfo master, List<t_rm_vip_packageinfo_detail> details, ref string err, FocusHelper focus)
        {
            // Rules run left to right and stop at the first failure: branch, name, each line's
            // service, then counts, then amounts, so a line error is only reported once the head
            // is complete.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.package_name, "package_name", "套餐名称不能为空！", ref err, focus)
                && SheetRules.LinesFilled(details, d => d.server_no, "server_no", "服务项目", ref err, focus)
                && SheetRules.NotNegative(details, d => d.server_qty, "server_qty", "次数", ref err, focus)
                && SheetRules.NotNegative(details, d => d.consum_amt, "consum_amt", "金额", ref err, focus);
        }

        protected override string KeyOf(t_rm_vip_packageinfo master)
        {
            return master.package_no;
        }

        protected override t_rm_vip_packageinfo FindStored(string key)
        {
            using (var repository = new EvmetorRepository())
            {
                // AsNoTracking reads the row without attaching it to the repository, which is
                // disposed when the block ends; the result is null when no package has this key.
                return repository.Set<t_rm_vip_packageinfo>().AsNoTracking().FirstOrDefault(e => e.package_no == key);
            }
        }

        protected override bool IsApproved(t_rm_vip_packageinfo stored)
        {
            // A null flag reads as empty and is trimmed before comparing, so a padded stored value
            // still matches ApproveFlag.Approved.
            return (stored.approve_flag ?? string.Empty).Trim() == ApproveFlag.Approved;
        }

        protected override bool IsStopped(t_rm_vip_packageinfo stored)
        {
            // For example, a stop_flag of "1 " trims to "1" and counts as stopped, while null,
            // empty or "0" do not.
            return (stored.stop_flag ?? string.Empty).Trim() == "1";
        }
    }
}
