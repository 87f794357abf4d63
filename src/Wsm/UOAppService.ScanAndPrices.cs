/*
 * Fills price and amount fields on order detail and item DTOs in place. CompletePriceInfo looks up
 * purchase prices, average costs and wholesale prices (price type "2") for all item numbers in
 * batches. It then derives each line's valid price and amounts from its quantity and subtotal, and
 * finally stores the branch number in _curBranchNo. RefreshScanDetailDTO and RefreshItemDTO
 * recompute amounts from the prices already on a line. When the "item_batch_date" system value is
 * "1", they also copy barcode and dates from barcode stock rows whose branch prefix matches
 * _curBranchNo, so that field must already be set. Both where-expression overrides return
 * CreateBaseWhereExpr's predicates.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        //填充单据明细从表的价格信息（进价、售价等，从新取价）
        public override void CompletePriceInfo(List<SODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {

            //料号列表
            var itemNos = items.Select(p => p.item_no).ToList();
            //供应商编号
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            //取进价,只取第一个门店的进价
            var priceLst = GetBasePrice(stockNo, supplyNo, itemNos);
            //取平均成本价
            var costPriceLst = GetAvgCost(itemNos, stockNo);
            //取批发价
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            //取散装标志
            var resultLst = this.Repository.t_bd_item_info.Where(e => itemNos.Contains(e.item_no)).Select(it => new { it.item_no, it.purchase_spec });
            var list = resultLst.ToList();
            // Each line is changed in place; no lines are added or removed, and lines without
            // lookup results get zero prices.
            items.ForEach(d =>
            {
                //依次填充进去
                //成本价
                decimal price = 0;
                // TryGetValue sets price to 0 when the item has no average cost entry, so a
                // missing cost becomes 0 instead of keeping an earlier value.
                costPriceLst.TryGetValue(d.item_no, out price);
                d.cost_price = price;
                //售价
                var salePrice = salePriceLst.FirstOrDefault(e => d.item_no == e.item_no);
                // An item with no wholesale price row gets a sale price of 0, and so does its
                // original price below.
                d.sale_price = (null == salePrice) ? 0.0M : salePrice.item_price;
                
                //零售价
                d.orgi_price = d.sale_price;

                //当订单数量不为零 并且订单金额不为零时，取有效价=订单金额/订单数量
                if ((d.real_qty.GetValueOrDefault() != 0)&& (d.sub_amt.GetValueOrDefault() != 0))
                {
                    // Valid price is the unit price implied by the subtotal: sub_amt 50 with
                    // real_qty 4 gives 12.5, and the following sub_amt = 4 * 12.5 restores 50.
                    d.valid_price = d.sub_amt.GetValueOrDefault()/(d.real_qty ?? 0);
                }
                else
                {
                    // With zero quantity or zero subtotal the valid price is 0, which also makes
                    // the recomputed subtotal 0.
                    d.valid_price = 0;
                }
                //成交金额 有效价 
                d.sub_amt = d.real_qty.GetValueOrDefault()*d.valid_price;
                // This sale amount counts only real_qty, while the refresh methods below also add
                // send_qty.
                d.sale_amt = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                // This difference must be set before gp_rate_amt, which multiplies it by quantity;
                // sale price 15, valid price 12.5 and quantity 4 give 10.
                d.tax_amt = d.sale_price - d.valid_price; 
                //成本额 = 成本价 * 数量
                d.cost_amt = d.cost_price.GetValueOrDefault()*d.real_qty.GetValueOrDefault();
                //毛利额 = 成交金额 - 成本总额
                d.avg_amt = d.sub_amt.GetValueOrDefault() - d.cost_amt.GetValueOrDefault();
                d.gp_rate_amt = d.tax_amt.GetValueOrDefault() * (d.real_qty??0);
                //毛利率 = 毛利额 / 成交金额
                d.profit_per = d.sub_amt.GetValueOrDefault() == 0? 0:(d.sub_amt.GetValueOrDefault() - (d.cost_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault())) / (d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault());
                //折扣额 = 原价额 - 成交额
                d.discounted_amt = d.orgi_amt.GetValueOrDefault()-d.sub_amt.GetValueOrDefault();
                //分店价
                d.com_price =d.valid_price.GetValueOrDefault()*d.spec.GetValueOrDefault(1);
                //税额
                d.tax_amt = d.sale_price.GetValueOrDefault() - d.valid_price.GetValueOrDefault();
                
              
            });
            // The refresh methods match barcode stock rows only when this value equals the first
            // four characters of their branch_no, so it has to be set before they run.
            _curBranchNo = curBranchNo;
        }

        //拆分SQL：扫描条码 自动增行 ，补货修改
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Scan lookups use the same predicates as import lookups.
            return CreateBaseWhereExpr(dicQueryParams);
        }



        // 扫描用品单据填充明细

        protected override void RefreshScanDetailDTO(SODetailDTO d)
        {
            #region 从表字段赋值
            //大单位数量
            if (d.box_conn_qty == "0")
            {
                // A box_conn_qty of "0" clears the large-unit count regardless of spec.
                d.large_qty = 0;
            }
            else
            {
                // A null or zero spec falls back to a divisor of 1: real_qty 24 with spec 12 gives
                // 2, with spec 0 gives 24.
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            //总数量
            d.total_qty = d.real_qty.GetValueOrDefault(0);
            //零售额 = 零售价 * 数量
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));

            //税 
            d.tax_amt = ((d.sub_amt.GetValueOrDefault(0) * (d.tax.GetValueOrDefault(0))) / (d.tax.GetValueOrDefault(0) + 1));//不含税额 
            //原价额
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.send_amt = d.valid_price.GetValueOrDefault(0) * d.send_qty.GetValueOrDefault(0);  //赠品金额 = 有效价 * 赠送数量
            // sub_amt is treated as tax-inclusive: sub_amt 113 with tax 0.13 gives untaxed income
            // 100, and the tax_amt above gives 13.
            d.untaxed_income = d.sub_amt.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);//不含税收入 = 实际售价/(1+税率) untaxed_income
            // Cost includes gifted quantity, so gifts lower the margin and profit rate computed
            // below.
            d.cost_amt = d.cost_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));            //总成本 = 成本价 * 数量
            d.cost_price = d.cost_price.GetValueOrDefault(0);                                                                              //成本价
            // spec defaults to 1 here, so a line without spec keeps the unit valid price.
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);                                                 //分店价
            //平均价(毛利额)= 实际售价 - 平均成本额
            d.avg_amt = d.sub_amt - d.cost_price * (d.real_qty + d.send_qty);

            //毛利率=毛利额/销售额=(实际售价-进价成本)/实际售价
            d.profit_per = (d.valid_price * d.real_qty) == 0 ? 0M : ((d.sub_amt - (d.cost_price * (d.real_qty + d.send_qty))) / (d.valid_price * d.real_qty));
            //折扣额
            d.discounted_amt = d.orgi_amt.GetValueOrDefault(0) - d.sub_amt;
            #endregion
            #region 查找条码
            //赋值后加入系统参数 判断是否有效期管理 
            String item_batch_date = sysSetSrv.GetSystemValByVarId("item_batch_date");
            // The barcode and date lookup only runs when the system value is exactly "1", and then
            // it queries once per detail line.
            if (item_batch_date == "1")     //如果有效使用
            {
                //从条码库存表中将真实条码以及生产日期和主要日期赋值 有效期管理
                List<t_im_barcode_stock> list = Repository.t_im_barcode_stock.Where(t => (t.branch_no.Substring(0, 4) == _curBranchNo) && (t.item_no.Trim() == d.item_no.Trim())).OrderByDescending(t => t.valid_date).ToList();
                // Only large-unit lines with at least one stock row are changed; other lines keep
                // their current barcode and dates.
                if (d.stock_type == "P" && list.Count > 0)//如果为大单位条码
                {
                    // Rows are sorted by valid_date descending, so the first row is the one with
                    // the latest expiry.
                    d.item_barcode = list[0].item_barcode;//获取真实条码
                    d.produce_date = list[0].produce_date;//生产日期
                    d.valid_date = list[0].valid_date; //有效日期
                }
            }
            #endregion
        }

        //拆分SQL：用品/商品 补货下载、序列号下载、盘点单据导入用品/商品
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Import lookups share the scan predicates.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Recomputes one item's quantity, tax, cost and price fields from its own values like
        /// RefreshScanDetailDTO, but does not set avg_amt, profit_per or discounted_amt, and writes
        /// dates as yyyy-MM-dd strings.
        /// </summary>
        protected override void RefreshItemDTO(SOItemDTO d)
        {
            #region 从表字段赋值
            //大单位数量
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);//大单位数量 = 数量/规格
            }
            //总数量
            d.total_qty = d.real_qty.GetValueOrDefault(0);
            //零售额 = 零售价 * 数量
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            //税 
            d.tax_amt = ((d.sub_amt.GetValueOrDefault(0) * (d.tax.GetValueOrDefault(0))) / (d.tax.GetValueOrDefault(0) + 1));//不含税额 
            //原价额
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.send_amt = d.valid_price.GetValueOrDefault(0) * d.send_qty.GetValueOrDefault(0);  //赠品金额 = 有效价 * 赠送数量
            // Same tax-inclusive split as the scan version; a tax of 0 leaves the whole subtotal
            // as untaxed income.
            d.untaxed_income = d.sub_amt.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) +1);//不含税收入 = 实际售价/(1+税率) untaxed_income
            d.cost_amt = d.cost_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));            //总成本 = 成本价 * 数量
            d.cost_price = d.cost_price.GetValueOrDefault(0);                                                                              //成本价
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);                                                 //分店价
            #endregion
            // The setting is read on every call, so a change applies from the next item on.
            String item_batch_date = sysSetSrv.GetSystemValByVarId("item_batch_date");
            if (item_batch_date == "1")     //如果有效使用
            {
                //从条码库存表中将真实条码以及生产日期和主要日期赋值 有效期管理    
                List<t_im_barcode_stock> list = Repository.t_im_barcode_stock.Where(t => (t.branch_no.Substring(0, 4) == _curBranchNo) && (t.item_no.Trim() == d.item_no.Trim())).OrderByDescending(t => t.valid_date).ToList();
                if (d.stock_type == "P" && list.Count > 0) //如果为大单位条码
                {
                    d.item_barcode = list[0].item_barcode;     //获取真实条码
                    // Convert.ToDateTime turns a null date into DateTime.MinValue, which formats
                    // as 0001-01-01.
                    d.produce_date = Convert.ToDateTime(list[0].produce_date).ToString("yyyy-MM-dd");      //生产日期
                    d.valid_date = Convert.ToDateTime(list[0].valid_date).ToString("yyyy-MM-dd");         //有效日期
                }
            }
        }      
    }
}
