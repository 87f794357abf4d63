/*
 * Prepares wholesale sheet lines for saving and recalculates line amounts, prices and quantities
 * for a sheet service built on WholesaleBusinessAppService. Before a new or updated sheet is
 * saved, each line with a positive price has its amount checked against price times quantity. If
 * the amount drifts beyond a tolerance that scales with quantity, it is replaced by the rounded
 * product, and then the base class's save step runs. Item entry and item selection share one
 * filter from CreateBaseWhereExpr. CompletePriceInfo fills a looked-up item's base price, sale
 * price and average cost and records the current branch on the instance, while FreshDeatil and
 * FreshItem recompute a row's amount or work back to price or quantity from a given amount.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService : WholesaleBusinessAppService<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// The constructor creates each collaborator once, and the instance holds it for its
        /// lifetime.
        /// </summary>
        private ISSSetting _ssSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IPOSetting _poSetSrv;
        private IOperGrantService _grantSrv;
        private ICache _cache;
        /// <summary>
        /// CompletePriceInfo sets this from its caller's branch, so it holds the branch of the
        /// latest price lookup made on this instance.
        /// </summary>
        private string _curBranchNo;


        /// <summary>
        /// The base class receives an SOValidator, and every collaborator is constructed directly
        /// here.
        /// </summary>
        public UOAppService() : base(new SOValidator())
        {
            _ssSetSrv = new SSSetting();
            _sheetNoSrv = new SheetNoService();
            _poSetSrv = new POSetting();
            _grantSrv = new OperGrantService();
            _cache = new Cache();
        }

        public bool IgnoreItemBatch
        {
            // Each read calls through to the purchase settings service, and nothing is cached
            // here.
            get => _poSetSrv.IgnoreItemBatch();
        }

        protected override void BeforeNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo)
        {
            t_wm_sheet_detail detail;
            decimal num1;
            decimal num2;
            // Lines are corrected in place before the base save, so the base class sees the
            // adjusted sub_amt. A missing price counts as zero, and such a line is skipped.
            for (int index = 0; index < details.Count; ++index)
            {
                detail = details[index];
                if (!AutoCalcPrice)
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                if (!(detail.valid_price.GetValueOrDefault() > 0))
                    continue;
                // With AutoCalcPrice false, sub_amt has just been set to price times quantity, so
                // this difference is zero and the branch below does not run.
                num1 = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                // The allowed drift grows with quantity, and for qty 10 it is 0.0005. With price
                // 1.5, qty 10 and sub_amt 15.2, the gap of 0.2 exceeds it, so sub_amt becomes
                // 15.0000. With qty 0 the tolerance is zero, so any non-zero amount is reset to 0.
                num2 = Math.Abs(detail.real_qty.GetValueOrDefault()) * 0.00005M;
                if (Math.Abs(num1) > num2)
                {
                    // The stored amount is the product rounded to 4 places with halves rounded
                    // away from zero.
                    decimal realSubAmt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    detail.sub_amt = realSubAmt;
                }
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details,
            List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Missing added or updated lists become empty lists, and the base method receives
            // these replacements. The details and deletedDetails lists are passed on as given.
            if (addedDetails == null)
            {
                addedDetails = new List<t_wm_sheet_detail>();
            }

            if (updatedDetails == null)
            {
                updatedDetails = new List<t_wm_sheet_detail>();
            }

            t_wm_sheet_detail detail;
            decimal num1;
            decimal num2;
            // This applies the same amount correction as BeforeNewSave, first to the full detail
            // list and then to the added and updated lists.
            for (int index = 0; index < details.Count; ++index)
            {
                detail = details[index];
                if (!AutoCalcPrice)
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                if (!(detail.valid_price.GetValueOrDefault() > 0))
                    continue;
                num1 = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                num2 = Math.Abs(detail.real_qty.GetValueOrDefault()) * 0.00005M;
                if (Math.Abs(num1) > num2)
                {
                    decimal realSubAmt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    detail.sub_amt = realSubAmt;
                }
            }
            
            for (int i = 0; i < addedDetails.Count; ++i)
            {
                detail = addedDetails[i];
                if (!AutoCalcPrice)
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                if (!(detail.valid_price.GetValueOrDefault() > 0))
                    continue;
                num1 = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                num2 = Math.Abs(detail.real_qty.GetValueOrDefault()) * 0.00005M;
                if (Math.Abs(num1) > num2)
                {
                    decimal realSubAmt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    detail.sub_amt = realSubAmt;
                }
            }

            for (int i = 0; i < updatedDetails.Count; ++i)
            {
                detail = updatedDetails[i];
                if (!AutoCalcPrice)
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                if (!(detail.valid_price.GetValueOrDefault() > 0))
                    continue;
                num1 = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                num2 = Math.Abs(detail.real_qty.GetValueOrDefault()) * 0.00005M;
                if (Math.Abs(num1) > num2)
                {
                    decimal realSubAmt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    detail.sub_amt = realSubAmt;
                }
            }

            // The base update logic runs only after all three lists have been corrected.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Item entry and item selection both filter through CreateBaseWhereExpr, so a change there
        /// affects both.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The dictionary indexer throws if supplyNo is absent, and the dynamic cast fails at
            // run time if the stored value is not a string.
            string supplyNo = (string)(dynamic)queryParams["supplyNo"];
            var priceList = GetBasePrice(stockNo, supplyNo, new List<string> { item.item_no });
            var priceList1 = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");   
            var avgPriceList = GetAvgCost(new List<string> { item.item_no }, stockNo);
            // Only the first entry of each result list is used. An empty list leaves that field of
            // item unchanged.
            if (priceList.Any())
                item.base_price = priceList.First().price;

            if (priceList1.Any())
                item.sale_price = priceList1.First().price;
            if (avgPriceList.Any())
                item.avg_cost = avgPriceList.First().price;
            // This records the caller's branch on the instance and overwrites any earlier value.
            _curBranchNo = curBranchNo;
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        protected override void FreshDeatil(SODetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // The row starts with price times quantity, with missing values treated as zero.
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            // When a positive amount is supplied for a fresh item, it becomes sub_amt and the
            // other factor is worked back from it. With amount 30, qty 4 and bFreshWgt true,
            // valid_price becomes 7.5, and with bFreshWgt false and price 7.5, real_qty becomes 4.
            // A zero divisor gives 0, and a null divisor gives null.
            if (bFreshItem && decFreshAmt > 0 && decFreshAmt != null)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = d.real_qty == 0 ? 0 : (d.sub_amt / d.real_qty);
                }
                else
                {
                    d.real_qty = d.valid_price == 0 ? 0 : (d.sub_amt / d.valid_price);
                }
            }
            else
            {
                // This nullable product is null when either factor is null, and it replaces the
                // zero-defaulted amount set above.
                d.sub_amt = d.real_qty * d.valid_price;
            }
            // com_price is the unit price times spec, with a missing spec taken as 1, so price 7.5
            // and spec 12 give 90.
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }

        /// <summary>
        /// Applies the same calculation as FreshDeatil to an SOItemDTO row, including the zero and
        /// null divisor cases and the nullable product in the else branch.
        /// </summary>
        protected override void FreshItem(SOItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            if (bFreshItem && decFreshAmt > 0 && decFreshAmt != null)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = d.real_qty == 0 ? 0 : (d.sub_amt / d.real_qty);
                }
                else
                {
                    d.real_qty = d.valid_price == 0 ? 0 : (d.sub_amt / d.valid_price);
                }
            }
            else
            {
                d.sub_amt = d.real_qty * d.valid_price;
            }
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }


    }
}
