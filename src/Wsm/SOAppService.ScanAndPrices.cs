/*
 * Fills in prices and derived amounts on sales-order detail rows, and recalculates scanned and
 * item rows. CompletePriceInfo fetches the order, cost and sale price lists and the purchase specs
 * for all items in batch. It then sets each row's prices, amounts and margin rates, and finally
 * stores the branch number in _curBranchNo. RefreshScanDetailDTO and RefreshItemDTO share the same
 * quantity and amount formulas. When the item_batch_date setting is "1", both read _curBranchNo to
 * filter barcode stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService

    {

        public override void CompletePriceInfo(List<SODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Item numbers are gathered once, so the price and spec queries below run for the
            // whole list rather than per row.
            var itemNos = items.Select(p => p.item_no).ToList();
            // queryWhere stays empty when supplyNo is absent, and it is passed to GetBasePrice
            // either way.
            var queryWhere = "";
            if (queryParams.ContainsKey("supplyNo"))
            {
                queryWhere = Convert.ToString(queryParams["supplyNo"]);
            }
            // 订货价
            var priceLst = GetBasePrice(stockNo, queryWhere, itemNos);
            //购进价格
            var costPriceLst = GetAvgCost(itemNos, stockNo);
            // 取成本单价，销售单价
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            // Rows from this query are matched to order lines by item_no inside the loop below.
            var lstPurchase = (from e in Repository.t_bd_item_info where itemNos.Contains(e.item_no) select new { item_no = e.item_no, purchase_spec = e.purchase_spec }).ToList();


            items.ForEach(delegate(SODetailDTO p)
            {
                var lst = priceLst.Where(e => e.item_no == p.item_no).ToList();

                // FirstOrDefault leaves bjcan null when the item has no info row.
                p.bjcan = lstPurchase.Where(e => e.item_no == p.item_no).Select(p2 => p2.purchase_spec).FirstOrDefault();
                p.bj = getItemPurchasePriceBase(p, stockNo, p.supply_no, p.bjcan);
                // dh is read only from the subset of priceLst for this item.
                p.dh = getPriceFromLst(lst, p.item_no);
                // 采购成本价
                p.cost_price = getPriceFromLst(costPriceLst, p.item_no) ?? 0;
                p.sale_price = getPriceFromLst(salePriceLst, p.item_no) ?? 0;
                // A missing spec counts as 1, so cost 2.5 with spec 12 gives com_price 30.
                p.com_price = p.cost_price * (p.spec ?? 1);

                p.amt_b = p.bj * p.real_qty;
                p.amt = p.cost_price * p.real_qty;   // 计算完税价格
                // A null or zero bj skips the division, and in that case rateamt keeps its
                // previous value.
                if (p.bj == null || p.bj == 0)
                {
                    p.rate = 0;
                }
                else
                {
                    // For example, cost_price 11 and bj 10 give a rate of 0.1.
                    p.rate = (p.cost_price - p.bj) / p.bj;
                    p.rateamt = p.amt - p.amt_b;
                }

                // The nullable product is null when dh or real_qty is null.
                p.yfdhj = p.dh * p.real_qty;
                if (p.dh == null || p.dh == 0)
                {
                    p.dhrate = 0;
                }
                else
                {
                    p.dhrate = (p.cost_price - p.dh) / p.dh;
                }
               

            });

            // The later refresh methods read this field to filter barcode stock by branch.
            _curBranchNo = curBranchNo;
        }

        /// <summary>
        /// 暂存盘点使用
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }



        protected override void RefreshScanDetailDTO(SODetailDTO d)
        {
            // When box_conn_qty is "0", large_qty is zero. Otherwise a null or zero spec is
            // treated as 1, so real_qty 24 with spec 12 gives 2.
            if (d.box_conn_qty == "0") d.large_qty = 0;
            else d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);

            d.total_qty = d.real_qty ?? 0;
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            // sub_amt includes tax, so sub_amt 113 with tax 0.13 gives tax_amt 13 and
            // untaxed_income 100.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.send_amt = (d.valid_price ?? 0) * (d.send_qty ?? 0);
            d.untaxed_income = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
            d.cost_amt = (d.cost_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            // cost_price is defaulted here, before avg_amt and profit_per use it.
            d.cost_price = d.cost_price ?? 0;
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);
            // No null defaults apply here, so a null real_qty, send_qty or sub_amt makes avg_amt
            // null.
            d.avg_amt = d.sub_amt - d.cost_price * (d.real_qty + d.send_qty);
            // Only an exact zero denominator yields 0. A null denominator is not equal to 0, so
            // the division runs and gives null.
            d.profit_per = (d.valid_price * d.real_qty == 0) ? 0 : (d.sub_amt - d.cost_price * (d.real_qty + d.send_qty)) / (d.valid_price * d.real_qty);
            d.discounted_amt = d.orgi_amt - d.sub_amt;

            // The setting is read on every call.
            if (sysSetSrv.GetSystemValByVarId("item_batch_date", "0", true) == "1")
            {
                // The first four characters of branch_no must equal _curBranchNo. The newest
                // valid_date sorts first, so index 0 is the latest batch.
                var pv_value_list = Repository.t_im_barcode_stock.Where(t => t.branch_no.Substring(0, 4) == _curBranchNo && t.item_no.Trim() == d.item_no.Trim()).OrderByDescending(t => t.valid_date).ToList();
                // Only rows with stock_type "P" take the batch barcode and dates.
                if (d.stock_type == "P" && pv_value_list.Count > 0)
                {
                    d.item_barcode = pv_value_list[0].item_barcode;
                    d.produce_date = pv_value_list[0].produce_date;
                    d.valid_date = pv_value_list[0].valid_date;
                }
            }

        }


        /// <summary>
        /// 采购明细计算
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshItemDTO(SOItemDTO d)
        {
            // Same formulas as the scan refresh, but avg_amt, profit_per and discounted_amt are
            // not set here.
            if (d.box_conn_qty == "0") d.large_qty = 0;
            else d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);

            d.total_qty = (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.send_amt = (d.valid_price ?? 0) * (d.send_qty ?? 0);
            d.untaxed_income = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
            d.cost_amt = (d.cost_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.cost_price = d.cost_price ?? 0;
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);

            if (sysSetSrv.GetSystemValByVarId("item_batch_date", "0", true) == "1")
            {
                var pv_value_list = Repository.t_im_barcode_stock.Where(t => t.branch_no.Substring(0, 4) == _curBranchNo && t.item_no.Trim() == d.item_no.Trim()).OrderByDescending(t => t.valid_date).ToList();
                if (d.stock_type == "P" && pv_value_list.Count > 0)
                {
                    d.item_barcode = pv_value_list[0].item_barcode;
                    // Here the dates are written as yyyy-MM-dd strings, whereas the scan refresh
                    // assigns them directly.
                    d.produce_date = Convert.ToDateTime(pv_value_list[0].produce_date).ToString("yyyy-MM-dd");
                    d.valid_date = Convert.ToDateTime(pv_value_list[0].valid_date).ToString("yyyy-MM-dd");
                }
            }
        }
    }
}
