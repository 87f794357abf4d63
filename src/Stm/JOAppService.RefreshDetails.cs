/*
 * Builds and recalculates detail lines for JOAppService from item records. A scanned code goes
 * through GetScanDetail, which may turn a fresh-code prefix into an item number, narrows the item
 * query with the request's filters, and picks and prices one item. Convert2TDetailDTO then copies
 * that item into a zero-quantity detail, and RefreshScanDetailDTO fills in the amounts. Each
 * Refresh method shares one calculation: box count from quantity and spec, cost and sale totals,
 * the tax contained in the cost total, and the markup rate. The import overload first copies
 * mapped columns from a data row and then runs that same calculation.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService
    {
        protected override JODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {

            // Looks up suppliers flagged "S" whose number equals the item's main_supcust. The list
            // is materialised, so Any and First below run in memory. With no match, sup_no and
            // sup_name stay unset.
            var supList = this.Repository.t_bd_supcust_info.Where(r => r.supcust_flag == "S" && item.main_supcust == r.supcust_no).ToList();
            JODetailDTO sd = new JODetailDTO();
            sd.item_no = item.item_no;
            sd.item_name = item.item_name;
            sd.item_subno = item.item_subno;
            sd.item_supcust = item.item_supcust;
            sd.item_rem = item.item_rem;
            sd.item_size = item.item_size;
            sd.spec = item.purchase_spec;
            sd.tax = item.purchase_tax;
            sd.unit_no = item.unit_no;
            sd.item_price = item.item_price;

            sd.pro_code1 = item.pro_code1;
            sd.pro_code2 = item.pro_code2;
            sd.pro_code3 = item.pro_code3;
            sd.pro_code4 = item.pro_code4;
            sd.pro_code5 = item.pro_code5;
            sd.pro_code6 = item.pro_code6;
            sd.pro_code7 = item.pro_code7;
            sd.pro_code8 = item.pro_code8;
            sd.pro_code9 = item.pro_code9;

            sd.stock_type = item.stock_type;
            sd.product_area = item.product_area;
            sd.valid_days = item.valid_days;

            // Quantities and amounts start at zero. Callers set real_qty and then run a Refresh
            // method to fill them.
            sd.large_qty = 0;
            sd.real_qty = 0;
            sd.sale_price = item.sale_price;
            sd.price = item.price;
            // cost_price takes the item's average cost, not its purchase price.
            sd.cost_price = item.avg_cost;

            sd.sub_amt = 0;
            sd.sale_total = 0;
            sd.tax_amt = 0;

            sd.memo = "";
            sd.stock_qty = item.stock_qty;

            sd.box_conn_qty = item.box_conn_qty;

            // When several suppliers match, the first one returned is used.
            if (supList.Any())
            {
                t_bd_supcust_info first = supList.First();
                sd.sup_no = first.supcust_no;
                sd.sup_name = first.sup_name;
            }
            return sd;
        }



        protected override void RefreshScanDetailDTO(JODetailDTO d)
        {
            // box_conn_qty is a string, so only the exact text "0" zeroes large_qty. Otherwise
            // large_qty is real_qty / spec, with a null spec counting as 1. For example, 24 / 12
            // gives 2. A spec of 0 counts as 1 too.
            if (d.box_conn_qty=="0")
            {
                d.large_qty = 0;
            }
            else
            {
                // 单位换算计数
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            // 单价金额
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            // 售价金额
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            // 进项税金额
            d.tax_amt = (d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0)) / (1 + d.tax.GetValueOrDefault(0));

            // 计算加成率
            var realSaleTotal = d.sale_total.GetValueOrDefault(0);
            // With price 10, real_qty 24 and tax 0.13, sub_amt is 240 and tax_amt is 240 × 0.13 /
            // 1.13 ≈ 27.61, the tax already inside the total. With sale_price 15, sale_total is
            // 360 and avg_rate is (360 − 240) / 360 ≈ 0.33. When sale_total is 0 the divisor
            // becomes 1, so avg_rate equals −sub_amt, for example −240.
            d.avg_rate = (realSaleTotal - d.sub_amt.GetValueOrDefault(0)) / (realSaleTotal == 0 ? 1 : realSaleTotal);
        }


        /// <summary>
        /// Runs the same box-count and amount arithmetic as RefreshScanDetailDTO, but on a
        /// JOItemDTO. A change to one formula needs the same change in each Refresh method.
        /// </summary>
        protected override void RefreshItemDTO(JOItemDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            // 单价金额
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            // 售价金额
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            // 进项税金额
            d.tax_amt = (d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0)) / (1 + d.tax.GetValueOrDefault(0));

            // 计算加成率
            var realSaleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (realSaleTotal - d.sub_amt.GetValueOrDefault(0)) / (realSaleTotal == 0 ? 1 : realSaleTotal);
        }

        /// <summary>
        /// Without a column map, an imported line is recalculated exactly as a scanned line is.
        /// </summary>
        protected override void RefreshImportDetailDTO(JODetailDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            // 单价金额
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            // 售价金额
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            // 进项税金额
            d.tax_amt = (d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0)) / (1 + d.tax.GetValueOrDefault(0));

            // 计算加成率
            var realSaleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (realSaleTotal - d.sub_amt.GetValueOrDefault(0)) / (realSaleTotal == 0 ? 1 : realSaleTotal);
        }

        /// <summary>
        /// Mapped values are written before the calculation at the end, so the amounts use the
        /// imported quantity and price.
        /// </summary>
        protected override void RefreshImportDetailDTO(JODetailDTO d, List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            // 定义读取数据方法
            foreach (ImportColumnMap columnMap in columnMaps)
            {
                switch (columnMap.dest) // 目标字段
                {

                    case "real_qty": // 数量
                        // The imported quantity is added to what the line already holds rather
                        // than replacing it, so a dest mapped twice is summed. A negative result
                        // is clamped to 0: for example, 5 plus an imported −8 gives −3, which is
                        // stored as 0.
                        d.real_qty = d.real_qty.TryDec() + importData[columnMap.source].TryDec();
                        if (d.real_qty < 0)
                            d.real_qty = 0;
                        break;

                    case "price": // 价格
                        d.price = importData[columnMap.source].TryDec();
                        break;

                    case "item_barcode":
                        // The barcode is kept only for stock_type "P". Any other stock type gets
                        // an empty string.
                        d.item_barcode = d.stock_type == "P" ? importData[columnMap.source].TryStr() : "";
                        break;

                    case "produce_date":
                        d.produce_date = importData[columnMap.source].TryDateTime();
                        break;

                    case "valid_date":
                        d.valid_date = importData[columnMap.source].TryDateTime();
                        break;

                    // Columns mapped to any other dest are ignored.
                    default:
                        break;
                }
            }

            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            // 单价金额
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            // 售价金额
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            // 进项税金额
            d.tax_amt = (d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0)) / (1 + d.tax.GetValueOrDefault(0));

            // 计算加成率
            var realSaleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (realSaleTotal - d.sub_amt.GetValueOrDefault(0)) / (realSaleTotal == 0 ? 1 : realSaleTotal);
        }

        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out JODetailDTO detailDTO, ref string msg)
        {
            // Set first so that every return of 0 leaves the out value null.
            detailDTO = null;

            // 尝试解析生鲜码
            string FreshNo = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string FreshItemNo = "";
            bool isFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshWgt = 0;
            // An empty setting turns fresh-code parsing off. When the code starts with the prefix,
            // FreshItemParse reads the trimmed code. Only when it marks the code as fresh does the
            // parsed number replace itemNo for the lookup.
            if (!string.IsNullOrEmpty(FreshNo) && itemNo.StartsWith(FreshNo))
            {
                FreshItemParse(FreshNo, itemNo.Trim(), ref FreshItemNo, ref isFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshWgt);
                if (isFreshItem)
                    itemNo = FreshItemNo;
            }

            List<string> itemNos = new List<string>() { itemNo };

            // 扩展条件过滤
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            string discount = dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "";

            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";

            IQueryable<InnerItemInfo> queryLines;
            // A non-empty requirePlace switches to the query variant that also takes places.
            if (string.IsNullOrEmpty(requirePlace))
                queryLines = GetInQueryableItems(stockNo, curOperId, itemNos);
            else
                queryLines = GetInQueryableItemsWithPlaces(stockNo, curOperId, itemNos);

            var filters = this.CreateScanWhereExpr(dicQueryParams);
            if (filters != null && filters.Count > 0)
            {
                foreach (var filter in filters)
                {
                    // Each extra filter adds another Where, so every filter must hold. Nothing
                    // runs against the store until ToList.
                    queryLines = queryLines.Where(filter);
                }
            }

            var items = queryLines.ToList();
            // The item-type check applies only when exactly one row matched. With several rows it
            // is skipped here.
            if (items.Count() == 1)
            {
                // 只有一条数据需要限制商品类型
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    items = items.Where(r => MatchItemNoType(r, filterItemNoType)).ToList();
                    if (items.Count == 0)
                    {
                        string itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }

            List<InnerItemInfo> listItems = null;
            // A count of 0 ends the scan with 0, and msg stays as ValidateItems left it.
            int itemsCount = ValidateItems(items, itemNo, out listItems, ref msg);
            if (itemsCount == 0)
                return 0;

            DistinctInnerItemInfo firstItem = GetFirstItem(itemNo, listItems, null);
            if (firstItem != null)
            {
                // Price and pro-code details are completed before conversion, because
                // Convert2TDetailDTO copies its values from firstItem.
                CompletePriceInfo(firstItem, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(firstItem);
                if (!string.IsNullOrEmpty(discount))
                {
                    // Convert.ToDecimal throws FormatException when the discount string is not
                    // numeric.
                    firstItem.num1 = Convert.ToDecimal(discount);
                }
                detailDTO = Convert2TDetailDTO(firstItem);
                // The conversion leaves real_qty at 0, so the scanned count is set here. A null
                // count makes the Refresh step treat the quantity as 0.
                detailDTO.real_qty = count;
                FreshDeatil(detailDTO, isFreshItem, decFreshAmt, bFreshWgt);
                // Amounts are computed last, after the count and any fresh-code data have been
                // applied.
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }

    }

}
