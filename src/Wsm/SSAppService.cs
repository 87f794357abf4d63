/*
 * Customizes a wholesale sheet service for one sheet type by overriding hooks of its generic base.
 * Before a new or updated sheet is saved, the untaxed amount on each detail line is checked
 * against price × quantity. If the gap exceeds a tolerance that scales with quantity, the amount
 * is rounded to four places, and then the base save logic runs. Item entry, selection, scanning
 * and import all share one base filter. The other overrides recompute box counts, totals, tax and
 * metered price for rows coming from the UI, a scanner or an import file, treating null values as
 * zero and a zero spec as one.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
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
using System.Linq.Expressions;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using Quartz;
using Quartz.Impl;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService : WholesaleBusinessAppService<SSMasterDTO, SSDetailDTO, SSOrderDTO,
        SSItemDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// These collaborators are created as concrete objects in the constructor, so each service
        /// instance owns its own set. The SO service is built at field initialization, before the
        /// constructor body runs.
        /// </summary>
        ISSSetting _ssSetSrv;
        ISheetNoService _sheetNoSrv;
        IPOSetting _poSetSrv;
        ICustomerValidator _custValid;
        ICache _cache;
        SOAppService _soAppSrv = new SOAppService();

        /// <summary>
        /// Passes a new SSValidator to the base, which fixes the validation rules for this sheet
        /// type per instance.
        /// </summary>
        public SSAppService()
            : base(new SSValidator())
        {
            _ssSetSrv = new SSSetting();
            _sheetNoSrv = new SheetNoService();
            _poSetSrv = new POSetting();
            _custValid = new CustomerValidator();
            _cache = new Cache();
        }

        #region 重写save方法   
        /// <summary>
        /// When AutoCalcPrice is off, sub_amt is first set to the exact product, so the tolerance
        /// check below rarely fires. When it is on, a supplied amount is kept unless it drifts too
        /// far. The base hook runs last, so it sees the adjusted amounts.
        /// </summary>
        protected override void BeforeNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var d in details)
            {
                if (!AutoCalcPrice)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();

                // 只有单价大于 0 才需要做此误差调整
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    var errMargin = (d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault());
                    // The tolerance grows with quantity, so 10 units allow a gap of 0.0005. At
                    // zero quantity the tolerance is zero, so any nonzero amount is reset to 0. A
                    // negative quantity gives a negative tolerance, which Math.Abs always exceeds,
                    // so the amount is recomputed.
                    var minMargin = d.real_qty.GetValueOrDefault() * 0.00005m;

                    // 计算误差超过正常误差阀值，根据未税单价和数量平衡原则重新计算金额
                    if (Math.Abs(errMargin) > minMargin)
                    {
                        // The amount is reset to price × quantity, rounded to 4 places away from
                        // zero. For example, price 1.2345 and quantity 3 give 3.7035,
                        // which it stays. On the next save there is no gap, so it is within the
                        // 0.00015 tolerance, so the amount stays put. At quantity 1 it is
                        // recomputed to the same value.
                        d.sub_amt = Math.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }

            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Applies the same reconciliation as BeforeNewSave to the full detail list and to the
        /// added and updated lists. Deleted lines are not touched.
        /// </summary>
        protected override void BeforeUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null change lists are replaced with empty ones, so neither the loops below nor the
            // base call receive null.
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
                if (!AutoCalcPrice) d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();

                // 只有单价大于 0 才需要做此误差调整
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    var errMargin = (d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault());
                    var minMargin = d.real_qty.GetValueOrDefault() * 0.00005m;

                    // 计算误差超过正常误差阀值，根据未税单价和数量平衡原则重新计算金额
                    if (Math.Abs(errMargin) > minMargin)
                    {
                        d.sub_amt = Math.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            // Added and updated lines get their own passes, so a line that appears in several
            // lists is adjusted more than once. Repeating the adjustment gives the same amount.
            foreach (var d in addedDetails)
            {
                if (!AutoCalcPrice) d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();

                // 只有单价大于 0 才需要做此误差调整
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    var errMargin = (d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault());
                    var minMargin = d.real_qty.GetValueOrDefault() * 0.00005m;

                    // 计算误差超过正常误差阀值，根据未税单价和数量平衡原则重新计算金额
                    if (Math.Abs(errMargin) > minMargin)
                    {
                        d.sub_amt = Math.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            foreach (var d in updatedDetails)
            {
                if (!AutoCalcPrice) d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();

                // 只有单价大于 0 才需要做此误差调整
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    var errMargin = (d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault());
                    var minMargin = d.real_qty.GetValueOrDefault() * 0.00005m;

                    // 计算误差超过正常误差阀值，根据未税单价和数量平衡原则重新计算金额
                    if (Math.Abs(errMargin) > minMargin)
                    {
                        d.sub_amt = Math.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }

            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }
        #endregion

        #region 重写选货、扫描器货号查找条件
        /// <summary>
        /// Item entry, item selection, scanning and import all use CreateBaseWhereExpr, so changing
        /// it changes matching in all four.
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
        #endregion

        #region 单据明细UI界面重算价格、金额、重量相关字段设置
        /// <summary>
        /// Recomputes a detail row in the UI from whichever field was edited: amount, quantity or
        /// untaxed price.
        /// </summary>
        protected override void FreshDeatil(SSDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);                               //不含税金额
            // An edited amount counts only when it is positive; a zero or null amount falls
            // through to the price × quantity path. For example, amount 50 with quantity 4 and
            // bFreshWgt set gives a price of 12.5. Without bFreshWgt and with price 5, the
            // quantity becomes 10.
            if (bFreshItem && (decFreshAmt ?? 0) > 0)                                         //修改金额时
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                    d.valid_price = d.real_qty == 0 ? 0 : (d.sub_amt / d.real_qty);  //重设除税单价
                else
                    d.real_qty = d.valid_price == 0 ? 0 : (d.sub_amt / d.valid_price); //重设数量
            }
            else                                                                                //修改数量或者除税单价时
            {
                // This uses lifted nullable multiplication, so if quantity or price is null,
                // sub_amt becomes null and replaces the zero set above.
                d.sub_amt = d.real_qty * d.valid_price;
            }
            // Unlike FreshItem, the detail row multiplies by spec, so price 2 with spec 12 gives
            // 24. A null spec counts as 1, but a zero spec gives 0.
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);                                //计量单价
        }

        /// <summary>
        /// Applies the same amount rules as FreshDeatil to item rows; only the metered price
        /// formula differs.
        /// </summary>
        protected override void FreshItem(SSItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);                              //无税金额

            if (bFreshItem && (decFreshAmt ?? 0) > 0)                                         //修改金额时
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                    d.valid_price = d.real_qty == 0 ? 0 : (d.sub_amt / d.real_qty);  //重设除税单价
                else
                    d.real_qty = d.valid_price == 0 ? 0 : (d.sub_amt / d.valid_price); //重设数量
            }
            else                                                                                //修改数量或者除税单价时
            {
                d.sub_amt = d.real_qty * d.valid_price;
            }
            // Here the metered price is price divided by spec. A null or zero spec counts as 1.
            d.com_price = (d.valid_price ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);                                //计量单价
        }
        #endregion

        #region 扫描器接口处理数据入库前行实体字段处理
        protected override void RefreshScanDetailDTO(SSDetailDTO d)
        {
            // Only the exact string "0" suppresses the box count. Otherwise quantity 24 with spec
            // 12 gives 2 boxes, and a spec of 0 counts as 1.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            }
            // Here total_qty excludes send_qty, unlike the import refreshes, while sale_amt and
            // orgi_amt include it.
            d.total_qty = (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            // Extracts the tax share as though sub_amt already includes tax. For example, sub_amt
            // 113 at rate 0.13 gives 13.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);
        }
        #endregion

        #region 重写单据导入相关方法
        //单据导入时支持的商品匹配条件
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        //单据导入时明细价格的计算方式
        protected override void RefreshItemDTO(SSItemDTO d)
        {
            // sub_amt is left as supplied, so tax_amt is derived from the incoming amount. The
            // metered price divides by spec, as in FreshItem.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            }
            d.total_qty = (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.com_price = (d.valid_price ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
        }

        //单据导入时明细价格的计算方式
        protected override void RefreshImportDetailDTO(SSDetailDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            }
            // Unlike RefreshItemDTO, this recomputes sub_amt from price and quantity before tax is
            // derived from it, so these two lines must stay in this order.
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            // Here total_qty includes send_qty, so real quantity 10 with 2 sent gives 12, matching
            // the quantity basis of sale_amt and orgi_amt.
            d.total_qty = (d.real_qty ?? 0) + (d.send_qty ?? 0);
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);
        }

        //单据导入时明细价格的计算方式
        protected override void RefreshImportDetailDTO(SSDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Copies mapped import columns onto the row, then recomputes derived fields as the
            // one-argument overload does, and also sets a default for num1.
            foreach (var columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    // Quantities accumulate: each mapping adds the column value to the current
                    // quantity, so two mappings to real_qty, or an import row merged into an
                    // existing line, are summed. Prices and num1 are overwritten instead.
                    // Destination names not listed here are ignored.
                    case "send_qty":
                        d.send_qty = SIConverter.TryDec(d.send_qty) + SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(d.real_qty) + SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "valid_price":
                        d.valid_price = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "orgi_price":
                        d.orgi_price = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "num1":
                        d.num1 = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                }
            }
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.total_qty = (d.real_qty ?? 0) + (d.send_qty ?? 0);
            // num1 falls back to 1 only if it is still null after the mappings.
            d.num1 = (d.num1 ?? 1);
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);
        }
        #endregion
    }
}
