/*
 * Validates items entered on a cost price adjustment sheet and fills in their price data.
 * ValidateItems checks only the first record of the lookup result. It fails with a message in msg
 * and returns 0 when the list is empty, when combine_sta is "1", or when the item is a component
 * of an item whose combine_sta is "4"; otherwise it returns 1 and passes the whole list as valid.
 * CompletePriceInfo seeds the after_ fields from current values, then overwrites average cost and
 * tax rate from GetAvgCost2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.Common;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 调价：价格成本调价
    /// </summary>
    public partial class PCAppService
    {
        #region 输入商品串影响业务逻辑处理

        /// <summary>
        /// 进行商品验证
        /// </summary>
        /// <returns>1：成功；0：失败</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is set before any early return, so callers always get a non-null list,
            // empty on failure.
            validItems = new List<InnerItemInfo>();
            // A null list is treated like an empty one and so reports the item as missing or
            // invalid.
            items = items ?? new List<InnerItemInfo>();

            //record seek result
            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // Only the first record is checked; any further records pass into validItems
            // unchecked.
            var item = items.First();

            //not Allow:compositive item
            if (item.combine_sta == "1")
            {
                msg = string.Format("商品【{0}】是捆绑商品，禁止发生成本调价业务！", itemNo);
                return 0;
            }

            //not Allow:split item
            var queryable=(from i in Repository.t_bd_item_info
                          join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                          where i.combine_sta=="4" && c.item_no==itemNo
                          select 1);
            // The join looks for a combine_sta "4" item that lists itemNo as a component in
            // t_bd_item_combsplit; Any() stops at the first match.
            if (queryable.Any())
            {
                msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生成本调价业务！", itemNo);
                return 0;
            }


            //seek validItems
            var invalidInfo = DistinctQueryableItems(items);
            // On success the caller receives the same list instance that was passed in.
            validItems = items;
            return 1;
        }

        #endregion

        /// <summary>
        /// 进行明细查询:子类会改写此方法
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<t_pc_price_flow_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Returns an empty list when the sheet has no detail rows.
            var returnValue = Repository.t_pc_price_flow_detail.Where(p => p.sheet_no == sheetNo)
                 .ToList();


            return returnValue;
        }
        #region 分享查询条件

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        #endregion

        public override void CompletePriceInfo(List<PCDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = items.Select(p => p.item_no).ToList();
            List<PriceDTO> salePriceList = getItemPriceBase(itemNos, stockNo, "2");
            // Average costs are fetched once for all item numbers, so each row is matched in
            // memory rather than queried separately.
            List<AvgCostInfo> costPriceLst = GetAvgCost2(itemNos, stockNo);

            items.ForEach(p =>
            {
                p.b_price = items.FirstOrDefault(x => x.item_no == p.item_no).b_price;
                p.sale_price = items.FirstOrDefault(x => x.item_no == p.item_no).sale_price;
                // The after_ fields start equal to the current values, so a row left untouched
                // shows no change.
                p.after_sale_price = p.sale_price;
                p.after_b_price = p.b_price;
                // after_avg_cost and after_cost_rate take avg_cost and cost_rate as they stand
                // before the lookup below overwrites them.
                p.after_avg_cost = p.avg_cost;
                p.after_cost_rate = p.cost_rate;


            var avgCost = costPriceLst.FirstOrDefault(c => c.item_no == p.item_no);
            // Rows with no cost record keep their incoming avg_cost and cost_rate.
            if (avgCost != null)
            {
                    p.avg_cost = (decimal)avgCost.avgCost;
                    p.cost_rate = (decimal)avgCost.taxRate;
            }

        });
        }



    }
}
