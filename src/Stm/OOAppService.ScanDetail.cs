/*
 * Builds order detail lines from scanned or imported items and recalculates their derived amounts.
 * RefreshImportDetailDTO merges imported rows into one detail through a column map, then derives
 * the box quantity, amounts, tax and margin rate. GetScanDetail turns a scanned code, including a
 * scale-label barcode that starts with the configured prefix, into a single item. It filters and
 * validates that item, fills in its price and producer data, and converts it to a detail.
 * getItemsEx does the same enrichment for an item DTO, and CreateDetailDTOOrderBy adds sort keys
 * on top of the base ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService


    {
        /// <summary>
        /// Merges every imported row that belongs to this detail into d. Only the real_qty column
        /// is summed across all rows; price, barcode and dates come from the first row, so
        /// importData must hold at least one row when those columns are mapped. Destination names
        /// that are not handled are ignored.
        /// </summary>
        protected void RefreshImportDetailDTO(OODetailDTO d, List<ImportColumnMap> columnMaps, List<DataRow> importData)
        {
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        {
                            // The imported total is added to the quantity the detail already has.
                            // For example, 5 existing plus rows of -3 and -4 gives -2, which the
                            // next check clamps to 0.
                            d.real_qty = SIConverter.TryDec(d.real_qty) + importData.Sum(row => SIConverter.TryDec(row[map.source]));

                            if (d.real_qty < 0)
                            {
                                d.real_qty = 0;
                            }
                        }
                        break;
                    case "price":
                        {
                            d.price = SIConverter.TryDec(importData.First()[map.source]);
                        }
                        break;
                    case "item_barcode":
                        {
                            // A barcode is kept only when stock_type is "P"; every other stock
                            // type gets an empty barcode.
                            d.item_barcode = d.stock_type == "P" ? SIConverter.TryStr(importData.First()[map.source]) : "";
                        }
                        break;
                    case "produce_date":
                        {
                            d.produce_date = SIConverter.TryDateTime(importData.First()[map.source]);
                        }
                        break;
                    case "valid_date":
                        {
                            d.valid_date = SIConverter.TryDateTime(importData.First()[map.source]);
                        }
                        break;

                    default:
                        break;
                }
            }

            // A box_conn_qty of "0" means no box quantity is kept. Otherwise large_qty = real_qty
            // / spec, with a null or zero spec treated as 1, so 24 units at spec 12 give 2.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            }

            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            // Tax is taken out of a tax-inclusive amount: a sub_amt of 113 at a tax of 0.13 gives
            // tax_amt 13 and not_tax_amt 100.
            d.tax_amt = (((d.sub_amt ?? 0) * (d.tax ?? 0)) / (1 + (d.tax ?? 0)));
            d.not_tax_amt = ((d.sub_amt ?? 0) / (1 + (d.tax ?? 0)));
            var c = d.sale_total ?? 0;
            // Margin rate is (sale_total - sub_amt) / sale_total, and a zero sale_total divides by
            // 1 instead. A sale_total of 150 and a sub_amt of 120 give 0.2.
            d.avg_rate = (c - (d.sub_amt ?? 0)) / (c == 0 ? 1 : c);
        }

        /// <summary>
        /// Returns 1 and sets detailDTO on success. Returns 0 with msg set when the item is
        /// rejected by type, fails validation or is not found.
        /// </summary>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out OODetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;

            string freshItemPLU = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);

            //获取详细参数
            string newItemNo = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal freshWeight = 0;
            //判断是否离称商品条码
            if (!string.IsNullOrEmpty(freshItemPLU) && itemNo.StartsWith(freshItemPLU))
            {
                // When the code parses as a scale-label item, the item number taken from it
                // replaces itemNo. The amount and weight flags are kept for FreshDeatil further
                // down.
                FreshItemParse(freshItemPLU, itemNo.Trim(), ref newItemNo, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref freshWeight);

                if (bFreshItem)
                {
                    itemNo = newItemNo;
                }
            }
            //获取商品
            List<string> itemNos = new List<string> { itemNo };
            //商品查询的特殊过滤条件
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            string discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? dicQueryParams["discount"] : "");

            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");

            IQueryable<InnerItemInfo> queryableItems;
            // A non-empty requirePlace switches the lookup to the query variant that also reads
            // places.
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryableItems = GetInQueryableItems(stockNo, curOperId, itemNos);
            }
            else
            {
                queryableItems = GetInQueryableItemsWithPlaces(stockNo, curOperId, itemNos);
            }

            //搜索条件
            List<Expression<Func<InnerItemInfo, bool>>> createScanWhereExpr = CreateScanWhereExpr(dicQueryParams);
            // Each extra condition is chained as another Where, so all of them must hold.
            if (createScanWhereExpr != null && createScanWhereExpr.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> w in createScanWhereExpr)
                {
                    queryableItems = queryableItems.Where(w);
                }
            }

            List<InnerItemInfo> rawItems = queryableItems.ToList();
            // The item type filter applies only when exactly one item matched. Removing that item
            // ends the scan with a message that names its type.
            if (rawItems.Count() == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    rawItems = rawItems.Where(c => c.item_no_type != filterItemNoType).ToList();

                    if (rawItems.Count == 0)
                    {
                        string currentStr = GetItemNoTypeDesc(filterItemNoType);

                        msg = "该商品【" + itemNo + "】属于【" + currentStr + "】,不允许" + currentStr + "发生业务！";

                        return 0;
                    }
                }
            }


            List<InnerItemInfo> validTemp = null;
            // ValidateItems reports failure with 0 and its own msg. Its filtered list feeds
            // GetFirstItem.
            int ret = ValidateItems(rawItems, itemNo, out validTemp, ref msg);

            if (ret == 0)
            {
                return 0;
            }

            DistinctInnerItemInfo item = (DistinctInnerItemInfo)GetFirstItem(itemNo, validTemp, null);
            if (item != null)
            {
                CompletePriceInfo(item, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(item);

                if (!string.IsNullOrEmpty(discount))
                {
                    // A numeric discount value overrides num1 before conversion. Convert.ToDecimal
                    // throws if the value is not a number.
                    item.num1 = Convert.ToDecimal(discount); //品牌折让
                }

                detailDTO = Convert2TDetailDTO(item);
                // The scanned count becomes the line quantity before the scale-label adjustment
                // and the amount refresh run on it.
                detailDTO.real_qty = count;
                FreshDeatil(detailDTO, bFreshItem, decFreshAmt, bFreshWgt);
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }

        /// <summary>
        /// Fills in the price and producer data of an already resolved item and returns a new item
        /// DTO. The itemDTO that was passed in is replaced, not updated.
        /// </summary>
        private OOItemDTO getItemsEx(string stockNo,
          Dictionary<string, object> queryParams,
          string curOperId, string curBranchNo,
          OOItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);

            itemDTO = Convert2ItemDTO(item);

            if (!string.IsNullOrEmpty(discount))
            {
                item.num1 = Convert.ToDecimal(discount);//品牌折让
            }

            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        protected override Func<OODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // Starts from the base mapping and replaces it only for the listed keys. Any other key
            // keeps the base result.
            Func<OODetailDTO, object> ret = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    ret = e => e.sale_price;
                    break;
                case "sale_total":
                    ret = e => e.sale_total;
                    break;
                case "produce_date":
                    ret = e => e.produce_date;
                    break;
                case "valid_date":
                    ret = e => e.valid_date;
                    break;
                case "product_area":
                    ret = e => e.product_area;
                    break;
                case "vip_price":
                    ret = e => e.vip_price;
                    break;
                case "item_barcode":
                    ret = e => e.item_barcode;
                    break;
            }
            return ret;
        }



    }
}
