/*
 * Checks an FG charge sheet: a branch and supcust_no on the master, and a charge_no on each line.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// 费用单 (FG): the branch, the supplier and lines that name their charge.
    /// </summary>
    public class FGValidator : SheetContentValidator<t_fm_charge_master, t_fm_charge_detail>
    {
        protected override bool CheckContent(t_fm_charge_master master, List<t_fm_charge_detail> details, ref string err, FocusHelper focus)
        {
            // The supplier is read from supcust_no. The line check gets a selector for charge_no
            // with the label 费用项目 and runs only after both master fields pass.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.supcust_no, "supcust_no", "供应商不能为空！", ref err, focus)
                && SheetRules.LinesFilled(details, d => d.charge_no, "charge_no", "费用项目", ref err, focus);
        }
    }
}
