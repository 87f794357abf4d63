/*
 * Customizes a sheet application service. On new and updated saves it sets each line's sub_amt to
 * valid_price times real_qty before handing off to the base class. It fills prices for a picked
 * item from two price lookups and recomputes the derived amounts on scanned and item DTOs. It also
 * narrows the item query by flags and by component membership. The three where-expression hooks
 * all return the list built by CreateBaseWhereExpr, which has no conditions, so they add no
 * filtering of their own.
 */
using System;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class CHAppService
    {

        /// <summary>
        /// Passes a new CHValidator to the base constructor and creates the SheetNoService kept in
        /// _sheetNoSrv.
        /// </summary>
        public CHAppService()
            : base(new CHValidator())
        {
            this._sheetNoSrv = new SheetNoService();
        }

        protected virtual ICHValidator Validator
        {
            get
            {
                // The cast holds for the CHValidator supplied by the constructor; any
                // SheetValidator that is not an ICHValidator makes this getter throw
                // InvalidCastException.
                return (ICHValidator)this.SheetValidator;
            }
        }

        /// <summary>
        /// 经营方式->销售=》经营方式->加工
        /// </summary>
        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            //计算sub_amt
            foreach (t_im_sheet_detail d in details)
            {
                //销售金额 = 核定价格 * 实盘数量
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }
            // The base save runs after the amounts are set, so it sees the computed sub_amt. A
            // null price or quantity counts as 0: valid_price null and real_qty 5 give sub_amt 0.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null lists are swapped for empty local ones so the loops below do not throw; the
            // base call receives these replacements rather than null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_im_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_im_sheet_detail>();
            }

            // The details, addedDetails and updatedDetails lists are each recalculated, while
            // deletedDetails is left as given. A line present in more than one list is simply
            // computed again with the same result.
            foreach (t_im_sheet_detail d in details)
            {
                //销售金额 = 核定价格 * 实盘数量
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }
            foreach (t_im_sheet_detail d in addedDetails)
            {
                //销售金额 = 核定价格 * 实盘数量
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }
            foreach (t_im_sheet_detail d in updatedDetails)
            {
                //销售金额 = 核定价格 * 实盘数量
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// 商品选择面板回车查询条件
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> where = CreateBaseWhereExpr(dicQueryParams);

            return where;
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // A missing key yields an empty string rather than an exception.
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> sotckPriceList = GetSchemePrice(
                                          new List<string> { item.item_no },
                                          branchNo,
                                          dBranchNo,
                                          curBranchNo);
            // This lookup uses the stock number with the literal "2". The result goes to
            // sale_price, while the scheme price above goes to price.
            List<PriceDTO> price = getItemPriceBase(new List<string> { item.item_no }, stockNo, (Convert.ToString("2")));

            //如果库存价不为空
            if (sotckPriceList.Any())
            {
                //商品单价
                item.price = sotckPriceList.First().price;//库存价
            }

            if (price.Any())
            {
                //商品零售价
                item.sale_price = price.First().price;//要货价
            }
        }

        /// <summary>
        /// 基本查询条件
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Starts and returns an empty list, so callers add no extra conditions.
            List<Expression<Func<InnerItemInfo, bool>>> where = new List<Expression<Func<InnerItemInfo, bool>>>();

            return where;
        }

        /// <summary>
        /// 商品选择面板的查询条件
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> where = CreateBaseWhereExpr(dicQueryParams);

            return where;
        }

        /// <summary>
        /// 扫描商品后查询的条件
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> where = CreateBaseWhereExpr(dicQueryParams);

            return where;
        }

        /// <summary>
        /// When box_conn_qty is "0", large_qty is 0. Otherwise it is real_qty divided by spec, with
        /// a null or zero spec treated as 1; for example, real_qty 20 and spec 10 give 2.
        /// </summary>
        protected override void RefreshScanDetailDTO(CHDetailDTO d)
        {
            //大件数
                if (d.box_conn_qty == "0")
                    d.large_qty = 0;
                else
                    d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Takes the tax back out of a tax-inclusive amount: sub_amt 113 with tax 0.13 gives
            // 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal sale_i_total_temp = d.sale_total.GetValueOrDefault(0);
            // Margin relative to the sale total: sale_total 200 and sub_amt 150 give 0.25. When
            // sale_total is 0, the divisor becomes 1 and the result is -sub_amt.
            d.avg_rate = (sale_i_total_temp - d.sub_amt.GetValueOrDefault(0)) / (sale_i_total_temp == 0 ? 1 : sale_i_total_temp);
        }

        /// <summary>
        /// Applies the same formulas as RefreshScanDetailDTO, so any change to one should be
        /// mirrored in the other.
        /// </summary>
        protected override void RefreshItemDTO(CHItemDTO d)
        {
            //大件数
                if (d.box_conn_qty == "0")
                    d.large_qty = 0;
                else
                    d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal sale_i_total_temp = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sale_i_total_temp - d.sub_amt.GetValueOrDefault(0)) / (sale_i_total_temp == 0 ? 1 : sale_i_total_temp);
        }

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Excludes items whose status is "0", whose item_sup_flag is "C", or whose sale_flag
            // is "2".
            var items2 = from i in items
                         where i.status != "0"
                         where i.item_sup_flag != "C"
                         where i.sale_flag != "2"
                         select i;

            // The component items of the combinations with combine_sta "4".
            var itemList = (from i in this.Repository.t_bd_item_info
                            join c in this.Repository.t_bd_item_combsplit
                            on i.item_no equals c.comb_item_no
                            where i.combine_sta == "4"
                            select c.item_no).ToList();

            // Those component items are left out.
            var items3 = from e in items2
                         where !itemList.Contains(e.item_no)
                         select e;
            // The returned query is deferred, so it runs only when the caller enumerates it.
            return items3;
        }
    }
}
