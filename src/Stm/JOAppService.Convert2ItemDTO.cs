/*
 * Builds a JOItemDTO from a DistinctInnerItemInfo by copying the item's fields, then replaces the
 * supplier number and name with those from the supplier table when a matching record exists.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService
    {
        protected override JOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // This loads every row with flag "S" whose number equals the item's main_supcust. If
            // none match, the DTO keeps main_supcust and the item's own sup_name.
            var supcusts = Repository.t_bd_supcust_info.Where(r => r.supcust_flag == "S" && r.supcust_no == item.main_supcust).ToList();
            var ret = new JOItemDTO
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
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                real_qty = 0,
                large_qty = 0,
                box_conn_qty = item.box_conn_qty,
                sup_no = item.main_supcust,
                sup_name = item.sup_name,
            };

            if (supcusts.Any())
            {
                // The query has no ordering, so when several rows match, which one is used depends
                // on the order the database returns.
                var supcust = supcusts.First();
                ret.sup_no = supcust.supcust_no;
                ret.sup_name = supcust.sup_name;
            }

            // The supplier fields are set only after the copy, so a matched record overrides the
            // item's values.
            return ret;
        }
    }
}
