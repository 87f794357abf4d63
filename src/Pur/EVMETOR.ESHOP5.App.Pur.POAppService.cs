/*
 * Builds a purchase-order item DTO from an inner item record. It first copies the record's fields
 * across, then fills the package ratio, brand name and category name. Each of those three values
 * comes from its own repository query, which takes the first matching row from the item, brand or
 * category table.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;
    using System.Linq;

    public partial class POAppService
    {
        /// <summary>
        /// The purchase fields feed two targets each: spec and purchase_spec both take
        /// purchase_spec, and tax takes purchase_tax, while cost_price takes avg_cost rather than
        /// price.
        /// </summary>
        protected override POItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            POItemDTO dto = new POItemDTO {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                purchase_spec = item.purchase_spec,
                product_area = item.product_area,
                item_englishname = item.item_englishname
            };
            // ratioTarget, brandTarget and clsTarget all refer to dto, so each assignment made
            // through them sets a field on the returned object.
            POItemDTO ratioTarget = dto;
            // Matches on the item number already copied into dto; the first matching row supplies
            // package_ratio.
            IQueryable<t_bd_item_info> source = from p in this.Repository.t_bd_item_info
                where dto.item_no == p.item_no
                select p;
            ratioTarget.package_ratio = source.FirstOrDefault<t_bd_item_info>().package_ratio;
            POItemDTO brandTarget = dto;
            // The brand and category lookups key on fields of the source item, which were not
            // copied into dto.
            IQueryable<t_bd_item_brand> brandQuery = from p in this.Repository.t_bd_item_brand
                where item.item_brand == p.item_brand
                select p;
            // A brand number with no row leaves item_brandname null.
            t_bd_item_brand brand = brandQuery.FirstOrDefault<t_bd_item_brand>();
            brandTarget.item_brandname = (brand == null) ? null : brand.item_brandname;
            POItemDTO clsTarget = dto;
            IQueryable<t_bd_item_cls> clsQuery = from p in this.Repository.t_bd_item_cls
                where item.item_clsno == p.item_clsno
                select p;
            // A category number with no row leaves item_clsname null.
            t_bd_item_cls cls = clsQuery.FirstOrDefault<t_bd_item_cls>();
            clsTarget.item_clsname = (cls == null) ? null : cls.item_clsname;
            return dto;
        }
    }
}
