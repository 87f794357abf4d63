/*
 * Checks a PX price sheet's content and looks up the prices it starts from. The stored-state
 * checks come from SheetContentValidator, which calls CheckContent. GetPXPriceList reads purchase,
 * wholesale and sale prices through PriceService and joins them on item_no in memory.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Bas.Implement
{
    /// <summary>
    /// 调价单 (PX): the branch and item lines whose new price is not negative; and the prices a sheet starts
    /// from.
    /// </summary>
    public class PXValidator : SheetContentValidator<t_pc_price_flow_master, t_pc_price_flow_detail>, IPXValidator
    {
        protected override bool CheckContent(t_pc_price_flow_master master, List<t_pc_price_flow_detail> details, ref string err, FocusHelper focus)
        {
            // The && stops at the first failing rule, so err and focus describe only the first
            // problem: the branch first, then the item lines and their new_price.
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, null, d => d.new_price, ref err, focus, priceField: "new_price");
        }

        public virtual List<PXPriceDTO> GetPXPriceList(List<string> itemNos, string branchNo)
        {
            var result = new List<PXPriceDTO>();
            // A null or empty list returns an empty result without querying.
            if (itemNos == null || itemNos.Count == 0)
                return result;
            IPriceService prices = new PriceService();
            // The results for "0", "1" and "2" are used as the purchase, wholesale and sale prices
            // respectively.
            List<PriceDTO> purchase = prices.GetItemPriceBase(itemNos, branchNo, "0");
            List<PriceDTO> wholesale = prices.GetItemPriceBase(itemNos, branchNo, "1");
            List<PriceDTO> sale = prices.GetItemPriceBase(itemNos, branchNo, "2");
            // The result follows the purchase list: an item missing from it is left out even if it
            // has other prices. A missing wholesale or sale price stays null, and for duplicates
            // the first match wins.
            foreach (PriceDTO p in purchase)
            {
                PriceDTO w = wholesale.FirstOrDefault(e => e.item_no == p.item_no);
                PriceDTO s = sale.FirstOrDefault(e => e.item_no == p.item_no);
                result.Add(new PXPriceDTO
                {
                    item_no = p.item_no,
                    branch_no = branchNo,
                    price = p.price,
                    base_price = w == null ? null : w.price,
                    sale_price = s == null ? null : s.price
                });
            }
            return result;
        }
    }
}
