using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>The item rows of the direct-delivery order's pickers and scans as order items.</summary>
    public partial class ZOAppService
    {
        /// <summary>
        /// The rows of the item pickers as order items: purchase spec and tax as spec and tax,
        /// the average cost as cost price, the prices, place, class, brand and main supplier kept.
        /// </summary>
        private List<ZOItemDTO> Convert2ItemDTO_New(List<ZOItemDTO> items)
        {
            return items.Select(Convert2ItemDTO_new).ToList();
        }

        /// <summary>An item row as the order's item: see Convert2ItemDTO_New; a missing item price is 0.</summary>
        private ZOItemDTO Convert2ItemDTO_new(ZOItemDTO item)
        {
            return new ZOItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price ?? 0m,
                spec = item.purchase_spec,
                purchase_spec = item.purchase_spec,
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
                combine_sta = item.combine_sta,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                product_area = item.product_area,
                item_englishname = item.item_englishname,
                item_clsname = item.item_clsname,
                item_brandname = item.item_brandname,
                main_supcust = item.main_supcust,
                box_conn_qty = item.box_conn_qty,
                supcust_no = item.supcust_no,
                sup_name = item.sup_name,
                build_date = item.build_date
            };
        }
    }
}
