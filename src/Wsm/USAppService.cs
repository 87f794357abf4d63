/*
 * Keeps a wholesale sheet's line amounts and derived quantities in step, inside a base service
 * that is generic over master, detail, order and item types. Before a new or updated sheet is
 * saved, each line's sub_amt is checked against valid_price × real_qty. If it drifts beyond a
 * small tolerance that grows with quantity, it is reset to the rounded product, and then the base
 * save hook runs. The Fresh and Refresh overrides recompute sub_amt, large_qty, tax, sale and
 * original amounts and com_price for lines entered by hand, scanned, or imported. The import path
 * first copies mapped columns from a DataRow.
 */
using System.Linq.Expressions;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Application.Core;
using System;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using System.Data;



namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService : WholesaleBusinessAppService<SSMasterDTO, SSDetailDTO, SSOrderDTO, SSItemDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Each instance builds its own collaborators in the constructor rather than receiving them
        /// from the caller.
        /// </summary>
        private ISSSetting _ssSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IPOSetting _poSetSrv;
        private ICustomerValidator _custValid;
        private ICache _cache;
        /// <summary>
        /// A field initializer, so this instance is created before the base constructor runs.
        /// </summary>
        private SOAppService _soAppSrv = new SOAppService();

        /// <summary>
        /// Passes a new SSValidator to the base service, then creates the settings, sheet-number,
        /// PO setting, customer validator and cache collaborators.
        /// </summary>
        public USAppService()
            : base(new SSValidator())
        {
            this._ssSetSrv = new SSSetting();
            this._sheetNoSrv = new SheetNoService();
            this._poSetSrv = new POSetting();
            this._custValid = new CustomerValidator();
            this._cache = new Cache();
        }

        /// <summary>
        /// Corrects each line's amount before a new sheet is saved; the base hook is called last,
        /// so it sees the corrected amounts.
        /// </summary>
        protected override void BeforeNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var dd in details)
            {
                // When AutoCalcPrice is false, the amount is the plain price × qty, with a missing
                // price or quantity counted as 0. The check below then finds no difference for a
                // positive quantity, and the product stays unrounded.
                if (!AutoCalcPrice)
                    dd.sub_amt = dd.valid_price.GetValueOrDefault() * dd.real_qty.GetValueOrDefault();
                // Lines with no price, or a price of 0 or less, keep whatever sub_amt they already
                // carry.
                if (dd.valid_price.GetValueOrDefault() > 0)
                {
                    decimal lv_diff = dd.sub_amt.GetValueOrDefault() - dd.valid_price.GetValueOrDefault() * dd.real_qty.GetValueOrDefault();
                    // The tolerance grows with quantity: for qty 10 it is 0.0005. So a sub_amt of
                    // 25.001 at price 2.5 differs by 0.001 and is reset to 25. A negative quantity
                    // gives a negative tolerance, so such lines are always recomputed.
                    decimal lv_actval = dd.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(lv_diff) > lv_actval)
                    {
                        // The amount becomes price × qty, rounded to 4 places away from zero.
                        // For example, 2.5 × 3 gives 7.5. Running the check again gives
                        // the same value, so correcting a line twice is harmless.
                        dd.sub_amt = Math.Round(dd.valid_price.GetValueOrDefault() * dd.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Applies the same amount check as BeforeNewSave to the full detail list and to the added
        /// and updated lists. Deleted lines are passed on untouched.
        /// </summary>
        protected override void BeforeUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // A null added or updated list is replaced by an empty one, and the base hook receives
            // these replacements. deletedDetails may still reach it as null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_wm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_wm_sheet_detail>();
            }
            foreach (var d in details)
            {
                if (!AutoCalcPrice)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal lv_diff = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal lv_actval = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(lv_diff) > lv_actval)
                    {
                        d.sub_amt = Math.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            // This loop and the one below repeat the details loop exactly, so a change to the
            // amount rule must be made in all three and in BeforeNewSave.
            foreach (var d in addedDetails)
            {
                if (!AutoCalcPrice)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal lv_diff = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal lv_actval = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(lv_diff) > lv_actval)
                    {
                        d.sub_amt = Math.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            foreach (var d in updatedDetails)
            {
                if (!AutoCalcPrice)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal lv_diff = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal lv_actval = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(lv_diff) > lv_actval)
                    {
                        d.sub_amt = Math.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            // Runs only after all three lists are corrected, so the base hook works on the final
            // amounts.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Item entry, item selection, scanning and import all use the same filter list from
        /// CreateBaseWhereExpr, so changing that filter changes all four lookups.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Recomputes a detail line after a price, quantity or amount edit. When a supplied amount
        /// is used, it derives either the price or the quantity from it.
        /// </summary>
        protected override void FreshDeatil(SSDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // A supplied amount is used only when bFreshItem is set and the amount is above 0.
            // bFreshWgt then decides whether the price or the quantity is derived from it.
            if (bFreshItem && decFreshAmt.GetValueOrDefault() > 0 && decFreshAmt.HasValue)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    // For example, amount 30 with qty 4 gives a price of 7.5. A qty of exactly 0
                    // yields price 0 instead of dividing by zero, while a null qty makes the
                    // nullable division, and so the price, null.
                    d.valid_price = d.real_qty.GetValueOrDefault() == 0 && d.real_qty.HasValue ? 0 : (d.sub_amt / d.real_qty);
                }
                else
                {
                    // The same rule the other way round: amount 30 at price 7.5 gives qty 4. A
                    // price of 0 gives qty 0, and a null price gives a null qty.
                    d.real_qty = d.valid_price.GetValueOrDefault() == 0 && d.valid_price.HasValue ? 0 : (d.sub_amt / d.valid_price);
                }
            }
            else
            {
                // This is nullable multiplication, so if either value is null the amount becomes
                // null. It replaces the zero-defaulted product set at the start.
                d.sub_amt = d.real_qty * d.valid_price;
            }
            // Detail lines multiply by spec, e.g. price 2 with spec 12 gives 24. A null spec
            // counts as 1, but a spec of 0 gives 0.
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }

        /// <summary>
        /// Follows the same flow as FreshDeatil for item rows, except that com_price divides by
        /// spec instead of multiplying by it.
        /// </summary>
        protected override void FreshItem(SSItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            if (bFreshItem && decFreshAmt.GetValueOrDefault() > 0 && decFreshAmt.HasValue)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = d.real_qty.GetValueOrDefault() == 0 && d.real_qty.HasValue ? 0 : (d.sub_amt / d.real_qty);
                }
                else
                {
                    d.real_qty = d.valid_price.GetValueOrDefault() == 0 && d.valid_price.HasValue ? 0 : (d.sub_amt / d.valid_price);
                }
            }
            else
            {
                d.sub_amt = d.real_qty * d.valid_price;
            }
            // A spec of 0 counts as 1.
            d.com_price = d.valid_price.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
        }
        protected override void RefreshScanDetailDTO(SSDetailDTO d)
        {
            // Only the exact string "0" suppresses the large-unit count. Any other value divides
            // real_qty by spec, e.g. 24 / 12 = 2 large units, and a spec of 0 counts as 1.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            // total_qty counts only real_qty here, while sale_amt and orgi_amt also include
            // send_qty. For example, sale price 2 with real 10 and send 2 gives sale_amt 24.
            d.total_qty = d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            // sub_amt is treated as tax-inclusive: an amount of 113 at tax 0.13 gives 113 × 0.13 /
            // 1.13 = 13. It uses the sub_amt already on the line, which this method does not
            // recompute.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// Works like the scan refresh, but com_price divides by spec: price 24 with spec 12 gives
        /// 2.
        /// </summary>
        protected override void RefreshItemDTO(SSItemDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.total_qty = d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.com_price = d.valid_price.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
        }
        /// <summary>
        /// Unlike the scan refresh, this recomputes sub_amt from price × qty before tax_amt, so the
        /// tax follows the new amount. Its total_qty also includes send_qty.
        /// </summary>
        protected override void RefreshImportDetailDTO(SSDetailDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            d.total_qty = d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0);
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }
        /// <summary>
        /// Copies mapped columns from one imported DataRow into the line, then recomputes the
        /// derived fields so they reflect the imported values.
        /// </summary>
        protected override void RefreshImportDetailDTO(SSDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap icm in columnMaps)
            {
                switch (icm.dest)
                {
                    // Quantities are added to what the line already holds: real_qty 5 plus an
                    // imported 3 gives 8. Mapping the same destination twice therefore sums both
                    // columns.
                    case "send_qty":
                        d.send_qty = SIConverter.TryDec(d.send_qty) + SIConverter.TryDec(importData[icm.source]);
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(d.real_qty) + SIConverter.TryDec(importData[icm.source]);
                        break;
                    // Prices and num1 overwrite the line's value, and destinations not listed in
                    // this switch are ignored.
                    case "valid_price":
                        d.valid_price = SIConverter.TryDec(importData[icm.source]);
                        break;
                    case "orgi_price":
                        d.orgi_price = SIConverter.TryDec(importData[icm.source]);
                        break;
                    case "num1":
                        d.num1 = SIConverter.TryDec(importData[icm.source]);
                        break;
                    default:
                        break;
                }
            }
            // The derived fields are computed only after every mapping is applied, so they all see
            // the final imported quantities and prices.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.total_qty = d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0);
            // A num1 that is still null after the import defaults to 1.
            d.num1 = d.num1.GetValueOrDefault(1);
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }
    }
}
