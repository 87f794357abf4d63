/*
 * Turns a scanned code or an imported row into a KODetailDTO with its quantities and amounts.
 * GetScanDetail may first parse the code as a fresh-item code. It then queries matching items,
 * narrows them with the filters in dicQueryParams, validates them and builds the DTO from the
 * first item. It returns 1 with the DTO, or 0 with msg. RefreshImportDetailDTO copies mapped
 * import columns onto an existing DTO and recomputes its derived amounts.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class KOAppService
    {
        /// <summary>
        /// Columns whose dest matches none of the cases are ignored; the totals below are
        /// recomputed on every call.
        /// </summary>
        protected override void RefreshImportDetailDTO(KODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var _map in columnMaps)
            {
                switch (_map.dest)
                {
                    case "real_qty":
                        // Quantity accumulates instead of being replaced, so repeated rows add up;
                        // e.g. existing 5 plus imported -8 gives -3, which is clamped to 0.
                        d.real_qty = d.real_qty.TryDec() + importData[_map.source].TryDec();
                        if (d.real_qty < 0)
                            d.real_qty = 0;
                        break;
                    case "cost_price":
                        d.cost_price = importData[_map.source].TryDec();
                        break;
                    case "price":
                        d.price = importData[_map.source].TryDec();
                        break;
                    case "item_barcode":
                        // Barcode is kept only for stock_type "P"; any other type clears it.
                        d.item_barcode = d.stock_type == "P" ? importData[_map.source].TryStr() : "";
                        break;
                    case "produce_date":
                        d.produce_date = importData[_map.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[_map.source].TryDateTime();
                        break;
                    default:
                        break;
                }
            }
            // When box_conn_qty is "0" there is no large quantity; otherwise divide by spec,
            // treating null or 0 as 1, e.g. 24 / 12 = 2.
            if (d.box_conn_qty == "0")
                d.large_qty = 0;
            else
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            // Extracts the tax contained in a tax-inclusive amount: sub 113 with tax 0.13 gives
            // 113 * 0.13 / 1.13 = 13.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            decimal sale_total = d.sale_total ?? 0;
            // Margin of sale total over purchase amount, e.g. (100 - 80) / 100 = 0.2; a zero sale
            // total divides by 1, giving -sub_amt.
            d.avg_rate = (sale_total - (d.sub_amt ?? 0)) / (sale_total == 0 ? 1 : sale_total);
            d.cost_amt = (d.cost_price ?? 0) * (d.real_qty ?? 0);
            // Prices are defaulted to 0 only after the amounts above have used them.
            d.cost_price = d.cost_price ?? 0;
            d.sale_amt = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.sale_price = d.sale_price ?? 0;
        }

        /// <summary>
        /// 获取扫描的商品
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="count"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="detailDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out KODetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;
            // The prefix that marks fresh-item codes comes from system settings, with "22" as the
            // fallback.
            var frondNo = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);

            var newItemNo = "";
            bool isFreshItem = false;
            bool isConvert = false;
            decimal freshQty = 0;
            decimal freshAmt = 0;

            // Only codes starting with that prefix are parsed; the parsed quantity and convert
            // flag are kept for FreshDeatil below.
            if (!string.IsNullOrEmpty(frondNo) && itemNo.StartsWith(frondNo))
            {
                FreshItemParse(frondNo, itemNo.Trim(), out newItemNo, out isFreshItem, out isConvert, out freshQty, out freshAmt);
                if (isFreshItem)
                {
                    itemNo = newItemNo;
                }
            }
            var itemNos = new List<string> { itemNo };

            // Optional parameters; a missing key becomes an empty string, which disables that
            // option.
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            string discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? dicQueryParams["discount"] : "");

            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");

            IQueryable<InnerItemInfo> q;
            // A non-empty requirePlace switches to the query variant that includes places.
            if (string.IsNullOrEmpty(requirePlace))
            {
                q = GetInQueryableItems(stockNo, curOperId, itemNos);
            }
            else
            {
                q = GetInQueryableItemsWithPlaces(stockNo, curOperId, itemNos);
            }
            // Every returned expression is chained with Where, so all must hold; a null list adds
            // no filter.
            var whereLamdas = CreateScanWhereExpr(dicQueryParams);
            if (whereLamdas != null)
            {
                foreach (var whereLamda in whereLamdas)
                {
                    q = q.Where(whereLamda);
                }
            }
            var resultList = q.ToList();

            // The item-type restriction applies only when exactly one item matched; if that item
            // has the excluded type, the scan is rejected.
            if (resultList.Count == 1)   //判断属性限制
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    resultList = resultList.Where(o => o.item_no_type != filterItemNoType).ToList();
                    if (resultList.Count == 0)
                    {
                        string itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }
            List<InnerItemInfo> rlt;
            // A result of 0 ends the scan and returns whatever msg ValidateItems left.
            int iReturnValue = ValidateItems(resultList, itemNo, out rlt, ref msg);
            if (iReturnValue == 0)
            {
                return iReturnValue;
            }

            var item = (DistinctInnerItemInfo)GetFirstItem(itemNo, rlt, null);
            if (item != null)
            {
                CompletePriceInfo(item, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(item);
                if (!string.IsNullOrEmpty(discount))
                {
                    // A discount parameter overrides num1; Convert.ToDecimal throws if it is not
                    // numeric.
                    item.num1 = Convert.ToDecimal(discount);
                }
                detailDTO = Convert2TDetailDTO(item);
                // The scanned count is set before FreshDeatil gets the parsed fresh values and
                // RefreshScanDetailDTO runs.
                detailDTO.real_qty = count;

                FreshDeatil(detailDTO, isFreshItem, freshQty, isConvert);
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            // No item was found, so the scan fails with a not-found message.
            msg = "商品【" + itemNo + "】不存在！";
            return 0;
        }
    }
}
