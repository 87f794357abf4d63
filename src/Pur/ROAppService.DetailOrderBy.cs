/*
 * Supplies two overrides of the shared purchase-sheet service for this sheet type. The first maps
 * a column key to a sort key selector over t_pm_sheet_detail rows. It keeps whatever the base
 * class returns and replaces it only for the date, numeric, quantity and price columns listed. The
 * second turns a distinct item record into an ROItemDTO. It copies the record's fields, then reads
 * package ratio, brand name and class name from the repository, so each call runs three lookups.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        /// <summary>
        /// Returns a selector whose value is an anonymous object wrapping one detail column. For
        /// example, order "num3" yields e =&gt; new { e.num3 }, while a key that no case lists,
        /// such as "item_no", keeps the base selector unchanged.
        /// </summary>
        protected override Expression<Func<t_pm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base result is computed first so that every key without a case below, including
            // a null order, still gets the base class's selector rather than null.
            Expression<Func<t_pm_sheet_detail, object>> func = base.CreateDetailOrderByExpression(order);
            // Matching is exact and case sensitive, so "Num3" or " num3" falls through to the base
            // selector.
            switch (order)
            {

                case "date1":
                    // Wrapping the column in an anonymous type makes the lambda body a reference
                    // type. It then fits Func<t_pm_sheet_detail, object> without a conversion for
                    // value-type columns, and every case below follows the same pattern.
                    func = e => new { e.date1 };
                    break;
                case "date2":
                    func = e => new { e.date2 };
                    break;
                case "num1":
                    func = e => new { e.num1 };
                    break;
                case "num2":
                    func = e => new { e.num2 };
                    break;
                case "num3":
                    func = e => new { e.num3 };
                    break;
                case "num4":
                    func = e => new { e.num4 };
                    break;
                case "num5":
                    func = e => new { e.num5 };
                    break;
                case "calc_qty":
                    func = e => new { e.calc_qty };
                    break;
                case "orgi_price":
                    func = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    func = e => new { e.valid_price };
                    break;
                case "order_qty":
                    func = e => new { e.order_qty };
                    break;
                case "large_qty":
                    func = e => new { e.large_qty };
                    break;
                case "tax":
                    func = e => new { e.tax };
                    break;
                case "send_qty":
                    func = e => new { e.send_qty };
                    break;
                case "sale_price":
                    func = e => new { e.sale_price };
                    break;
                case "date7":
                    func = e => new { e.date7 };
                    break;
                case "date8":
                    func = e => new { e.date8 };
                    break;
                case "coef_adjust":
                    func = e => new { e.coef_adjust };
                    break;
                case "come_num":
                    func = e => new { e.come_num };
                    break;
                case "ref_pri":
                    func = e => new { e.ref_pri };
                    break;
                case "price1":
                    func = e => new { e.price1 };
                    break;
                case "price2":
                    func = e => new { e.price2 };
                    break;
                case "com_rate":
                    func = e => new { e.com_rate };
                    break;
                case "produce_date":
                    func = e => new { e.produce_date };
                    break;
                case "valid_date":
                    func = e => new { e.valid_date };
                    break;
                case "cost_money":
                    func = e => new { e.cost_money };
                    break;
                case "profit_rate":
                    func = e => new { e.profit_rate };
                    break;
                case "balance_price":
                    func = e => new { e.balance_price };
                    break;
                case "adjust_num2":
                    func = e => new { e.adjust_num2 };
                    break;
                case "incoming_num":
                    func = e => new { e.incoming_num };
                    break;
                case "num6":
                    func = e => new { e.num6 };
                    break;
                case "num7":
                    func = e => new { e.num7 };
                    break;
                case "num8":
                    func = e => new { e.num8 };
                    break;
                case "num9":
                    func = e => new { e.num9 };
                    break;
                case "num10":
                    func = e => new { e.num10 };
                    break;
                case "num11":
                    func = e => new { e.num11 };
                    break;
                case "num12":
                    func = e => new { e.num12 };
                    break;
                case "num13":
                    func = e => new { e.num13 };
                    break;
                case "num14":
                    func = e => new { e.num14 };
                    break;
                case "num15":
                    func = e => new { e.num15 };
                    break;
                case "num16":
                    func = e => new { e.num16 };
                    break;
                case "num17":
                    func = e => new { e.num17 };
                    break;
                case "num18":
                    func = e => new { e.num18 };
                    break;
                case "num19":
                    func = e => new { e.num19 };
                    break;
                case "num20":
                    func = e => new { e.num20 };
                    break;
            }
            // Hands back either the selector chosen above or the untouched base selector. This
            // method never sorts; it only builds the key.
            return func;
        }


        /// <summary>
        /// Builds the DTO from the distinct item record, then adds data the record does not carry,
        /// read through Repository.
        /// </summary>
        protected override ROItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // A few fields are renamed on the way: spec and tax come from purchase_spec and
            // purchase_tax, and cost_price comes from avg_cost. A null item_price becomes 0, while
            // the other fields are copied as they are.
            ROItemDTO dto = new ROItemDTO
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
            // A t_bd_item_info row must exist for the item number, because package_ratio is read
            // straight off the FirstOrDefault result. Here dto.item_no equals item.item_no, set in
            // the initializer above.
            dto.package_ratio = this.Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == dto.item_no).package_ratio;
            // Projecting to the name before FirstOrDefault means a missing brand row gives a null
            // item_brandname instead of an exception. The class lookup on the next line behaves
            // the same way.
            dto.item_brandname = this.Repository.t_bd_item_brand.Where(p => p.item_brand == item.item_brand).Select(p => p.item_brandname).FirstOrDefault();
            dto.item_clsname = this.Repository.t_bd_item_cls.Where(p => p.item_clsno == item.item_clsno).Select(p => p.item_clsname).FirstOrDefault();
            // These codes are copied after the lookups, but the lookups read item rather than dto,
            // so moving these two lines does not change the result.
            dto.item_brand = item.item_brand;
            dto.item_clsno = item.item_clsno;
            return dto;
        }
    }
}
