using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// 调价单 (PC): the branch and item lines whose new price is not negative.
    /// </summary>
    public class PCValidator : SheetContentValidator<t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        protected override bool CheckContent(t_pc_price_flow_master master, List<t_pc_price_flow_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, null, d => d.new_price, ref err, focus, priceField: "new_price");
        }
    }
}
