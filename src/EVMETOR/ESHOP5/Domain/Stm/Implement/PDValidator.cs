using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// 门店盘点批次 (PD): the branch; a batch may be opened without lines, and the lines it has name an item and
    /// count no negative quantity.
    /// </summary>
    public class PDValidator : SheetContentValidator<t_im_check_init, t_im_check_sum>, IPDValidator
    {
        protected override bool CheckContent(t_im_check_init master, List<t_im_check_sum> details, ref string err, FocusHelper focus)
        {
            if (!SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus))
                return false;
            return details == null || details.Count == 0
                || SheetRules.ItemLines(details, d => d.item_no, d => d.check_qty, null, ref err, focus, "check_qty");
        }
    }
}
