/*
 * Application service for retail outbound sheets, built on the generic wholesale sheet base. It
 * fixes line amounts before the base save logic runs, and fills price, cost and unit data on lines
 * picked by enter, F5 or scan. It also recomputes a line when its quantity, price or amount is
 * edited. The save hooks always change the detail lists first and then hand them to the base hook.
 * Both CompletePriceInfo overloads store the caller's branch number in _curBranchNo, so that field
 * only holds a value after one of them has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 零售出库用例服务
    /// </summary>
    public partial class UIAppService : WholesaleBusinessAppService<RIMasterDTO, RIDetailDTO, RIOrderDTO, RIItemDTO,
        t_wm_sheet_master, t_wm_sheet_detail>
    {
        private ISSSetting _ssSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IOperGrantService _grantSrv;
        private ICache _cache;
        private string _curBranchNo;
        /// <summary>
        /// Created when the service is constructed, like the collaborators assigned in the
        /// constructor.
        /// </summary>
        private SOAppService _soAppSrv = new SOAppService();

        /// <summary>
        /// The base class gets an RIValidator, and each setting, sheet-number, grant and cache
        /// service is built right here instead of being passed in.
        /// </summary>
        public UIAppService() : base(new RIValidator())
        {
            _ssSetSrv = new SSSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _cache = new Cache();
        }

        public bool IgnoreItemBatch
        {
            get
            {
                // The setting service is asked again on every read; nothing is cached in this
                // class.
                return _ssSetSrv.IgnoreItemBatch();
            }
        }

        /// <summary>
        /// 保存之前根据实际数量从新计算小计（新增时）符合调拨确认低价销售
        /// </summary>
        protected override void BeforeNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (t_wm_sheet_detail d in details)
            {
                if (!AutoCalcPrice)
                {
                    // Without automatic pricing the amount is reset to the exact product. The
                    // tolerance check below then finds no difference, so the correction
                    // only applies when AutoCalcPrice is on.
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                }
                // Lines with a zero or negative price skip the tolerance check and keep whatever
                // amount they have.
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal diff = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    // The allowed gap grows with quantity, at 0.00005 per unit: 3 units allow
                    // 0.00015. A negative quantity gives a negative allowance, so any such line is
                    // always recomputed.
                    decimal deviation = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(diff) > deviation)
                    {
                        // The replacement is the product rounded half away from zero to 4
                        // decimals. For example, price 2.5, quantity 3 and amount 7.6
                        // give a diff of 0.1, which is above 0.00015, so the amount becomes
                        // 7.5. The result depends only on price and quantity, so repeating this
                        // on the same line gives the same amount.
                        d.sub_amt = decimal.Round( d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(),4,MidpointRounding.AwayFromZero);
                    }
                }

            }
            // The base hook runs after the amounts are corrected, so it only ever sees the
            // adjusted sub_amt values.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// 保存之前根据实际数量从新计算小计（编辑时）符合调拨确认低价销售
        /// </summary>
        protected override void BeforeUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null change lists become empty lists, so the loops below can run and the base hook
            // gets empty lists instead of null. deletedDetails is passed on as it came.
            if (addedDetails == null)
            {
                addedDetails = new List<t_wm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_wm_sheet_detail>();
            }
            // The same two-step correction as for new sheets is applied to every list. A line
            // found in more than one list ends up with the same amount, because each step depends
            // only on price and quantity.
            foreach (t_wm_sheet_detail item in details)
            {
                t_wm_sheet_detail d = item;
                if (!AutoCalcPrice)
                {
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                }
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal diff = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal deviation = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(diff) > deviation)
                    {
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            foreach (t_wm_sheet_detail item in addedDetails)
            {
                t_wm_sheet_detail d = item;
                if (!AutoCalcPrice)
                {
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                }
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal diff = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal deviation = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(diff) > deviation)
                    {
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }

            }
            foreach (t_wm_sheet_detail item in updatedDetails)
            {
                t_wm_sheet_detail d = item;
                if (!AutoCalcPrice)
                {
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                }
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal diff = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal deviation = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(diff) > deviation)
                    {
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            // The base hook gets the corrected lines and the non-null change lists made above.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// 创建【回车选择】处理商品查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Enter, F5 and scan all use the same base filter, so a change to CreateBaseWhereExpr
            // affects all three ways of picking items.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 【回车选择】完善价格信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo"></param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // This single-item overload needs queryParams to hold a supplyNo key. The list
            // overload below falls back to an empty supplier instead.
            string supplyNo = Convert.ToString(queryParams["supplyNo"]);
            // The base price, sale price and average cost are each looked up for this one item
            // number, and only the first entry of each result is used.
            List<PriceDTO> priceLst = GetBasePrice(stockNo, supplyNo, new List<string> { item.item_no });
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            List<PriceDTO> costLst = GetAvgCost(new List<string> { item.item_no }, stockNo);
            // A lookup that returns nothing leaves the matching field on the item unchanged.
            if (priceLst.Any())
            {
                item.base_price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
            if (costLst.Any())
            {
                item.avg_cost = costLst.First().price;
            }
            _curBranchNo = curBranchNo;//公共方法中没有传2.2，下面代码会使用，为了保持详细代码，将传的值赋给类本身，命令暂时不改变。
        }

        /// <summary>
        /// 创建【F5选择】处理商品查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        public override void CompletePriceInfo(List<RIDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // All lines are priced with one batch lookup per source, not one query per line.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = GetBasePrice(stockNo, supplyNo, itemNos);
            var costPriceLst = GetAvgCost(itemNos, stockNo);
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            // The purchase spec of every item in the batch is loaded once and used below as the
            // default unit.
            var rzList = (from it in Repository.t_bd_item_info where itemNos.Contains(it.item_no) select new { item_no = it.item_no, spec = it.purchase_spec }).ToList();
            items.ForEach(d =>
            {
                // A line with a null or empty com_unit takes the purchase spec of its item, turned
                // into a string.
                if (d.com_unit == null || d.com_unit == "")
                {
                    d.com_unit = rzList.FirstOrDefault(x => x.item_no == d.item_no).spec.ToString();
                }
                // Each result is matched to the line by item_no, and only the first match is used.
                // A line with no match keeps its current avg_cost, base_price or sale_price.
                var itemCostPrice = costPriceLst.FirstOrDefault(p => p.item_no == d.item_no);
                if (itemCostPrice != null)
                {
                    d.avg_cost = itemCostPrice.price;
                }

                var itemPrice = priceLst.FirstOrDefault(p => p.item_no == d.item_no);
                if (itemPrice != null)
                {
                    d.base_price = itemPrice.price;
                }

                var itemSalePrice = salePriceLst.FirstOrDefault(p => p.item_no == d.item_no);
                if (itemSalePrice != null)
                {
                    d.sale_price = itemSalePrice.price;
                }
            });
            // Kept for later use, as in the single-item overload.
            _curBranchNo = curBranchNo;
        }

        /// <summary>
        /// 创建【扫描】处理商品查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 重算汇总信息
        /// </summary>
        /// <param name="d">更新的行</param>
        /// <param name="bFreshItem">刷新对象，实际数量还是成交金额 true实际数量 false成交价</param>
        /// <param name="decFreshAmt">如果有对象新的金额也要出来</param>
        ///  <param name="bFreshWgt">如果有对象新的金额也要出来</param>
        protected override void FreshDeatil(RIDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // First the amount is the plain price times quantity, with null counted as 0.
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            // An explicit amount is used only when the amount is being edited and the new value is
            // positive. Otherwise the amount comes from quantity and price.
            if (bFreshItem && decFreshAmt > 0 && decFreshAmt != null)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    // Price is worked out from the amount: amount 10 with quantity 4 gives price
                    // 2.5. A zero quantity gives price 0 instead of dividing by zero.
                    d.valid_price = d.real_qty == 0 ? 0 : d.sub_amt / d.real_qty;
                }
                else
                {
                    // Quantity is worked out from the amount: amount 10 at price 2.5 gives
                    // quantity 4. A zero price gives quantity 0.
                    d.real_qty = d.valid_price == 0 ? 0 : d.sub_amt / d.valid_price;
                }
            }
            else
            {
                d.sub_amt = d.real_qty * d.valid_price;//默认金额不取舍
            }
            // Unit price is the line price times the spec, and a missing spec counts as 1: price
            // 2.5 with spec 12 gives 30.
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);//计算单位价格
        }

        /// <summary>
        /// The same recalculation as FreshDeatil, applied to an item row instead of a detail line.
        /// </summary>
        protected override void FreshItem(RIItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            if (bFreshItem && decFreshAmt > 0 && decFreshAmt != null)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = d.real_qty == 0 ? 0 : d.sub_amt / d.real_qty;
                }
                else
                {
                    d.real_qty = d.valid_price == 0 ? 0 : d.sub_amt / d.valid_price;
                }
            }
            else
            {
                d.sub_amt = d.real_qty * d.valid_price;//默认金额不取舍
            }
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);//计算单位价格
        }
    }
}
