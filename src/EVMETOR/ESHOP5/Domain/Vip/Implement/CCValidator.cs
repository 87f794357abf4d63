/*
 * Checks 礼品积分转换单 sheets. The order of checks is a branch, then a member card_id, then item lines
 * whose price is sale_price. The first failure stops the chain.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// 礼品积分转换单 (CC): the branch, the member card and item lines.
    /// </summary>
    public class CCValidator : SheetContentValidator<t_rm_tend_vip_conver_master, t_rm_tend_vip_conver_detail>
    {
        protected override bool CheckContent(t_rm_tend_vip_conver_master master, List<t_rm_tend_vip_conver_detail> details, ref string err, FocusHelper focus)
        {
            // Because && short-circuits, a sheet without a card never has its lines checked.
            // priceField names sale_price to match the d.sale_price selector.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.card_id, "card_id", "会员卡号不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.real_qty, d => d.sale_price, ref err, focus, priceField: "sale_price");
        }
    }
}
