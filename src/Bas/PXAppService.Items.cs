using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService
    {
        /// <summary>The items once each: rows that differ in no projected column are merged.</summary>
        private IQueryable<DistinctInnerItemInfo> DistinctQueryableItemsPX(IQueryable<InnerItemInfo> items)
        {
            return items.Select(i => new DistinctInnerItemInfo
            {
                item_no = i.item_no,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_price = i.item_price,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                unit_no = i.unit_no,
                pro_code1 = i.pro_code1,
                pro_code2 = i.pro_code2,
                pro_code3 = i.pro_code3,
                pro_code4 = i.pro_code4,
                pro_code5 = i.pro_code5,
                pro_code6 = i.pro_code6,
                pro_code7 = i.pro_code7,
                pro_code8 = i.pro_code8,
                pro_code9 = i.pro_code9,
                valid_days = i.valid_days,
                main_supcust = i.main_supcust,
                purchase_spec = i.purchase_spec,
                shipment_spec = i.shipment_spec,
                purchase_tax = i.purchase_tax,
                sale_tax = i.sale_tax,
                combine_sta = i.combine_sta,
                item_stock = i.item_stock,
                status = i.status,
                stock_type = i.stock_type,
                branch_no = i.branch_no,
                sale_flag = i.sale_flag,
                product_area = i.product_area,
                price = i.price,
                base_price = i.base_price,
                sale_price = i.sale_price,
                vip_price = i.vip_price,
                scheme_price = i.scheme_price,
                vip_price2 = i.vip_price2,
                vip_price3 = i.vip_price3,
                vip_price4 = i.vip_price4,
                vip_price5 = i.vip_price5,
                base_price1 = i.base_price1,
                base_price2 = i.base_price2,
                base_price3 = i.base_price3,
                base_price4 = i.base_price4,
                base_price5 = i.base_price5,
                base_price6 = i.base_price6,
                base_price7 = i.base_price7,
                base_price8 = i.base_price8,
                stock_qty = i.stock_qty,
                avg_cost = i.avg_cost
            }).Distinct();
        }

        /// <summary>The items as rows of the sheet's item picker, with their prices at the branch.</summary>
        private IEnumerable<PXItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.Select(i => new PXItemDTO
            {
                item_no = i.item_no,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                unit_no = i.unit_no,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                stock_type = i.stock_type,
                combine_sta = i.combine_sta,
                purchase_spec = i.purchase_spec,
                purchase_tax = i.purchase_tax,
                valid_days = i.valid_days,
                stock_qty = i.stock_qty,
                price = i.price,
                avg_cost = i.avg_cost,
                pro_code1 = i.pro_code1,
                pro_code2 = i.pro_code2,
                pro_code3 = i.pro_code3,
                pro_code4 = i.pro_code4,
                pro_code5 = i.pro_code5,
                pro_code6 = i.pro_code6,
                pro_code7 = i.pro_code7,
                pro_code8 = i.pro_code8,
                pro_code9 = i.pro_code9,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                sale_price = i.sale_price,
                scheme_price = i.scheme_price,
                vip_price = i.vip_price,
                vip_price2 = i.vip_price2,
                vip_price3 = i.vip_price3,
                vip_price4 = i.vip_price4,
                vip_price5 = i.vip_price5,
                base_price = i.base_price,
                base_price1 = i.base_price1,
                base_price2 = i.base_price2,
                base_price3 = i.base_price3,
                base_price4 = i.base_price4,
                base_price5 = i.base_price5,
                base_price6 = i.base_price6,
                base_price7 = i.base_price7,
                base_price8 = i.base_price8
            }).ToList();
        }

        /// <summary>The items whose sub number (货号) is one of the given ones, to turn imported sub numbers into item numbers.</summary>
        private List<t_bd_item_info> convertItemSubno2ItemNo(List<string> itemSubnos)
        {
            if (itemSubnos == null || itemSubnos.Count == 0)
                return new List<t_bd_item_info>();
            return Repository.t_bd_item_info.Where(i => itemSubnos.Contains(i.item_subno)).ToList();
        }
    }
}
