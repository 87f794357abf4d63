/*
 * Builds the item filters and fills in the price fields for YD detail lines. When the
 * "TradeVersions" system setting is "A", both the item-selection filter and the import filter
 * leave out every item that is a component of a combination item with combine_sta "4". Otherwise
 * both fall back to the base filters. CompletePriceInfo joins each detail line to a scheme price
 * list and a wholesale price list (type "2"), then derives percentage rates and replaces nulls
 * with zero.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
            {
                List<Expression<Func<InnerItemInfo, bool>>> lstFiter = new List<Expression<Func<InnerItemInfo, bool>>>();
                // The component item numbers are loaded into memory once, and the returned filter
                // tests membership against that list.
                var itemList = (from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4"
                                select c.item_no).ToList();
                // In the "A" branch this exclusion is the only filter returned, so dicQueryParams
                // is ignored and no base filters apply.
                lstFiter.Add(t => !itemList.Contains(t.item_no));

                return lstFiter;
            }
            else
            {
                return CreateBaseWhereExpr(dicQueryParams);
            }
        }

        public override void CompletePriceInfo(List<YDDetailDTO> items, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {
            // Each item number appears once here, so lines that share an item do not cause
            // repeated lookups.
            List<string> items_ = items.Select(p => p.item_no).Distinct().ToList();

            //根据商品+门店取零售价
            dynamic branchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            // A missing key gives an empty string. deptCode comes from the "branchNo" key and
            // branchNo from "dBranchNo".
            dynamic deptCode = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(items_, deptCode, branchNo, curBranchNo);

            //取批发价
            var salePriceLst = getItemPriceBase(items_, stockNo, "2");

            items.ForEach(p =>
            {
                // An item with no wholesale price falls back to an empty PriceDTO, and a null
                // price becomes 0. The result is rounded to two decimals.
                p.sale_price = Math.Round(((salePriceLst.FirstOrDefault(m => p.item_no == m.item_no) ?? new PriceDTO()).price ?? 0), 2);
                var priceInfo = priceLst.FirstOrDefault(m => p.item_no == m.item_no);
                // With no scheme price, every price and rate is zeroed, except that r_price keeps
                // its incoming value (or 0) and up_date becomes the current time.
                if (priceInfo == null)
                {
                    p.up_price = 0;
                    p.up_sale_price = 0;
                    p.up_date = DateTime.Now;
                    p.r_price = Convert.ToDecimal(p.r_price ?? 0);
                    p.r_sale_price = 0;
                    p.up_rate = 0;
                    p.price = 0;
                    p.r_rate = 0;
                    p.rp_price = 0;
                    p.rp_rate = 0;
                    p.rp_amt = 0;
                }
                else
                {
                    p.price = priceInfo.price ?? 0;
                    p.up_price = priceInfo.up_price ?? 0;
                    p.up_sale_price = priceInfo.up_sale_price ?? 0;
                    p.up_date = priceInfo.pich_on ?? DateTime.Now;

                    // r_price takes the scheme price, so up_rate compares it with up_price: price
                    // 12 and up_price 10 give 100*(12-10)/10 = 20.00.
                    p.r_price = p.price;
                    p.r_sale_price = p.sale_price;

                    p.up_rate = p.up_price != 0 ? Math.Round(100 * (p.r_price - p.up_price??0) / (p.up_price ??0), 2) : 0;
                    //毛利率：数据库取值，计算结果：（售价 - 批发价）/售价*100

                    p.r_rate = p.price == 0 ? 0 : Math.Round(100 * (p.price - p.sale_price ?? 0) / (p.price ?? 0), 2);

                    // rp_rate compares the price with up_sale_price in the same way: 12 against 8
                    // gives 50.00. A zero base gives a rate of 0 rather than a division by zero.
                    p.rp_price = p.up_sale_price;
                    p.rp_rate = p.rp_price != 0 ? Math.Round(100 * (p.r_price - p.rp_price??0) / (p.rp_price ?? 0),2) : 0;
                }

                // After either branch, the nullable fields are coalesced to zero, and p_rate and
                // pro_rate are reset to 0 for every line.
                p.r_price = Convert.ToDecimal(p.r_price ?? 0); //原进价
                p.price = Convert.ToDecimal(p.price ?? 0); //售价
                p.up_rate = Convert.ToDecimal(p.up_rate ?? 0);//售价同比
                p.p_rate = 0.0M;//毛利差额
                p.pro_rate = 0.0M;//毛利增减
                p.r_rate = Convert.ToDecimal(p.r_rate ?? 0);//毛利率
                p.rp_rate = Convert.ToDecimal(p.rp_rate ?? 0);  //批次同比

                p.up_price = Convert.ToDecimal(p.up_price ?? 0);//进价同比
                p.sale_price = Convert.ToDecimal(p.sale_price ?? 0); //批发价
                p.up_sale_price = Convert.ToDecimal(p.up_sale_price ?? 0); //批发价同比
                p.up_date = p.up_date;

                p.rp_price = Convert.ToDecimal(p.rp_price ?? 0);  //批次同比
                p.r_sale_price = Convert.ToDecimal(p.r_sale_price ?? 0);  //批次同比
            });
        }

        /// <summary>
        /// Applies the same "TradeVersions" rule and combination-component exclusion as the
        /// item-selection filter, for imported data.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
            {
                List<Expression<Func<InnerItemInfo, bool>>> lstFiter = new List<Expression<Func<InnerItemInfo, bool>>>();
                var itemList = (from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4"
                                select c.item_no).ToList();
                lstFiter.Add(t => !itemList.Contains(t.item_no));

                return lstFiter;
            }
            else
            {
                return CreateBaseWhereExpr(dicQueryParams);
            }
        }

     
    }
}
