/*
 * Filters a caller's item query down to the items that may be picked for a pre-order line, with
 * rules chosen by the "TradeVersions" system value. Items pass when item_stock is "1" or
 * combine_sta is "1" or "P", and any item whose sale_flag is "2" or "3" is removed. Components of
 * combos whose combine_sta is "4" are excluded when the value is not "A" but admitted when it is
 * "A". Only the lookup lists run against the database here, and the filtered query comes back
 * unexecuted.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 预订单服务
    /// </summary>
    public partial class YDAppService
    {
        #region 校验ESHOP-1843卖场添加预订明细时，禁卖商品不允许操作

        /// <summary>
        /// ESHOP-1843 添加：校验商品状态是否为不可单卖
        /// 功能：获取有效商品列表 
        /// </summary>
        /// <param name="items">商品列表</param>
        /// <returns></returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            var query = items;
            //手持端，不支持捆绑
            var tradeversions = base.sysSetSrv.GetSystemValByVarId("TradeVersions");
            // Any value other than exactly "A", including null or empty, takes this branch.
            if (tradeversions != "A")
            {
                //检验商品状态
                query = query.Where(e => e.item_stock == "1" ||
                    (e.item_stock != "1" && e.combine_sta == "1") ||
                    (e.item_stock != "1" && e.combine_sta == "P")
                    );
                //停用状态的商品不允许选择
                query = query.Where(e => e.sale_flag != "2" && e.sale_flag != "3");

                // ToList runs the join at once, so the component list is fixed when this method is
                // called.
                var comblist = new
                {
                    itemList = (from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4"
                                select c.item_no
                        ).ToList()
                };
                // For example, an item with item_stock "0", combine_sta "P" and sale_flag "1"
                // still drops out here if it appears in a combine_sta "4" combo's split list.
                query = query.Where(e => !comblist.itemList.Contains(e.item_no));
            }
            else//MIS、PC端
            {
                // Here the same list widens the status filter instead of narrowing it.
                var comblist = new
                {
                    itemList = (from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4"
                                select c.item_no
                        ).ToList()
                };

                //检验商品状态
                //ESHOP-1876 获取商品列表时，禁卖的商品不显示
                query = query.Where(e => e.item_stock == "1" ||
                    (e.item_stock != "1" && e.combine_sta == "1") ||
                    (e.combine_sta == "P" && e.item_stock != "1" || (e.item_stock != "1" && comblist.itemList.Contains(e.item_no)))
                    );
                //ESHOP-1870 修改：停用状态的商品不允许选择
                query = query.Where(e => e.sale_flag != "2" && e.sale_flag != "3");

                //卖场不能选择不可退货和不可购买的商品
                if (!_ydSetSrv.AllowBranchDeliveryHeaderSBuying())
                {
                    var stopBuyingList = Repository.t_bd_item_info.Where(i => i.sale_flag == "3").Select(i => i.item_no).ToList();
                    // When the list is empty, no extra Contains filter is added to the query.
                    if (stopBuyingList.Count > 0)
                    {
                        query = query.Where(e => !stopBuyingList.Contains(e.item_no));
                    }
                }
            }
            // The caller's enumeration applies every filter added above.
            return query;
        }
        #endregion
    }
}
