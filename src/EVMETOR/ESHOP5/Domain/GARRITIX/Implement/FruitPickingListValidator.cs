using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Implement
{
    /// <summary>
    /// 拣货单 (JH, fruit and sowing picking): the branch and item lines with no negative quantity.
    /// </summary>
    public class FruitPickingListValidator : SheetContentValidator<t_jh_sheet_master, t_jh_sheet_detail>
    {
        protected override bool CheckContent(t_jh_sheet_master master, List<t_jh_sheet_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.real_qty, null, ref err, focus);
        }
    }
}
