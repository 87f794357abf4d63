/*
 * Shapes items and price-change lines for the price-change sheet service. Item queries pass
 * through DistinctQueryableItemsPX, which merges identical rows in the database. They then go to
 * Convert2ItemDTO, which runs the query and keeps the columns the item picker shows. Stored sheet
 * lines go through GetDetailDTO, which joins each line to its item and hands the row to Line to
 * rename the numbered price pairs. convertItemSubno2ItemNo looks up items by sub number in one
 * query.
 */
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
            // Distinct applies to the whole projected row, so it becomes one DISTINCT over every
            // column listed here, run by the database. Two rows for the same item that differ in
            // any one column, say branch_no "01" and "02", both survive. Convert2ItemDTO later
            // drops branch_no, item_price, main_supcust, shipment_spec, sale_tax, item_stock,
            // status, sale_flag and product_area, so such rows can look alike after it.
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
            // ToList runs the query here, so the caller gets a materialized list and enumerating
            // it again does not query again. Columns of the distinct row that PXItemDTO does not
            // take, such as branch_no and sale_flag, are left out.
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

        /// <summary>
        /// The sheet's lines as the page shows them: each stored old/new price pair under the
        /// names CreateDetail took them from, with the item's name, unit and size.
        /// </summary>
        protected override List<PXDetailDTO> GetDetailDTO(IQueryable<t_pc_price_flow_detail> details)
        {
            // Left join: a line whose item_no has no row in t_bd_item_info still comes back, with
            // item name, sub number, unit and size null. ToList ends the database part before Line
            // is called, because a query provider cannot turn a call to a C# method into SQL.
            var rows = (from d in details
                        join i in Repository.t_bd_item_info on d.item_no equals i.item_no into ij
                        from i in ij.DefaultIfEmpty()
                        select new { d, i.item_name, i.item_subno, i.unit_no, i.item_size }).ToList();
            return rows.Select(r => Line(r.d, r.item_name, r.item_subno, r.unit_no, r.item_size)).ToList();
        }

        /// <summary>
        /// Renames the detail table's numbered columns to the page's names. old_price/new_price
        /// become old_price/price. Stored pairs 1 to 6 are sale, VIP, base, scheme, minimum sale
        /// and counter price, and old_vipN/new_vipN and old_baseN/new_baseN map to vip_priceN and
        /// base_priceN. For example d.old_price3 becomes old_base_price, while old_base_price1
        /// comes from d.old_base1. avg_rate and the difference fields of PXDetailDTO are not set
        /// and stay null.
        /// </summary>
        private static PXDetailDTO Line(t_pc_price_flow_detail d, string itemName, string itemSubno, string unitNo, string itemSize)
        {
            return new PXDetailDTO
            {
                flow_id = d.flow_id,
                row_id = d.row_id,
                sheet_no = d.sheet_no,
                item_no = d.item_no,
                item_name = itemName,
                item_subno = itemSubno,
                unit_no = unitNo,
                item_size = itemSize,
                old_price = d.old_price,
                price = d.new_price,
                old_sale_price = d.old_price1,
                sale_price = d.new_price1,
                old_vip_price = d.old_price2,
                vip_price = d.new_price2,
                old_base_price = d.old_price3,
                base_price = d.new_price3,
                old_scheme_price = d.old_price4,
                scheme_price = d.new_price4,
                old_sale_min_price = d.old_price5,
                sale_min_price = d.new_price5,
                old_counter_price = d.old_price6,
                counter_price = d.new_price6,
                old_lyrate = d.old_lyrate,
                lyrate = d.new_lyrate,
                old_vip_price2 = d.old_vip2,
                old_vip_price3 = d.old_vip3,
                old_vip_price4 = d.old_vip4,
                old_vip_price5 = d.old_vip5,
                vip_price2 = d.new_vip2,
                vip_price3 = d.new_vip3,
                vip_price4 = d.new_vip4,
                vip_price5 = d.new_vip5,
                old_base_price1 = d.old_base1,
                old_base_price2 = d.old_base2,
                old_base_price3 = d.old_base3,
                old_base_price4 = d.old_base4,
                old_base_price5 = d.old_base5,
                old_base_price6 = d.old_base6,
                old_base_price7 = d.old_base7,
                old_base_price8 = d.old_base8,
                base_price1 = d.new_base1,
                base_price2 = d.new_base2,
                base_price3 = d.new_base3,
                base_price4 = d.new_base4,
                base_price5 = d.new_base5,
                base_price6 = d.new_base6,
                base_price7 = d.new_base7,
                base_price8 = d.new_base8
            };
        }

        /// <summary>The items whose sub number (货号) is one of the given ones, to turn imported sub numbers into item numbers.</summary>
        private List<t_bd_item_info> convertItemSubno2ItemNo(List<string> itemSubnos)
        {
            // Null or empty input returns an empty list without a database call, so callers need
            // no null check on the result.
            if (itemSubnos == null || itemSubnos.Count == 0)
                return new List<t_bd_item_info>();
            // Contains on the list is sent as one IN query. A sub number that several items share
            // returns all of them, and a sub number listed twice still returns each item once. A
            // sub number with no item adds nothing, so the result can be longer or shorter than
            // the input: ["A","A","B"] with one item each yields two items.
            return Repository.t_bd_item_info.Where(i => itemSubnos.Contains(i.item_subno)).ToList();
        }
    }
}
