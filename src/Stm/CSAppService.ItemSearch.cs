/*
 * Item lookup for the combine/split document. GetLikeQueryableItems narrows the stock's and
 * operator's item query by a search text, and DistinctQueryableItems collapses joined item rows
 * into DistinctInnerItemInfo objects using InnerItemInfoComparer. getItemsEx fills an item's
 * multi-level prices, then converts it to a CSItemDTO. GetBarcodes runs a barcode query and
 * reports how many matched, handing back a DTO only when the match is unique.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 组合拆分单。
    /// </summary>
    public partial class CSAppService
    {
        /// <summary>
        /// 通过ItemDTO返回商品详细信息。
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private CSItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, CSItemDTO itemDTO, DistinctInnerItemInfo item)
        {
            //填充多级售价
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            //将Item转换为ItemDTO
            itemDTO = Convert2ItemDTO(item);
            // The result is the DTO built from item after CompletePriceInfo has filled its prices,
            // so the two calls must keep this order; the incoming itemDTO value does not affect
            // the result.
            return itemDTO;
        }

        /// <summary>
        /// 获取匹配项（支持编号/自编码/厂商/备注/条码/名称）。
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="curOperId"></param>
        /// <param name="itemNo"></param>
        /// <param name="exactMatch"></param>
        /// <returns></returns>
        private IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            // The base query covers all items for this stock and operator; the filters below are
            // added to it as IQueryable expressions, so nothing is fetched here.
            var items = GetAllQueryableItems(stockNo, curOperId);
            // A null, empty or whitespace-only itemNo becomes "", and any other value is trimmed,
            // so "  A01 " is searched as "A01".
            var queryText = string.IsNullOrEmpty(itemNo) || string.IsNullOrWhiteSpace(itemNo.Trim()) ? "" : itemNo.Trim();
            // With no search text the unfiltered base query is returned.
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
                return items;
            // exactMatch chooses between trimmed equality and substring matching; in both modes a
            // match in any one of the six fields is enough.
            if (exactMatch)
            {
                // Each field is trimmed before comparing, so a stored " A01 " equals the query
                // "A01", while "A0" does not match it.
                items = items.
                    Where(i =>
                    i.item_no.Trim() == queryText
                    || i.item_subno.Trim() == queryText
                    || i.item_supcust.Trim() == queryText
                    || i.item_rem.Trim() == queryText
                    || i.item_barcode.Trim() == queryText
                    || i.item_name.Trim() == queryText
                    );
            }
            else
            {
                // Substring mode: the query "01" matches an item whose item_no is "A01" or whose
                // name contains "01".
                items = items.
                    Where(i =>
                    i.item_no.Contains(queryText)
                    || i.item_subno.Contains(queryText)
                    || i.item_supcust.Contains(queryText)
                    || i.item_rem.Contains(queryText)
                    || i.item_barcode.Contains(queryText)
                    || i.item_name.Contains(queryText)
                    );
            }

            // This is still an unexecuted query; the caller decides when to run it.
            return items;
        }

        /// <summary>
        /// 将 主表关联从表后的 InnerItemInfo list 去重为 DistinctInnerItemInfo list。
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            // Each joined row is copied field by field; a null sale_price becomes 0, and the other
            // fields keep their values.
            var distinctItemsPre = items.
            Select(i => new DistinctInnerItemInfo()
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
            }
            );
            // InnerItemInfoComparer decides which projected rows count as the same item; Distinct
            // keeps the first row of each equal group, and ToList runs the query.
            var distinctItems = distinctItemsPre.Distinct(new InnerItemInfoComparer()).ToList();
            return distinctItems;
        }
        /// <summary>
        /// 获取商品多规格计算件数时需要调用的方法，重载该方法实现不同功能模块对条码的区别处理，如零售不做特殊规格区分。
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curStockNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public virtual int GetBarcodes(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curStockNo, out ItemBarcodeDTO itemDTO, ref string msg)
        {
            // The out value must be set on every path; it stays null unless exactly one barcode
            // matches.
            itemDTO = null;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // The barcode query is run once into a list, so the count and the single-match lookup
            // below see the same rows.
            var barcodes = GetLikeQueryableBarcodes(stockNo, queryParams, curOperId, curStockNo);
            var barcodeList = barcodes.ToList();
            int count = barcodeList.Count();
            // No match: msg explains why, and 0 is returned with itemDTO null.
            if (count == 0)
            {
                msg = "没有找到该批次信息!";
                return 0;
            }
            else if (count == 1)
            {
                // Exactly one match: that barcode becomes the out DTO and 1 is returned.
                var barcode = barcodeList.First();
                itemDTO = barcode;
                return 1;
            }
            else
            {
                // Several matches: only the count is returned, itemDTO stays null and msg is
                // unchanged, so callers tell this case apart by a return value above 1.
                return barcodeList.Count;
            }

        }

    }
}
