/*
 * Chooses the sort selector for price-flow detail rows from a caller-supplied key. The base
 * class's selector is taken first and kept as the fallback. When the key matches one of the known
 * names, a lambda that reads one price or item column replaces it. Every matched key is paired
 * with its "old_" counterpart, so results can be sorted by either the previous or the new value of
 * the same price.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService

    {
        protected override Expression<Func<t_pc_price_flow_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Whatever the base class returns is the result for a null, empty or unrecognised key,
            // because no later branch resets it.
            Expression<Func<t_pc_price_flow_detail, object>> orderByExpression = base.CreateDetailOrderByExpression(order);
            // A null or empty key skips the switch entirely, so the base selector is returned
            // unchanged.
            if (!string.IsNullOrEmpty(order))
            {
                // Matching is exact and case-sensitive. For example, "Price" matches no case and
                // falls through to default.
                switch (order)
                {
                    case "item_no":
                        // Each selector wraps its single column in an anonymous type, so the
                        // lambda returns an object as the Expression<Func<t_pc_price_flow_detail,
                        // object>> signature requires.
                        orderByExpression = e => new { e.item_no };
                        break;
                    case "old_price":
                        orderByExpression = e => new { e.old_price };
                        break;
                    case "price":
                        // The public key names differ from the entity columns. "price" reads
                        // new_price, and the tiers that follow map sale to suffix 1, vip to suffix
                        // 2, base to suffix 3 and scheme to suffix 4.
                        orderByExpression = e => new { e.new_price };
                        break;
                    case "old_sale_price":
                        // Keys that begin with "old_" read the matching old_ column, so
                        // "old_sale_price" sorts by old_price1 while "sale_price" sorts by
                        // new_price1.
                        orderByExpression = e => new { e.old_price1 };
                        break;
                    case "sale_price":
                        orderByExpression = e => new { e.new_price1 };
                        break;
                    case "old_vip_price":
                        orderByExpression = e => new { e.old_price2 };
                        break;
                    case "vip_price":
                        orderByExpression = e => new { e.new_price2 };
                        break;
                    case "old_vip_price2":
                        // The numbered vip tiers 2 to 5 map to old_vipN and new_vipN, not to the
                        // priceN columns. For example, "vip_price3" reads new_vip3.
                        orderByExpression = e => new { e.old_vip2 };
                        break;
                    case "vip_price2":
                        orderByExpression = e => new { e.new_vip2 };
                        break;
                    case "old_vip_price3":
                        orderByExpression = e => new { e.old_vip3 };
                        break;
                    case "vip_price3":
                        orderByExpression = e => new { e.new_vip3 };
                        break;
                    case "old_vip_price4":
                        orderByExpression = e => new { e.old_vip4 };
                        break;
                    case "vip_price4":
                        orderByExpression = e => new { e.new_vip4 };
                        break;
                    case "old_vip_price5":
                        orderByExpression = e => new { e.old_vip5 };
                        break;
                    case "vip_price5":
                        orderByExpression = e => new { e.new_vip5 };
                        break;
                    case "old_base_price":
                        orderByExpression = e => new { e.old_price3 };
                        break;
                    case "base_price":
                        orderByExpression = e => new { e.new_price3 };
                        break;
                    case "old_base_price1":
                        // The numbered base tiers 1 to 8 map to old_baseN and new_baseN. The
                        // unnumbered "base_price" already uses new_price3 above.
                        orderByExpression = e => new { e.old_base1 };
                        break;
                    case "base_price1":
                        orderByExpression = e => new { e.new_base1 };
                        break;
                    case "old_base_price2":
                        orderByExpression = e => new { e.old_base2 };
                        break;
                    case "base_price2":
                        orderByExpression = e => new { e.new_base2 };
                        break;
                    case "old_base_price3":
                        orderByExpression = e => new { e.old_base3 };
                        break;
                    case "base_price3":
                        orderByExpression = e => new { e.new_base3 };
                        break;
                    case "old_base_price4":
                        orderByExpression = e => new { e.old_base4 };
                        break;
                    case "base_price4":
                        orderByExpression = e => new { e.new_base4 };
                        break;
                    case "old_base_price5":
                        orderByExpression = e => new { e.old_base5 };
                        break;
                    case "base_price5":
                        orderByExpression = e => new { e.new_base5 };
                        break;
                    case "old_base_price6":
                        orderByExpression = e => new { e.old_base6 };
                        break;
                    case "base_price6":
                        orderByExpression = e => new { e.new_base6 };
                        break;
                    case "old_base_price7":
                        orderByExpression = e => new { e.old_base7 };
                        break;
                    case "base_price7":
                        orderByExpression = e => new { e.new_base7 };
                        break;
                    case "old_base_price8":
                        orderByExpression = e => new { e.old_base8 };
                        break;
                    case "base_price8":
                        orderByExpression = e => new { e.new_base8 };
                        break;
                    case "old_scheme_price":
                        // Scheme prices use suffix 4 of the old_price and new_price column pair.
                        orderByExpression = e => new { e.old_price4 };
                        break;
                    case "scheme_price":
                        orderByExpression = e => new { e.new_price4 };
                        break;
                    // An unrecognised key leaves the base selector in place and does not throw.
                    default:
                        break;
                }
            }
            // The returned expression is a single-column key, so any secondary ordering has to
            // come from the caller.
            return orderByExpression;
        }
    }
}
