using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// The distribution sheet service as the smart replenishment (AutoDelivery) uses it to make its DO sheets:
    /// the line completion and price lookups it needs besides saving.
    /// </summary>
    public class DOAppServiceForAutoDelivery : DOAppService
    {
        /// <summary>
        /// Completes a proposed line from its item: descriptions, purchase spec, tax and the item's sale price; with
        /// takeIntege the quantity is rounded up to whole cases of the purchase spec. large_qty follows the quantity.
        /// </summary>
        public void CompleteItemInfo(DODetailDTO detail, bool takeIntege)
        {
            var item = Repository.t_bd_item_info.FirstOrDefault(i => i.item_no == detail.item_no);
            if (item == null) return;
            detail.item_name = string.IsNullOrEmpty(detail.item_name) ? item.item_name : detail.item_name;
            detail.unit_no = string.IsNullOrEmpty(detail.unit_no) ? item.unit_no : detail.unit_no;
            detail.item_subno = item.item_subno;
            detail.item_size = item.item_size;
            detail.item_clsno = item.item_clsno;
            detail.spec = item.purchase_spec.GetValueOrDefault() == 0 ? 1 : item.purchase_spec;
            detail.tax = item.purchase_tax;
            detail.item_price = item.price;
            detail.sale_price = item.sale_price;
            decimal qty = detail.real_qty.GetValueOrDefault();
            if (takeIntege) qty = Math.Ceiling(qty / detail.spec.Value) * detail.spec.Value;
            detail.real_qty = qty;
            detail.large_qty = qty / detail.spec.Value;
        }

        /// <summary>The prices of the items at a branch by price type ("0" purchase, "1" wholesale, "2" sale, "3" cost).</summary>
        public new List<PriceDTO> getItemPriceBase(List<string> itemNos, string stockNo, string priceType)
        {
            return base.getItemPriceBase(itemNos, stockNo, priceType);
        }

        /// <summary>
        /// The line's amounts once its delivery price (price) is set: sub_amt at that price, sale_total at the sale
        /// price, the tax in it, and the member price of the receiving branch (vip_price).
        /// </summary>
        public void CompletePriceInfoForPos(DODetailDTO detail, string branchNo)
        {
            decimal qty = detail.real_qty.GetValueOrDefault();
            detail.sub_amt = detail.price.GetValueOrDefault() * qty;
            detail.sale_total = detail.sale_price.GetValueOrDefault() * qty;
            detail.tax_amt = detail.sub_amt * detail.tax.GetValueOrDefault() / (1 + detail.tax.GetValueOrDefault());
            detail.vip_price = Repository.t_pc_branch_price.Where(p => p.branch_no == branchNo && p.item_no == detail.item_no)
                .Select(p => p.vip_price).FirstOrDefault();
        }
    }
}
