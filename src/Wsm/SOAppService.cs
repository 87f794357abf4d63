/*
 * Adjusts how sheet master and detail entities are saved and how DTO rows are priced, on top of a
 * generic wholesale base class. Before a new or updated sheet is saved, each detail line's
 * subtotal is checked against price times quantity and reset to that product, rounded to four
 * decimals, when the gap exceeds a quantity-based tolerance. Item entry, selection and import all
 * share one where-expression builder, and price completion fills base, sale and average-cost
 * prices for one item. The two fresh methods keep subtotal, price and quantity consistent on DTO
 * rows when an amount is entered.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService :
        WholesaleBusinessAppService<SOMasterDTO, SODetailDTO,
                                         SOOrderDTO, SOItemDTO,
                                         t_wm_sheet_master, t_wm_sheet_detail>
    {
        public bool IgnoreItemBatch
        {
            // Asks _poSetSrv on every read, so a setting change is seen at once.
            get { return _poSetSrv.IgnoreItemBatch(); }
        }
        private ISSSetting _ssSetSrv = null;
        private ISheetNoService _sheetNoSrv = null;
        private IPOSetting _poSetSrv = null;
        private IOperGrantService _grantSrv = null;
        private ICache _cache;
        /// <summary>
        /// Written only by CompletePriceInfo and holds the branch from its latest call.
        /// </summary>
        private string _curBranchNo;
        /// <summary>
        /// Each instance builds its own validator and setting and service objects, kept for its
        /// whole lifetime.
        /// </summary>
        public SOAppService()
            : base(new SOValidator())
        {
            _ssSetSrv = new SSSetting();
            _sheetNoSrv = new SheetNoService();
            _poSetSrv = new POSetting();
            _grantSrv = new OperGrantService();
            _cache = new Cache();
        }

        protected override void BeforeNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var d in details)
            {
                // With AutoCalcPrice false the stored subtotal is always replaced by price times
                // quantity, discarding any entered amount.
                if (AutoCalcPrice == false)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                //对于零售价，重新计算小计，消除精度误差
                if (d.valid_price > 0)
                {
                    // Gap between stored subtotal and exact product.
                    decimal temp = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    // For quantity 3 the tolerance is 0.00015. At price 0.33333 the product is
                    // 0.99999, so a subtotal of 1.02 (gap 0.02001) becomes 1.0000, while 0.99999
                    // is kept. A negative quantity gives a negative tolerance, so such rows are
                    // always rounded.
                    decimal nAttatch = d.real_qty.GetValueOrDefault() * 0.00005m;//精度误差允许最大值                                
                    //精度误差大于允许最大值时，先按万分位四舍五入，按万分位取小计避免误差再次产生
                    if (Math.Abs(temp) > nAttatch)
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);

                }
            }
            // The base class runs after the subtotals are corrected, so it sees the adjusted
            // amounts.
            base.BeforeNewSave(master, details, operId, branchNo);
        }


        protected override void BeforeUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null lists are swapped for empty ones so the loops below and the base call never get
            // null for added or updated rows.
            if (addedDetails == null)
            {
                addedDetails = new List<t_wm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_wm_sheet_detail>();
            }
            // The same subtotal rule runs over all details, then added rows, then updated rows; a
            // row in more than one list gets the same result each time.
            foreach (var d in details)
            {
                if (AutoCalcPrice == false)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                //对于零售价，重新计算小计，消除精度误差
                if (d.valid_price > 0)
                {
                    decimal temp = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal nAttatch = d.real_qty.GetValueOrDefault() * 0.00005m;//精度误差允许最大值                                
                    //精度误差大于允许最大值时，先按万分位四舍五入，按万分位取小计避免误差再次产生
                    if (Math.Abs(temp) > nAttatch)
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);

                }
            }
            foreach (var d in addedDetails)
            {
                if (AutoCalcPrice == false)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if (d.valid_price > 0)
                {
                    decimal temp = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal nAttatch = d.real_qty.GetValueOrDefault() * 0.00005m;//精度误差允许最大值                                

                    if (Math.Abs(temp) > nAttatch)
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);

                }
            }
            foreach (var d in updatedDetails)
            {
                if (AutoCalcPrice == false)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if (d.valid_price > 0)
                {
                    decimal temp = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal nAttatch = d.real_qty.GetValueOrDefault() * 0.00005m;//精度误差允许最大值                                

                    if (Math.Abs(temp) > nAttatch)
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);

                }
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }


        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Shares one filter with selection and import, so item entry applies the same
            // criteria.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // queryParams must hold a "supplyNo" key, or the lookup throws.
            string supplyNo = (string)(dynamic)queryParams["supplyNo"];
          
            // Each lookup takes a one-item list; only the first result is used, and an empty
            // result leaves the item's existing price unchanged.
            var itemPrice = GetBasePrice(stockNo, supplyNo, new List<string> { item.item_no });
            var salePrice = getItemPriceBase(new List<string> { item.item_no}, stockNo, "2");
            var avgCost = GetAvgCost(new List<string> { item.item_no }, stockNo);

            if (itemPrice.Any())
            {
                item.base_price = itemPrice.First().price;
            }
            if(salePrice.Any())
            {
                item.sale_price = salePrice.First().price;
            }
            if(avgCost.Any())
            {
                item.avg_cost = avgCost.First().price;
            }
            _curBranchNo = curBranchNo;
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Same filter as item entry.
            return CreateBaseWhereExpr(dicQueryParams);
        }



        protected override void FreshDeatil(SODetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Nulls count as zero here, so the subtotal starts as a plain number.
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);

            // A positive entered amount is kept as the subtotal and the other field is derived.
            // For amount 50 and quantity 4 with bFreshWgt, the price becomes 12.5. Without
            // bFreshWgt and price 12.5, the quantity becomes 4. A zero divisor yields 0.
            if (bFreshItem && decFreshAmt != null && decFreshAmt > 0)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = ((d.real_qty != 0) ?
                                      d.sub_amt / d.real_qty : 0);
                }
                else
                {
                    d.real_qty = ((d.valid_price != 0) ?
                                      d.sub_amt / d.valid_price : 0);
                }
            }
            else
            {
                // This nullable product overwrites the value from the first line, so a null price
                // or quantity leaves a null subtotal.
                d.sub_amt = d.real_qty * d.valid_price;
            }
            // The unit price is multiplied by spec, with a missing spec taken as 1.
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);
        }
        /// <summary>
        /// Applies the same amount, price and quantity rules as FreshDeatil, but to item DTOs.
        /// </summary>
        protected override void FreshItem(SOItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);

            if (bFreshItem && decFreshAmt != null && decFreshAmt > 0)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = ((d.real_qty != 0) ?
                                      d.sub_amt / d.real_qty : 0);
                }
                else
                {
                    d.real_qty = ((d.valid_price != 0) ?
                                      d.sub_amt / d.valid_price : 0);
                }
            }
            else
            {
                d.sub_amt = d.real_qty * d.valid_price;
            }

            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Import uses the same filter as entry and selection.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        protected override SOMasterDTO GetMasterDTO(t_wm_sheet_master master)
        {
            // Returns an empty DTO; no field is copied from master.
            return new SOMasterDTO();
        }
    }
}
