/*
 * Builds return-guide detail rows from item records and recomputes the quantities and amounts
 * derived from them. Two converters turn item info into detail DTOs with quantities and amounts
 * set to zero. The query overload projects the whole query at once, while the single-item overload
 * also defaults tax, copies stock, place and supplier fields, and looks up brand and class names.
 * The three refresh overrides then derive large quantity, subtotal, sale total, tax amount and
 * rate from price, quantity, spec, sale price and tax.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ReturnGuideAppService
    {

        /// <summary>
        /// Stays a deferred query until ToList, so the projection runs inside the query provider.
        /// It sets fewer fields than the single-item overload: no stock type, place, brand, class
        /// or supplier name.
        /// </summary>
        protected override List<ReturnGuideDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var ds = from item in items
                     select new ReturnGuideDetailDTO
                     {
                         item_no = item.item_no,
                         item_name = item.item_name,
                         item_subno = item.item_subno,
                         item_supcust = item.item_supcust,
                         item_rem = item.item_rem,
                         item_size = item.item_size,
                         spec = item.purchase_spec,
                         tax = item.purchase_tax,
                         unit_no = item.unit_no,
                         item_price = item.item_price,
                         pro_code1 = item.pro_code1,
                         pro_code2 = item.pro_code2,
                         pro_code3 = item.pro_code3,
                         pro_code4 = item.pro_code4,
                         pro_code5 = item.pro_code5,
                         pro_code6 = item.pro_code6,
                         large_qty = 0,
                         real_qty = 0,
                         send_qty = 0,
                         sale_price = item.sale_price,
                         price = item.price,
                         cost_price = item.avg_cost,
                         sub_amt = 0,
                         sale_total = 0,
                         tax_amt = 0,
                         memo = "",
                         package_ratio = item.package_ratio,
                         box_conn_qty = item.box_conn_qty

                     };

            // Materializes the query here; an empty source yields an empty list rather than null.
            var res = ds.ToList();
            return res;

        }

        /// <summary>
        /// A null purchase tax becomes 0. Brand and class names each cost one extra repository
        /// query per item, and come back null when no row matches.
        /// </summary>
        protected override ReturnGuideDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new ReturnGuideDetailDTO
            {

                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = (item.purchase_tax != null) ? item.purchase_tax : 0,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                not_tax_amt = 0,
                large_qty = 0,
                real_qty = 0,
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no=item.place_no,
                place_name=item.place_name,
                item_brandname=this.Repository.t_bd_item_brand.Where(p=>p.item_brand==item.item_brand).Select(p=>p.item_brandname).FirstOrDefault(),
                item_clsname=this.Repository.t_bd_item_cls.Where(p=>p.item_clsno==item.item_clsno).Select(p=>p.item_clsname).FirstOrDefault(),
                package_ratio = item.package_ratio,
                box_conn_qty=item.box_conn_qty,
                main_supcust=item.main_supcust,
                sup_name=item.sup_name
               
            };
        }

        protected override void RefreshScanDetailDTO(ReturnGuideDetailDTO d)
        {

            // A missing spec counts as 1. For example, real_qty 24 and spec 12 give large_qty 2.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            // Only real_qty is costed, so with price 5 and real_qty 24 the subtotal is 120.
            // send_qty is left out here but counted in the sale total below.
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();  
           
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            // Tax is treated as already included in sub_amt, so a sub_amt of 113 at tax 0.13
            // yields tax_amt 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal sale_total = d.sale_total.GetValueOrDefault();
            // Rate is the share of the sale total not covered by the subtotal: a sale_total of 150
            // and sub_amt 120 give 0.2. A zero sale total divides by 1 instead, which gives minus
            // the subtotal.
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }

        /// <summary>
        /// Applies the same formulas as RefreshScanDetailDTO to an ROItemDTO, so a change to one
        /// set of formulas needs the same change in the other.
        /// </summary>
        protected override void RefreshItemDTO(ROItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();

            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal sale_total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }

        protected override void RefreshImportDetailDTO(ReturnGuideDetailDTO d)
        {
            // With price forced to 0, sub_amt and tax_amt come out 0, and avg_rate is 1 whenever
            // the sale total is nonzero.
            d.price = 0;

            // Only the exact string "0" skips the division. Any other value, null included, falls
            // through to real_qty divided by spec.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;

            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            }
        

            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();

            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal sale_total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }
    }
}
