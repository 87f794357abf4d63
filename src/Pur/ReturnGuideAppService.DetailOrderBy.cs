/*
 * Extends the return-guide service with sort-key selectors for sheet detail rows and a conversion
 * from item records to item DTOs. The two ordering methods first take the base class's selector
 * for the requested key, then replace it when the key names one of the columns listed here. One
 * works on t_pm_sheet_detail entities as an expression; the other works on ReturnGuideDetailDTO
 * objects as a plain delegate. Convert2ItemDTO copies item fields, then fills package ratio, brand
 * name and class name with separate repository lookups.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 退货指引
    /// </summary>
    public partial class ReturnGuideAppService
    {
        /// <summary>
        /// Builds the entity sort selector from an order key, matched exactly and case-sensitively.
        /// For example, "tax" yields e =&gt; new { tax = e.tax }. Any key not listed, including
        /// null, returns the base expression unchanged.
        /// </summary>
        protected override Expression<Func<t_pm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base call comes first so that keys handled only by the base class keep their
            // ordering. The switch below then overrides just the listed columns.
            var expression = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                // Each case wraps the single column in an anonymous object with one member of the
                // same name. The lambda's result type is object.
                case "orgi_price": expression = e => new { orgi_price = e.orgi_price };
                    break;
                case "valid_price": expression = e => new { valid_price = e.valid_price };
                    break;
                case "order_qty": expression = e => new { order_qty = e.order_qty };
                    break;
                case "large_qty": expression = e => new { large_qty = e.large_qty };
                    break;
                case "tax": expression = e => new { tax = e.tax };
                    break;
                case "send_qty": expression = e => new { send_qty = e.send_qty };
                    break;
                case "sale_price": expression = e => new { sale_price = e.sale_price };
                    break;
                case "come_num": expression = e => new { come_num = e.come_num };
                    break;
                case "produce_date": expression = e => new { produce_date = e.produce_date };
                    break;
                case "valid_date": expression = e => new { valid_date = e.valid_date };
                    break;
            }
            return expression;
        }

        /// <summary>
        /// Returns a compiled delegate rather than an expression, so this ordering runs over DTOs
        /// already in memory. Each property is returned directly, boxed to object. Keys not listed
        /// keep the base delegate.
        /// </summary>
        protected override System.Func<ReturnGuideDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            var expression = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price": expression = e => e.sale_price;
                    break;
                case "sale_total": expression = e => e.sale_total;
                    break;
                case "send_qty": expression = e => e.send_qty;
                    break;
                case "avg_rate": expression = e => e.avg_rate;
                    break;
                case "stock_type": expression = e => e.stock_type;
                    break;
                case "item_barcode": expression = e => e.item_barcode;
                    break;
                case "produce_date": expression = e => e.produce_date;
                    break;
                case "valid_date": expression = e => e.valid_date;
                    break;
                case "po_large_qty": expression = e => e.po_large_qty;
                    break;
                case "po_real_qty": expression = e => e.po_real_qty;
                    break;
                case "po_price": expression = e => e.po_price;
                    break;
                case "po_send_qty": expression = e => e.po_send_qty;
                    break;
                case "valid_days": expression = e => e.valid_days;
                    break;
                case "place_no": expression = e => e.place_no;
                    break;
                case "place_name": expression = e => e.place_name;
                    break;
                case "package_ratio": expression = e => e.package_ratio;
                    break;
            }
            return expression;
        }

        protected override ROItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Most fields copy across by name. spec and tax come from the purchase-specific
            // fields, and cost_price comes from avg_cost. A null item_price becomes 0.
            var dto = new ROItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price ?? 0,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            // Looks up the first item record with the same item_no. If none is found,
            // package_ratio keeps its default value.
            var itemInfo = this.Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == dto.item_no);
            if (itemInfo != null)
                dto.package_ratio = itemInfo.package_ratio;
            // Brand name is resolved by brand code. With no matching brand, item_brandname stays
            // unset.
            var brand = this.Repository.t_bd_item_brand.FirstOrDefault(p => p.item_brand == item.item_brand);
            if (brand != null)
                dto.item_brandname = brand.item_brandname;
            // Class name is resolved by class number in the same way. A missing class leaves
            // item_clsname unset.
            var cls = this.Repository.t_bd_item_cls.FirstOrDefault(p => p.item_clsno == item.item_clsno);
            if (cls != null)
                dto.item_clsname = cls.item_clsname;
            // Each call may issue up to three repository queries. Converting n items can therefore
            // run up to 3n lookups.
            return dto;
        }
    }
}
