/*
 * Supplies sort keys and item conversion for a partial service over sheet detail rows and their
 * DTOs, overriding base hooks. The two order-by factories start from the base class's result and
 * replace it only for the keys they recognise, so any other key keeps the base ordering.
 * Convert2ItemDTO copies an item record into a DTO, then fills package ratio, brand name and class
 * name by querying the repository once per call.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZRAppService
    {
        /// <summary>
        /// Returns an expression tree over the entity, not a compiled delegate, so the caller can
        /// build it into a query. Each recognised key projects one column into a single-member
        /// anonymous object. For example, "tax" yields e =&gt; new { tax = e.tax }.
        /// </summary>
        protected override Expression<Func<t_zm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            Expression<Func<t_zm_sheet_detail, object>> expr = base.CreateDetailOrderByExpression(order);

            // A null or unmatched order matches no case, so the base expression is returned
            // unchanged.
            switch (order)
            {
                case "orgi_price":
                    expr = e => new { orgi_price = e.orgi_price };
                    break;
                case "valid_price":
                    expr = e => new { valid_price = e.valid_price };
                    break;
                case "large_qty":
                    expr = e => new { large_qty = e.large_qty };
                    break;
                case "tax":
                    expr = e => new { tax = e.tax };
                    break;
                case "send_qty":
                    expr = e => new { send_qty = e.send_qty };
                    break;
                case "sale_price":
                    expr = e => new { sale_price = e.sale_price };
                    break;
                case "produce_date":
                    expr = e => new { produce_date = e.produce_date };
                    break;
                case "valid_date":
                    expr = e => new { valid_date = e.valid_date };
                    break;
            }
            return expr;
        }
        /// <summary>
        /// This in-memory counterpart sorts DTOs, boxing each key to object. Its keys differ from
        /// the entity version: "sale_total", "send_amt", "item_barcode" and "package_ratio" exist
        /// only here, and "orgi_price" only there.
        /// </summary>
        protected override Func<ZRDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            Func<ZRDetailDTO, object> expr = base.CreateDetailDTOOrderBy(order);

            switch (order)
            {
                case "sale_price":
                    expr = e => e.sale_price;
                    break;
                case "sale_total":
                    expr = e => e.sale_total;
                    break;
                case "send_qty":
                    expr = e => e.send_qty;
                    break;
                case "send_amt":
                    expr = e => e.send_amt;
                    break;
                case "stock_type":
                    expr = e => e.stock_type;
                    break;
                case "item_barcode":
                    expr = e => e.item_barcode;
                    break;
                case "produce_date":
                    expr = e => e.produce_date;
                    break;
                case "valid_date":
                    expr = e => e.valid_date;
                    break;
                case "package_ratio":
                    expr = e => e.package_ratio;
                    break;
            }
            return expr;
        }
        protected override ZRItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
          // A null item_price becomes 0. spec and tax come from the purchase fields, and
          // cost_price from avg_cost.
          var dto = new ZRItemDTO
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
            };
            // Reads the ratio from the first item info row whose item_no equals the DTO's item_no.
            dto.package_ratio = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == dto.item_no).package_ratio;
            // A brand code with no matching brand row leaves item_brandname null rather than
            // failing.
            var brand = this.Repository.t_bd_item_brand.FirstOrDefault(p => p.item_brand == item.item_brand);
            dto.item_brandname = brand == null ? null : brand.item_brandname;
            // Class lookup follows the same rule: no matching class row gives a null item_clsname.
            var cls = this.Repository.t_bd_item_cls.FirstOrDefault(p => p.item_clsno == item.item_clsno);
            dto.item_clsname = cls == null ? null : cls.item_clsname;
            // The raw brand and class codes are copied alongside the looked-up names.
            dto.item_brand = item.item_brand;
            dto.item_clsno = item.item_clsno;
            return dto;
        }
    }
}
