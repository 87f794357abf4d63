/*
 * Validates items for stock business: an item qualifies only if it manages stock (item_stock "1")
 * or is bundled (combine_sta "1"), and is not phased out (sale_flag "2"). GetValidQueryableItems
 * and GetInValidQueryableItems split a query by that rule, one keeping the passing rows and the
 * other describing the failing ones in msg. ValidateItems applies the rule to the candidate rows
 * for one scanned item number. It adds status checks and excludes components of auto-convert items
 * (combine_sta "4") found through the combsplit table. CheckItemIsValid checks one distinct item
 * against the same conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService
    {
        /// <summary>
        /// Only adds filters to the query without running it, so the caller's query executes with
        /// these conditions; a row with item_stock "1" or combine_sta "1" passes unless its
        /// sale_flag is "2".
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            //不管理库存并且非捆绑；淘汰的商品不能进行仓库业务；
            items = items.Where(e => e.item_stock == "1" || e.combine_sta == "1") .Where(e => e.sale_flag != "2");
            return items;
        }

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Uses the exact negation of the filter above, so each row belongs to exactly one of
            // the two methods; ToList executes the query once here.
            var invalidItems = items.Where(e => (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2").ToList();
            if (invalidItems.Count() <= 0)
            {
                msg = string.Empty;
                return true;
            }

            string cbStockNotControl = string.Empty;

            string cbSaleOff = string.Empty;
            msg = string.Empty;

            foreach (var dto in invalidItems)
            {
                // Because of the else-if, an item that fails both rules is listed only under the
                // stock heading.
                if (dto.item_stock != "1" && dto.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(cbStockNotControl))
                    {
                        cbStockNotControl = "<br>不管理库存并且非捆绑商品：";
                    }
                    cbStockNotControl += string.Format("{0},", dto.item_no);
                }
                else if (dto.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(cbSaleOff))
                    {
                        cbSaleOff = "<br>已淘汰：";
                    }
                    cbSaleOff += string.Format("{0},", dto.item_no);
                }
            }

            if (!string.IsNullOrWhiteSpace(cbStockNotControl))
            {
                // Strips the trailing comma left by the loop; for items A and B the section
                // becomes "<br>…：A,B" and then gets a closing full stop.
                cbStockNotControl = cbStockNotControl.Substring(0, cbStockNotControl.Length - 1);
                msg += cbStockNotControl + "。";
            }
            if (!string.IsNullOrWhiteSpace(cbSaleOff))
            {
                cbSaleOff = cbSaleOff.Substring(0, cbSaleOff.Length - 1);
                msg += cbSaleOff + "。";
            }

            // Both paths return true, so callers learn of invalid items only from a non-empty msg.
            return true;
        }

        /// <summary>
        /// 验证货号
        /// </summary>
        /// <param name="msg">msg</param>
        /// <param name="itemNo">扫描的货号</param>
        /// <param name="validItems">满足条件的结果集</param>
        /// <returns>满足条件的行数：0不满足条件，１大于１</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            // A null list is treated like an empty one and reaches the not-found message below.
            var t_bd_item_infoList = items ?? new List<InnerItemInfo>();

            //原始数据处于1 2条件，如果数据在3 4条件， 说明该货品自动转为它对应的成份货品
            //成份和餐饮不存在，它们就是本身
            //t_bd_item_info表中的item_no，是否在t_bd_item_combsplit表存在对应的comb_item_no，
            //并且t_bd_item_info表中的该数据combine_sta=2，并且该货品是在t_bd_item_select_d，t_bd_item_select_m中设置的自动转换货品
            var autoConvertItems = new List<string>();

            if (t_bd_item_infoList.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            #region 成份和餐饮表非空，存在自动转换的可能

            if (t_bd_item_infoList.Count == 1)
            {
                var dto = t_bd_item_infoList.First();

                #region 单个货品

                // The single-item checks run in a fixed order, and the first failure sets msg and
                // returns 0.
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

                #region 自动转换
                // Joins each item to the combsplit rows where it is the combined item; a match
                // with combine_sta "4" whose component item_no equals the scanned item means the
                // scanned item is a component of an auto-convert item.
                var singleValidItems = Repository.t_bd_item_info.Join(
                    Repository.t_bd_item_combsplit,
                    i => i.item_no,
                    c => c.comb_item_no,
                    (i, c) => new { i, c })//组合表
                    .Where(e => e.i.combine_sta == "4" && e.c.item_no == dto.item_no);//组成成份关联表
                // The count is evaluated by the database, and any match rejects the item.
                var autoConvertItemCount = singleValidItems.Select(e => 1).Count();
                if (autoConvertItemCount > 0)
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", dto.item_no);
                    return 0;
                }
                #endregion 自动转换

                #region 商品验证
                if (dto.item_stock != "1" && dto.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", dto.item_no);
                    return 0;
                }
                #endregion 商品验证
                #endregion 单个货品
            }
            else
            {
                #region 多个货品

                // In the multi-item path, auto-convert components are collected only when the
                // TradeVersions setting is "A"; otherwise none are excluded.
                string tradeVer = sysSetSrv.GetSystemValByVarId("TradeVersions", null, true);//业务版式
                if (tradeVer == "A")
                {
                    var itemNos = t_bd_item_infoList.Select(e => e.item_no).ToList();
                    var singleValidItems = Repository.t_bd_item_info.Join(
                    Repository.t_bd_item_combsplit,
                    i => i.item_no,
                    c => c.comb_item_no,
                    (i, c) => new { i, c })//组合表
                    .Where(e => e.i.combine_sta == "4" && itemNos.Contains(e.c.item_no)).Select(e => e.c.item_no);
                    autoConvertItems = singleValidItems.ToList();

                }
                #endregion
            }
            #endregion 成份和餐饮表非空，存在自动转换的可能

            //销售标志不为2；并且，管理库存等于1或者捆绑标志为1
            validItems = t_bd_item_infoList.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            // Example: with candidates X (sale_flag "2"), Y (a component of a combine_sta "4"
            // item, version "A") and Z (item_stock "1"), only Z remains and the method returns 1.
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                validItems = validItems.Where(e => !(autoConvertItems.Contains(e.item_no))).ToList();
            }

            if (validItems.Count == 0)
            {
                msg = string.Format("没有符合条件的商品！");
                return 0;
            }

            // On success msg is left unchanged, and the return value is the number of remaining
            // items.
            return validItems.Count;
        }



        /// <summary>
        /// 检查商品是否合法
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Conditions are checked in order and only the first failure is reported, so an item
            // with status "0" and sale_flag "2" gets the status message.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);
                return false;
            }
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
