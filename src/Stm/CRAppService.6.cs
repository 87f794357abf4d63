using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// 增加功能：模糊查询
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="curOperId"></param>
        /// <param name="itemNo"></param>
        /// <param name="exactMatch"></param>
        /// <returns></returns>
        protected IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            IQueryable<InnerItemInfo> items = GetAllQueryableItemsByBarcode(stockNo, curOperId);
            // A null, empty or whitespace-only itemNo becomes an empty query, so the next check
            // returns every item unfiltered.
            string queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
                return items;
            if (exactMatch)
            {
                List<string> itemNos = new List<string>();
                //如果条码档条码匹配时，也使用货号去匹配
                var queryableBarcode = Repository.t_bd_item_barcode.Where(r => r.item_barcode == queryText);
                // The barcode table is queried on its own and its item numbers are loaded into a
                // list, so the item filter below can match them by a membership test; when no
                // barcode matches, the list stays empty and that condition is false for every
                // item.
                if (queryableBarcode.Any())
                {
                    itemNos = queryableBarcode.Select(r => r.item_no).Distinct().ToList();
                }

                // Exact mode compares trimmed column values with the trimmed query, but the
                // barcode-derived item numbers are compared with item_no untrimmed.
                items = items.Where(i =>
                        i.item_no.Trim() == queryText ||
                        i.item_subno.Trim() == queryText ||
                        i.item_supcust.Trim() == queryText ||
                        i.item_rem.Trim() == queryText ||
                        itemNos.Contains(i.item_no) ||
                        i.item_name.Trim() == queryText
                );
            }
            else
            {
                List<string> itemNos = new List<string>();
                //如果条码档条码匹配时，也使用货号去匹配
                var queryableBarcode = Repository.t_bd_item_barcode.Where(r => r.item_barcode.Contains(queryText));
                if (queryableBarcode.Any())
                {
                    itemNos = queryableBarcode.Select(r => r.item_no).Distinct().ToList();
                }

                // Partial mode matches the query anywhere in each field, with no trimming of the
                // column values.
                items = items.Where(i =>
                        i.item_no.Contains(queryText) ||
                      i.item_subno.Contains(queryText) ||
                      i.item_supcust.Contains(queryText) ||
                      i.item_rem.Contains(queryText) ||
                      itemNos.Contains(i.item_no) ||
                      i.item_name.Contains(queryText)
                     );
            }

            // Only the barcode lookup has run so far; the item query runs when the caller
            // enumerates it.
            return items;
        }
        /// <summary>
        /// 过滤信息
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            // A null sale_price becomes 0 in the distinct record.
            var result = items.Select(i => new DistinctInnerItemInfo
            {
                item_no = i.item_no,
                valid_days = i.valid_days,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_price = i.item_price,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                item_brandname = i.item_brandname,
                unit_no = i.unit_no,
                pro_code1 = i.pro_code1,
                pro_code2 = i.pro_code2,
                pro_code3 = i.pro_code3,
                pro_code4 = i.pro_code4,
                pro_code5 = i.pro_code5,
                pro_code6 = i.pro_code6,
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
                price = i.price,
                base_price = i.base_price,
                sale_price = i.sale_price ?? 0,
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
                product_area = i.product_area,
                stock_qty = i.stock_qty,
                avg_cost = i.avg_cost,
                cr_stock_qty = i.cr_stock_qty
            });

            // Every projected record is a new object, so default equality would never find
            // duplicates; InnerItemInfoComparer decides which records count as the same.
            return result.Distinct(new InnerItemInfoComparer()).ToList();
        }
    }
}
