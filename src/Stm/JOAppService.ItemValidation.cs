/*
 * Checks inventory items by their string flags before stock operations and builds user-facing
 * rejection messages. All three overrides share the same flag rules: status "1" allows warehouse
 * work, sale_flag "2" marks a retired item, item_stock "1" means stock is managed, and combine_sta
 * "1" marks a bundle. ValidateItems also asks the repository whether an item is a component of a
 * combine_sta "4" item. For a single match it always asks, and for several matches only when
 * TradeVersions is "A". Results reach callers through the return value and the msg and validItems
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService
    {
        /// <summary>
        /// 判断items里面是否存在无效或者禁用的商品。
        /// </summary>
        ///<param name="items">需要判断的商品</param>
        ///<param name="msg">返回的提示信息</param>
        /// <returns>始终返回true，无效或者禁用的商品通过msg返回</returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Because && binds tighter than ||, this selects items that neither manage stock nor
            // are bundles, plus any retired item.
            var invalidItems = items.Where(e => e.item_stock != "1"
                                              && e.combine_sta != "1"
                                              || e.sale_flag == "2")
            .ToList();
            if (invalidItems.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            // Each group gets its heading only with its first item, so an empty string later means
            // the group had no members.
            var noStock = string.Empty;
            var stopItems = string.Empty;
            msg = string.Empty;
            foreach (var item in invalidItems)
            {
                // The branches are exclusive: an item that is both unmanaged and retired is listed
                // only under the first heading.
                if (item.item_stock != "1"
                    && item.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(noStock))
                    {
                        noStock = "<br>不管理库存并且非捆绑商品：";
                    }
                    noStock += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(stopItems))
                    {
                        stopItems = "<br>已淘汰：";
                    }
                    stopItems += string.Format("{0},", item.item_no);
                }
            }
            if (!string.IsNullOrWhiteSpace(noStock))
            {
                // Drops the comma left by the last item number, e.g. "<br>已淘汰：A01,B02," becomes
                // "<br>已淘汰：A01,B02".
                noStock = noStock.Substring(0, noStock.Length - 1);
                msg += noStock + "。";
            }
            if (!string.IsNullOrWhiteSpace(stopItems))
            {
                stopItems = stopItems.Substring(0, stopItems.Length - 1);
                msg += stopItems + "。";
            }
            // The result is always true, so callers must test msg for emptiness to learn whether
            // anything was invalid.
            return true;
        }

        /// <summary>
        /// 校验items里面的商品是否可以进行库存操作，不能则把items设置为空List
        /// </summary>
        /// <param name="items">验证的集合</param>
        /// <param name="itemNo">验证集合对应的商品号</param>
        /// <param name="validItems">返回可以进行库存操作的商品</param>
        /// <param name="msg">验证信息</param>
        /// <returns>返回验证条数，0表示无法录入该商品,n则可用的商品数量</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            var tempItems = items ?? new List<InnerItemInfo>();

            // Stays null unless several items matched and TradeVersions is "A"; the exclusion step
            // below skips on null.
            List<string> autoConvertItems = null;
            if (tempItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (tempItems.Count == 1)
            {
                var dto = tempItems.First();
                // For a single match the first failing check decides the message, so a retired
                // bundle reports retirement rather than bundling.
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许发生仓库业务！", itemNo);
                    return 0;
                }
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                if (dto.item_stock != "1" && dto.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】为捆绑商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }

                // Nothing reaches the repository until Any() below runs this query, which looks
                // for a combine_sta "4" parent whose split rows name this item.
                var autoConv = (from i in this.Repository.t_bd_item_info
                                join c in this.Repository.t_bd_item_combsplit
                                on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4" //商品定义组合条件
                                && c.item_no == dto.item_no
                                select 1);

                if (autoConv.Any())
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
                // Passing every check can still end in "no matching item". An item with item_stock
                // "1" and combine_sta "1" passes here but is removed by the filter below.
                if (dto.item_stock != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
            }
            else
            {
                //如果系统参数TradeVersions为A，那么需要查询自动转货成分商品
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
                {
                    //查询
                    var itemNos = tempItems.Select(e => e.item_no).ToList();
                    var autoConv = (from i in this.Repository.t_bd_item_info
                                    join c in this.Repository.t_bd_item_combsplit
                                    on i.item_no equals c.comb_item_no
                                    where i.combine_sta == "4" //商品定义组合条件
                                    && itemNos.Contains(c.item_no)
                                    select c.item_no);

                    // ToList runs the query once, so the later Contains checks work on this
                    // in-memory list.
                    autoConvertItems = autoConv.ToList();
                }
            }
            // The multi-item path never checks status, so an item whose status is not "1" can
            // still be counted as valid.
            validItems = tempItems.Where(e => e.sale_flag != "2"
                            && e.item_stock == "1"
                            && e.combine_sta != "1"
                            ).ToList();
            //如果有自动转换集合，那么就在有效商品集合里另外排除这些数据
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // With matches A and B where B is an auto-convert component, only A remains.
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
            }
            // A zero return always sets msg, while a positive return leaves msg as it was passed
            // in.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            else
            {
                return validItems.Count;
            }
        }


        /// <summary>
        /// 验证商品
        /// </summary>
        /// <param name="item">需要验证的商品</param>
        /// <param name="msg">返回的字符，如果错误有提示信息</param>
        /// <returns>True为通过验证可以操作，False则不能操作</returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Status is tested first, so an item that breaks several rules gets the status
            // message.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);
                return false;
            }

            // Unlike ValidateItems, this lets a bundle (combine_sta "1") pass even when its stock
            // is not managed.
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生库存调整业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
    }
}
