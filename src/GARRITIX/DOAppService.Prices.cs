/*
 * Fills the item price and sale price of transfer (DO) order items, and supplies the
 * query-condition and sort helpers that the shared order service calls through its overrides. Both
 * CompletePriceInfo overloads read the shop codes from the query dictionary. They take the item
 * price from GetSchemePrice and the sale price from getItemPriceBase with the "2" argument,
 * writing each only when a match comes back. The list overload first cuts shop codes to four
 * characters and may swap the shop arguments for GarritixInOut transfers from a "0000" shop.
 */
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    using EVMETOR.ESHOP5.Application.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EVMETOR.ESHOP5.AutoMapper;
    using System.Linq.Expressions;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Entity;
    using System.Data;

    /// <summary>
    /// DO单应用服务类
    /// </summary>
    public partial class DOAppService
    {
        #region 获取价格

        /// <summary>
        /// 获取调拨单价格信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        protected override void CompletePriceInfo(EVMETOR.ESHOP5.Application.Core.DistinctInnerItemInfo item,
          string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Keys are looked up by the enum member's name, so the dictionary must hold exactly
            // "dBranchNo" and "branchNo". A missing key yields an empty string, which is passed on
            // to the price lookups as it is.
            var dBranchNo = queryParams.ContainsKey(Enum.GetName(typeof(SearchParamKey), SearchParamKey.dBranchNo)) ?
               Convert.ToString(queryParams[Enum.GetName(typeof(SearchParamKey), SearchParamKey.dBranchNo)]) : "";
            var branchNo = queryParams.ContainsKey(Enum.GetName(typeof(SearchParamKey), SearchParamKey.branchNo)) ?
                Convert.ToString(queryParams[Enum.GetName(typeof(SearchParamKey), SearchParamKey.branchNo)]) : "";
            var compCode = stockNo;

            // 取下票价格
            var finalPriceFromVote = GetSchemePrice(new List<string> { item.item_no }, branchNo, dBranchNo, curBranchNo);
            // 取销售价格
            var salePrice = getItemPriceBase(new List<string> { item.item_no }, compCode, "2");

            // Only the first returned entry is used because a single item_no was queried. When
            // nothing comes back, the item keeps whatever price it already had.
            if (finalPriceFromVote.Any())
            {
                //  审核价使用最终价格
                item.price = finalPriceFromVote.First().price;
            }

            // Same rule for the sale price: an empty result leaves sale_price untouched.
            if (salePrice.Any())
            {
                // 添加销售价
                item.sale_price = salePrice.First().price;
            }
        }

        /// <summary>
        /// Batch version for DTO lists: it makes one call per price kind for all item numbers, then
        /// matches the results back by item_no. A DTO whose number is absent from the results keeps
        /// its prior values. Unlike the single-item overload, it normalizes shop codes and looks up
        /// sale prices by the trimmed branchNo shop.
        /// </summary>
        public override void CompletePriceInfo(List<DODetailDTO> items, string stockNo,
            Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemList = items.Select(p => p.item_no).ToList();

            // do单默认调入方就是订单录入门店
            var destShop = string.Empty;
            var dBranchNo = queryParams.ContainsKey(Enum.GetName(typeof(SearchParamKey), SearchParamKey.dBranchNo)) ?
               Convert.ToString(queryParams[Enum.GetName(typeof(SearchParamKey), SearchParamKey.dBranchNo)]) : "";
            var totalShop = queryParams.ContainsKey(Enum.GetName(typeof(SearchParamKey), SearchParamKey.branchNo)) ?
                Convert.ToString(queryParams[Enum.GetName(typeof(SearchParamKey), SearchParamKey.branchNo)]) : "";
            var compCode = stockNo;

            // The destination shop starts as the current branch and is replaced only in the
            // GarritixInOut branch below.
            destShop = curBranchNo;
            // useFlag marks a transfer whose branchNo shop equals the "0000" prefix of the current
            // branch, and it swaps the first two GetSchemePrice arguments. Example with
            // GarritixInOut set, curBranchNo "0000-01", branchNo "0000" and dBranchNo "0102":
            // useFlag becomes true and the call gets ("0000", "0102", "0000-01"). With branchNo
            // "0003" instead, destShop becomes "0003" and the call gets ("0102", "0003", "0003").
            var useFlag = false;

            // Both shop codes are cut to their first four characters after trimming; a shorter
            // code, or the empty string from a missing key, is kept whole. A code such as
            // "0001-02" becomes "0001".
            totalShop = totalShop.Trim().Length > 4 ? totalShop.Trim().Substring(0, 4) : totalShop.Trim();
            dBranchNo = dBranchNo.Trim().Length > 4 ? dBranchNo.Trim().Substring(0, 4) : dBranchNo.Trim();

            //dcm仓库之间调拨
            if (GarritixInOut && destShop.Trim().Substring(0, 4) == "0000")
            {
                //入方dcm仓库
                if (totalShop != destShop.Trim().Substring(0, 4))
                {
                    //用入方价格审核调拨单
                    destShop = totalShop;
                }
                else
                {
                    // Here the entering shop is the current branch itself, so destShop keeps the
                    // full current branch code rather than a four-character one.
                    useFlag = true;
                }
            }

            // 取下票价格
            var priceFromVote = GetSchemePrice(itemList, useFlag ? totalShop : dBranchNo,
                useFlag ? dBranchNo : totalShop, destShop);
            // 取销售价格
            var salePrice = getItemPriceBase(itemList, totalShop, "2");

            // Each DTO is updated in place, so the caller's list carries the new prices once the
            // call returns.
            items.ForEach(p =>
            {
                // If the lookup returns several entries for one item_no, the first one wins.
                var priceItem = priceFromVote.FirstOrDefault(q => q.item_no == p.item_no);
                if (priceItem != null)
                {
                    p.price = priceItem.price;
                }

                // Sale prices are matched separately from the item price, so a DTO can receive one
                // without the other.
                var salePriceItem = salePrice.FirstOrDefault(q => q.item_no == p.item_no);
                if (salePriceItem != null)
                {
                    p.sale_price = salePriceItem.price;
                }
            });
        }

        #endregion

        #region 商品 查询拼接查询联系

        /// <summary>
        /// 生成扫描框的筛选条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The scan box and the select-item path share one condition builder, so a change there
            // affects both.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 生成选择商品获取价格的筛选条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// 生成筛选条件(基本的筛选条件，DO订单存在特殊筛选，遂单独拎出来)
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> lstExprWhere = new List<Expression<Func<InnerItemInfo, bool>>>();

            return lstExprWhere;
        }

        #endregion
        #region 排序

        /// <summary>
        /// 调拨单根据单号排序
        /// </summary>
        /// <param name="dtos"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        public List<DOVoucherNoDTO> SortSheetNoListDY(List<DOVoucherNoDTO> dtos, string sort = null, bool asc = false)
        {
            // A null or empty sort key, or any key not named in the switch, returns the same list
            // instance unchanged.
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        // asc defaults to false, so a caller that names only the column gets
                        // descending order. LINQ ordering is stable, so equal keys keep their
                        // input order.
                        if (asc)
                            dtos = dtos.OrderBy(e => e.sheet_no).ToList();
                        else
                            dtos = dtos.OrderByDescending(e => e.sheet_no).ToList();
                        break;
                    case "order_status":
                        if (asc)
                            dtos = dtos.OrderBy(e => e.order_status).ToList();
                        else
                            dtos = dtos.OrderByDescending(e => e.order_status).ToList();
                        break;
                    case "branch_name":
                        if (asc)
                            dtos = dtos.OrderBy(e => e.branch_name).ToList();
                        else
                            dtos = dtos.OrderByDescending(e => e.branch_name).ToList();
                        break;
                    case "d_branch_name":
                        if (asc)
                            dtos = dtos.OrderBy(e => e.d_branch_name).ToList();
                        else
                            dtos = dtos.OrderByDescending(e => e.d_branch_name).ToList();
                        break;
                    case "Used_VoucherText":
                        if (asc)
                            dtos = dtos.OrderBy(e => e.Used_VoucherText).ToList();
                        else
                            dtos = dtos.OrderByDescending(e => e.Used_VoucherText).ToList();
                        break;
                    case "memo":
                        if (asc)
                            dtos = dtos.OrderBy(e => e.memo).ToList();
                        else
                            dtos = dtos.OrderByDescending(e => e.memo).ToList();
                        break;
                    case "Used_Voucher":
                        if (asc)
                            dtos = dtos.OrderBy(e => e.Used_Voucher).ToList();
                        else
                            dtos = dtos.OrderByDescending(e => e.Used_Voucher).ToList();
                        break;
                    case "oper_date":
                        if (asc)
                            dtos = dtos.OrderBy(e => e.Used_Voucher).ToList();
                        else
                            dtos = dtos.OrderByDescending(e => e.Used_Voucher).ToList();
                        break;
                    case "work_date":
                        if (asc)
                            dtos = dtos.OrderBy(e => e.work_date).ToList();
                        else
                            dtos = dtos.OrderByDescending(e => e.work_date).ToList();
                        break;
                    case "supply_name":
                        if (asc)
                            dtos = dtos.OrderBy(e => e.supply_name).ToList();
                        else
                            dtos = dtos.OrderByDescending(e => e.supply_name).ToList();
                        break;
                }

            }
            // When a case matched, the result is a new list and the caller's original list keeps
            // its earlier order.
            return dtos;
        }
        #endregion

    }
}
