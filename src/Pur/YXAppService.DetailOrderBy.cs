/*
 * Supplies two overrides for the YX purchase service. One maps a requested sort column name to an
 * ordering expression over t_pm_sheet_detail rows. The other builds a YXItemDTO from a
 * DistinctInnerItemInfo record. The ordering method always starts from the base class's expression
 * and replaces it only for the ten column names it knows, so any other name still sorts as the
 * base class decides.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class YXAppService
    {
        /// <summary>
        /// Ten names are handled: orgi_price, valid_price, order_qty, large_qty, tax, send_qty,
        /// sale_price, come_num, produce_date and valid_date. Each swaps in a lambda that selects
        /// that single column of the detail row. The match is exact and case-sensitive, so "Tax" is
        /// not handled. A null or unlisted name falls through the switch, because it has no default
        /// branch.
        /// </summary>
        protected override Expression<Func<t_pm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Calling the base first gives the fallback value, which the switch overwrites only on
            // a match.
            var orderBy = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    // Each lambda wraps its one column in a single-member anonymous object, so the
                    // body already has a reference type for the object result.
                    orderBy = e => new
                    {
                        orgi_price = e.orgi_price
                    };
                    break;
                case "valid_price":
                    orderBy = e => new
                    {
                        valid_price = e.valid_price
                    };
                    break;
                case "order_qty":
                    orderBy = e => new
                    {
                        order_qty = e.order_qty
                    };
                    break;
                case "large_qty":
                    orderBy = e => new
                    {
                        large_qty = e.large_qty
                    };
                    break;
                case "tax":
                    orderBy = e => new
                    {
                        tax = e.tax
                    };
                    break;
                case "send_qty":
                    orderBy = e => new
                    {
                        send_qty = e.send_qty
                    };
                    break;
                case "sale_price":
                    orderBy = e => new
                    {
                        sale_price = e.sale_price
                    };
                    break;
                case "come_num":
                    orderBy = e => new
                    {
                        come_num = e.come_num
                    };
                    break;
                // The two date columns follow the same single-member pattern as the numeric ones.
                case "produce_date":
                    orderBy = e => new
                    {
                        produce_date = e.produce_date
                    };
                    break;
                case "valid_date":
                    orderBy = e => new
                    {
                        valid_date = e.valid_date
                    };
                    break;
            }
            // If nothing matched, this is still exactly what the base class returned.
            return orderBy;
        }


        /// <summary>
        /// Most fields are copied straight from the item. A few are filled from the Repository
        /// tables by item number, brand and class, so each call reads those tables once per field.
        /// </summary>
        protected override YXItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Each of the three lookups uses FirstOrDefault followed by a member read. The item
            // number must therefore exist, or a NullReferenceException is thrown; a missing brand
            // or class leaves its name null. Both spec and purchase_spec take purchase_spec, tax
            // takes purchase_tax, and cost_price takes avg_cost.
            return new YXItemDTO()
            {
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
                stock_type = item.stock_type,
                package_ratio = this.Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item.item_no).package_ratio,
                item_brandname = this.Repository.t_bd_item_brand.FirstOrDefault(p => p.item_brand == item.item_brand)?.item_brandname,
                item_clsname = this.Repository.t_bd_item_cls.FirstOrDefault(p => p.item_clsno == item.item_clsno)?.item_clsname,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                stock_qty=item.stock_qty,
                place_no=item.place_no,
                place_name=item.place_name,
                purchase_spec=item.purchase_spec
            };
        }
    }
}
