/*
 * Builds CSDetailDTO detail rows from item records, recomputes their line amount after scanning or
 * import, and looks up items for the item-entry popup. GetItems narrows a queryable item source
 * with filters, caps and validates it, collapses duplicates, then fills a CSItemDTO through
 * getItemsEx only when exactly one item is chosen. The refresh methods share one rule: sub_amt is
 * recomputed from qty and price after any field that feeds it has changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;
using System.Data;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService





    {
        protected List<CSDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection runs inside the queryable source and ToList materializes it. Purchase
            // spec, purchase tax and average cost fill spec, tax and cost_price, while quantities,
            // amounts and memo start at zero or empty.
            var detailDtos = items.Select(item => new CSDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                large_qty = 0,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = "",
            }).ToList();
            return detailDtos;
        }

        /// <summary>
        /// Uses the same mapping as the queryable overload for one in-memory item, so a field added
        /// to one overload needs adding to the other.
        /// </summary>
        protected CSDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            CSDetailDTO d = new CSDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                large_qty = 0,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = "",
            };
            return d;
        }

        protected void RefreshScanDetailDTO(CSDetailDTO d)
        {
            // A missing qty or price counts as zero, so qty 3 with price 2.5 gives 7.5 and a null
            // price gives 0.
            d.sub_amt = d.qty.GetValueOrDefault(0) * d.price.GetValueOrDefault(0);
        }

        /// <summary>
        /// 刷新导入的单身数据
        /// </summary>
        /// <param name="d"></param>
        protected void RefreshImportDetailDTO(CSDetailDTO d)
        {

            d.sub_amt = d.qty.GetValueOrDefault(0) * d.price.GetValueOrDefault(0);
        }

        /// <summary>
        /// Each map names a DataRow column in source and a detail field in dest; dests other than
        /// real_qty, price and valid_date are ignored, and a later map for the same dest overwrites
        /// an earlier one.
        /// </summary>
        protected void RefreshImportDetailDTO(CSDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap ci in columnMaps)
            {
                switch (ci.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[ci.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[ci.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[ci.source]);
                        break;
                    default:
                        break;
                }
            }
            // Recomputed after the loop so that an imported price is used; the product takes qty,
            // not the imported real_qty.
            d.sub_amt = d.qty.GetValueOrDefault(0) * d.price.GetValueOrDefault(0);
        }

        /// <summary>
        /// 最普通的弹出商品档案
        /// </summary>
        /// <param name="queryParams"></param>
        /// <param name="itemDTO"></param>
        /// <returns></returns>
        public int GetItems(string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo, out CSItemDTO itemDTO, ref string msg)
        {
            List<InnerItemInfo> theResult; bool isExactMatch;

            itemDTO = null;
            // Exact matching is off unless the caller passes isItemExactMatch.
            isExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            // With no popPageSizeSet at most 200 rows are read; a value of 1 reads only the first
            // match.
            int qtyPopSelect = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;//用来控制是否只获取第一个、获取两个、或获取n个
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : string.Empty;
            var iqable = this.GetLikeQueryableItems(stockNo, curOperId, itemNo, isExactMatch);
            var onItemEnterWhereExprs = CreateOnItemEnterWhereExpr(queryParams);
            if (onItemEnterWhereExprs != null && onItemEnterWhereExprs.Count > 0)
            {
                foreach (var onItemEnterWhereExpr in onItemEnterWhereExprs)
                {
                    // Each extra expression is added with Where, so all of them must hold for a
                    // row to remain.
                    iqable = iqable.Where(onItemEnterWhereExpr);
                }
            }

            // The cap is applied before validation and de-duplication, so fewer distinct items
            // than the cap may come back.
            var queryData = iqable.Take(qtyPopSelect).ToList();
            var validedQueryData = ValidateItems(queryData, itemNo, out theResult, ref msg);
            if (validedQueryData == 0)
            {
                // When validation finds nothing, 0 is returned and itemDTO stays null.
                return validedQueryData;
            }

            var dritem = DistinctQueryableItems(theResult);
            // Zero or several distinct items leave the choice to the caller unless an item number
            // matches itemNo exactly.
            if (dritem.Count != 1)
            {
                var dritemEx = dritem.FindAll(delegate (DistinctInnerItemInfo x)
                {
                    return x.item_no == itemNo;
                });

                // For itemNo "100" matching items "100" and "1001", the exact item "100" is picked
                // and 1 is returned.
                if (dritemEx.Count == 1)
                {
                    itemDTO = this.getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, dritemEx[0]);
                    return 1;
                }

                // Returns the number of candidates with itemDTO still null, so a caller can open a
                // selection list when it is greater than 1.
                return dritem.Count;
            }

            DistinctInnerItemInfo item = dritem.First();
            itemDTO = this.getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, item);

            return 1;
        }
    }
}
