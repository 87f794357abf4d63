/*
 * Overrides for item filtering and validation, built on three string flags per item: item_stock
 * "1" means stock is managed, combine_sta "1" marks a bundle, and sale_flag "2" marks a retired
 * item. An item is usable when it is not retired and either manages stock or is a bundle.
 * GetValidQueryableItems applies that rule to a query. GetInValidQueryableItems builds a message
 * naming the items that break it. ValidateItems resolves an entered item code into usable items,
 * with stricter checks and a repository lookup of auto-convert components. CheckItemIsValid tests
 * one item.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 其他入库业务应用服务接口
    /// </summary>
    public partial class MIAppService
    {
        /// <summary>
        /// 获取有效的商品
        /// </summary>
        /// <param name="items">待过滤商品</param>
        /// <returns>处理后的商品</returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            //过滤――有效商品
            //管理库存并且非捆绑的商品
            //排除淘汰标志【"2"=已淘汰】的商品
            var entities = items
                            .Where(e => e.item_stock == "1" && e.combine_sta != "1")
                            .Where(e => e.sale_flag != "2");

            // The query is returned still deferred, so the filter runs only when the caller
            // enumerates it.
            return entities;
        }

        /// <summary>
        /// 获取无效的商品
        /// </summary>
        /// <param name="items">待过滤商品</param>
        /// <param name="msg">出错消息</param>
        /// <returns>处理后的商品</returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            //过滤――无效商品
            //不管理库存并且非捆绑的商品
            //或者淘汰标志【"2"=已淘汰】的商品
            var entities = items
                           .Where(e => e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2");

            // The query is run once here because the loop below classifies each item again in
            // memory.
            List<InnerItemInfo> invalidItems = entities.ToList();

            if (invalidItems.Count <= 0)
            {
                msg = string.Empty;
                // The method returns true on both paths, so callers learn about invalid items only
                // from a non-empty msg.
                return true;
            }

            //商品模糊输入时操作条目包含了非法的商品，导致操作失败，需要提供可操作的商品类目的备选
            string errMsg = string.Empty, errMsgNoItemStock = string.Empty, errMsgCombine = string.Empty, errMsgSaleFlagIsInvalid = string.Empty;
            msg = string.Empty;

            foreach (var item in invalidItems)
            {
                // An item that fails the stock rule and is also retired appears only under the
                // stock heading, because of the else-if.
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(errMsgNoItemStock))
                    {
                        // The heading is added once, before the first code in its group.
                        errMsgNoItemStock = "<br>不管理库存并且非捆绑商品：";
                    }

                    // Each code is followed by a comma, so the last one leaves a trailing comma
                    // that is cut off below.
                    errMsgNoItemStock += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(errMsgSaleFlagIsInvalid))
                    {
                        errMsgSaleFlagIsInvalid = "<br>已淘汰：";
                    }

                    errMsgSaleFlagIsInvalid += string.Format("{0},", item.item_no);
                }
            }

            if (!string.IsNullOrWhiteSpace(errMsg))
            {
                errMsg = errMsg.Substring(0, errMsg.Length - 1);
                msg += errMsg + "。";
            }
            if (!string.IsNullOrWhiteSpace(errMsgNoItemStock))
            {
                // The trailing comma is dropped before the full stop is added. For example,
                // "<br>已淘汰：A01,B02," becomes "<br>已淘汰：A01,B02" and then "<br>已淘汰：A01,B02。".
                errMsgNoItemStock = errMsgNoItemStock.Substring(0, errMsgNoItemStock.Length - 1);
                msg += errMsgNoItemStock + "。";
            }
            if (!string.IsNullOrWhiteSpace(errMsgCombine))
            {
                errMsgCombine = errMsgCombine.Substring(0, errMsgCombine.Length - 1);
                msg += errMsgCombine + "。";
            }
            if (!string.IsNullOrWhiteSpace(errMsgSaleFlagIsInvalid))
            {
                errMsgSaleFlagIsInvalid = errMsgSaleFlagIsInvalid.Substring(0, errMsgSaleFlagIsInvalid.Length - 1);
                msg += errMsgSaleFlagIsInvalid + "。";
            }

            // On this path msg holds one or more groups, and each group starts with a <br> break.
            return true;
        }



        /// <summary>
        /// 验证商品
        /// </summary>
        /// <param name="items">商品集合</param>
        /// <param name="itemNo"> 商品编码 或 商品编码查询条件</param>
        /// <param name="validItems">验证后的商品集合</param>
        /// <param name="msg">验证提示信息</param>
        /// <returns>验证后的商品个数</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {

            validItems = new List<InnerItemInfo>();
            // A null list is treated like an empty one, so it takes the not-found branch.
            List<InnerItemInfo> entities = items ?? new List<InnerItemInfo>();
            // This stays null except in the multi-match branch under trade version "A", so any
            // other path excludes nothing.
            List<string> autoConvertItems = null;

            // Zero matches sets the not-found message, using the code as entered.
            if (entities.Count == 0) //商品录入时输入了错误的商品编码即商品库中并不存在该编码的商品
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            //商品录入中输入的商品编码刚刚好找到商品库中的商品【成功】
            if (entities.Count == 1)
            {
                //获取该商品
                DistinctInnerItemInfo dto = entities.First();

                // The single-match path rejects the item at the first failed rule, in this order:
                // status, retired, auto-convert component, stock.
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

                //判断此商品是否为自动转货成分商品
                #region 判断此商品是否为自动转货成分商品

                if (Repository.t_bd_item_info
                              .Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                              .Where(h => h.i.combine_sta == "4" && h.c.item_no == dto.item_no)
                              .Select(e => 1).Any())
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }

                #endregion

                //商品状态正常，但是不发生库存的商品，则无法进行库存调整
                if (dto.item_stock != "1" && dto.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
            }
            //商品模糊输入的商品编码刚刚好找到商品库中的商品【失败】
            else
            {

                //系统配置转货贸易版本
                var tradeVersions = sysSetSrv.GetSystemValByVarId("TradeVersions", null, true);

                //获取自动转货售后品列表
                if (tradeVersions == "A")
                {
                    // Only the codes are collected, so the repository query below can be limited
                    // to these candidates.
                    var itemNos = entities.Select(e => e.item_no).ToList();

                    // The query joins items to their combination rows through the parent item's
                    // code. It keeps rows whose parent has combine_sta "4" and whose component is
                    // a candidate, and returns the component codes.
                    autoConvertItems = Repository.t_bd_item_info
                                                .Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                                                .Where(h => h.i.combine_sta == "4" && itemNos.Contains(h.c.item_no))
                                                .Select(h => h.c.item_no)
                                                .ToList();
                }
            }

            //1、仅考虑启用的，管理库存的，或捆绑商品，
            //2、自动中转货要考虑到代垫品也要排除，否则会造成中转货多出库一次。
            //3、自动中转货的售后品【默认为淘汰不参与处理】
            validItems = entities.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            //若明确处理的是自动转货中的售后品
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // Auto-convert component codes are removed after the general filter.
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
            }

            // An empty result can follow a multi-match where every candidate was filtered out.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }


            // On success msg is left unchanged, and the count equals validItems.Count.
            return validItems.Count;
        }

        /// <summary>
        /// 校验商品是否可发生业务
        /// </summary>
        /// <param name="item">商品</param>
        /// <param name="msg">提示信息</param>
        /// <returns>true或false</returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The checks run in order, and the first failure sets msg. For example, status "1",
            // item_stock "0", combine_sta "0" and sale_flag "2" gives the stock message, not the
            // retired one.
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

            // On success msg is not touched, so a caller that reuses msg keeps its earlier text.
            return true;
        }
    }
}
