/*
 * Extends the purchase-order service with sort-key selection for detail lines and with conversion
 * of item records into item DTOs. A sort column name is mapped either to an Entity Framework
 * expression over t_pm_sheet_detail rows or to a delegate over PIDetailDTO objects. Each of these
 * two methods first takes the base class result and replaces it only for the names it lists, so
 * any other name keeps the base behaviour. The conversion method copies item fields onto a
 * PIItemDTO, then fills the package ratio, brand name and class name through three further
 * repository queries.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购单应用服务实现
    /// </summary>
    public partial class PIAppService
    {
        /// <summary>
        /// Builds the ordering applied to detail entity rows in a database query. Each key is
        /// wrapped in a one-member anonymous object rather than returned as the bare value, because
        /// Entity Framework cannot translate a value-typed member converted to object inside an
        /// ordering expression, but it can order by the members of an anonymous type.
        /// </summary>
        protected override Expression<Func<t_pm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            var exp = base.CreateDetailOrderByExpression(order);
            // A null or unlisted order name matches no case, so exp stays as the base class
            // result.
            switch (order)
            {
                case "orgi_price":
                    exp = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    exp = e => new { e.valid_price };
                    break;
                case "order_qty":
                    exp = e => new { e.order_qty };
                    break;
                case "large_qty":
                    exp = e => new { e.large_qty };
                    break;
                case "tax":
                    exp = e => new { e.tax };
                    break;
                case "send_qty":
                    exp = e => new { e.send_qty };
                    break;
                case "sale_price":
                    exp = e => new { e.sale_price };
                    break;
                case "come_num":
                    exp = e => new { e.come_num };
                    break;
                case "produce_date":
                    exp = e => new { e.produce_date };
                    break;
                case "valid_date":
                    exp = e => new { e.valid_date };
                    break;
            }
            return exp;
        }

        /// <summary>
        /// Builds the ordering for detail DTOs already held in memory, so plain member access is
        /// enough and value types are simply boxed by the delegate. Keys such as sale_total,
        /// send_amt, avg_rate and the po_ fields exist only here. sale_price, send_qty,
        /// produce_date and valid_date also have entity-side keys in the method above.
        /// </summary>
        protected override Func<PIDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            var orderby = base.CreateDetailDTOOrderBy(order);
            // As above, any name not listed keeps the ordering chosen by the base class.
            switch (order)
            {
                case "sale_price":
                    orderby = e => e.sale_price;
                    break;
                case "sale_total":
                    orderby = e => e.sale_total;
                    break;
                case "send_qty":
                    orderby = e => e.send_qty;
                    break;
                case "send_amt":
                    orderby = e => e.send_amt;
                    break;
                case "avg_rate":
                    orderby = e => e.avg_rate;
                    break;

                case "stock_type":
                    orderby = e => e.stock_type;
                    break;
                case "item_barcode":
                    orderby = e => e.item_barcode;
                    break;
                case "produce_date":
                    orderby = e => e.produce_date;
                    break;
                case "valid_date":
                    orderby = e => e.valid_date;
                    break;
                case "po_large_qty":
                    orderby = e => e.po_large_qty;
                    break;
                case "po_real_qty":
                    orderby = e => e.po_real_qty;
                    break;
                case "po_price":
                    orderby = e => e.po_price;
                    break;
                case "po_send_qty":
                    orderby = e => e.po_send_qty;
                    break;
                case "valid_days":
                    orderby = e => e.valid_days;
                    break;
                case "place_no":
                    orderby = e => e.place_no;
                    break;
                case "place_name":
                    orderby = e => e.place_name;
                    break;
                case "package_ratio":
                    orderby = e => e.package_ratio;
                    break;
                case "item_clsname":
                    orderby = e => e.item_clsname;
                    break;
            }
            return orderby;
        }

        /// <summary>
        /// 内部商品对象转成商品DTO对象
        /// </summary>
        protected override PIItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Spec and tax come from the purchase-specific purchase_spec and purchase_tax, and
            // cost_price comes from avg_cost. A null item_price becomes 0 and null pro_code7 to
            // pro_code9 become empty strings, while pro_code1 to pro_code6 keep any null they
            // hold.
            var dto = new PIItemDTO()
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
                pro_code7 = item.pro_code7 ?? "",
                pro_code8 = item.pro_code8 ?? "",
                pro_code9 = item.pro_code9 ?? "",
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                vip_price = item.vip_price,
            };
            // Package ratio is read from the first item-info row whose item_no equals the DTO's
            // item_no, in a separate query for each converted item.
            dto.package_ratio = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == dto.item_no).package_ratio;

            // When no brand row matches, item_brandname stays null, while item_brand below still
            // carries the item's raw brand code.
            var brand = Repository.t_bd_item_brand.FirstOrDefault(p => p.item_brand == item.item_brand);
            dto.item_brandname = brand == null ? null : brand.item_brandname;
            dto.item_brand = item.item_brand;

            // Class name is resolved the same way: a missing class row leaves item_clsname null.
            var cls = Repository.t_bd_item_cls.FirstOrDefault(p => p.item_clsno == item.item_clsno);
            dto.item_clsname = cls == null ? null : cls.item_clsname;
            return dto;
        }
    }
}
