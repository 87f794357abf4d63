/*
 * Maps a sort-key string to a selector for sale-order detail rows, in two independent forms: an
 * expression tree over the t_wm_sheet_detail entity and a plain delegate over SODetailDTO objects.
 * Both methods start from the base class's selector for the same key and replace it only when the
 * key matches one of their own cases. Any other key, including null, keeps whatever the base
 * returned. They share no state and need no call order.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Attributes;
using EVMETOR.ESHOP5.Domain.Base;
using EVMETOR.ESHOP5.Domain.Wsm;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Transactions;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService
    {
        /// <summary>
        /// Builds an expression tree rather than a compiled delegate, so the caller receives a
        /// lambda it can inspect or pass to an expression-based query. Each case wraps the single
        /// column in an anonymous type, which is a reference type, so the body fits the object
        /// return type without a cast.
        /// </summary>
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base result is the fallback. For example, "sale_amt" has no case here, so the
            // base's selector for "sale_amt" is returned unchanged, while "tax" is replaced by e
            // => new { e.tax }.
            var delegt = base.CreateDetailOrderByExpression(order);
            // Matching is exact and case-sensitive: "Tax" or " tax" hits no case. With no default
            // branch, such keys also fall back to the base selector.
            switch (order)
            {
                case "orgi_price":
                    delegt = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    delegt = e => new { e.valid_price };
                    break;
                case "order_qty":
                    delegt = e => new { e.order_qty };
                    break;
                case "large_qty":
                    delegt = e => new { e.large_qty };
                    break;
                case "tax":
                    delegt = e => new { e.tax };
                    break;
                case "cost_price":
                    delegt = e => new { e.cost_price };
                    break;
                case "send_qty":
                    delegt = e => new { e.send_qty };
                    break;
                case "sale_price":
                    delegt = e => new { e.sale_price };
                    break;
                case "num1":
                    delegt = e => new { e.num1 };
                    break;
                case "come_num":
                    delegt = e => new { e.come_num };
                    break;

                // The two date columns are handled like the numeric ones and need no conversion to
                // fit the object result.
                case "produce_date":
                    delegt = e => new { e.produce_date };
                    break;
                case "valid_date":
                    delegt = e => new { e.valid_date };
                    break;
            }

            // Returns either a replaced selector or the base one. This method itself never returns
            // null unless the base does.
            return delegt;
        }

        /// <summary>
        /// Produces a compiled delegate for sorting DTOs already held in memory. Its key set
        /// differs from the entity method's and includes derived amounts such as "sale_amt" and
        /// "send_amt" that have no case there.
        /// </summary>
        protected override Func<SODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // Same fallback rule as the entity method: unmatched keys keep the base class's
            // delegate.
            var delegt = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    // Value-typed properties are boxed to object on each call, so comparisons rely
                    // on the boxed values' own ordering.
                    delegt = (SODetailDTO e) => e.sale_price;
                    break;
                case "valid_price":
                    delegt = (SODetailDTO e) => e.valid_price;
                    break;
                case "sale_amt":
                    delegt = (SODetailDTO e) => e.sale_amt;
                    break;
                case "send_qty":
                    delegt = (SODetailDTO e) => e.send_qty;
                    break;
                case "send_amt":
                    delegt = (SODetailDTO e) => e.send_amt;
                    break;
                case "stock_type":
                    delegt = (SODetailDTO e) => e.stock_type;
                    break;
                case "item_barcode":
                    delegt = (SODetailDTO e) => e.item_barcode;
                    break;
                case "num1":
                    delegt = (SODetailDTO e) => e.num1;
                    break;
                case "total_qty":
                    delegt = (SODetailDTO e) => e.total_qty;
                    break;
                case "orgi_price":
                    delegt = (SODetailDTO e) => e.orgi_price;
                    break;
                case "orgi_amt":
                    delegt = (SODetailDTO e) => e.orgi_amt;
                    break;
                case "item_clsno":
                    delegt = (SODetailDTO e) => e.item_clsno;
                    break;
                case "item_clsname":
                    delegt = (SODetailDTO e) => e.item_clsname;
                    break;
                case "item_brand":
                    delegt = (SODetailDTO e) => e.item_brand;
                    break;
                case "item_brandname":
                    delegt = (SODetailDTO e) => e.item_brandname;
                    break;
                case "main_supcust":
                    delegt = (SODetailDTO e) => e.main_supcust;
                    break;
                case "product_area":
                    delegt = (SODetailDTO e) => e.product_area;
                    break;
                case "produce_date":
                    delegt = (SODetailDTO e) => e.produce_date;
                    break;
                case "valid_date":
                    delegt = (SODetailDTO e) => e.valid_date;
                    break;
                case "stock_qty":
                    delegt = (SODetailDTO e) => e.stock_qty;
                    break;
                case "base_price":
                    delegt = (SODetailDTO e) => e.base_price;
                    break;
                case "presell_qty":
                    delegt = (SODetailDTO e) => e.presell_qty;
                    break;
                case "valid_days":
                    delegt = (SODetailDTO e) => e.valid_days;
                    break;
                case "place_no":
                    delegt = (SODetailDTO e) => e.place_no;
                    break;
                case "place_name":
                    delegt = (SODetailDTO e) => e.place_name;
                    break;
                case "package_ratio":
                    delegt = (SODetailDTO e) => e.package_ratio;
                    break;
            }

            // As with the entity method, the result is the base delegate whenever the key matched
            // no case above.
            return delegt;
        }

    }
}
