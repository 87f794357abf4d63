/*
 * Decides which stock items may take part in multi-level stock removal. An item counts as valid
 * when sale_flag is not "2" and either item_stock or combine_sta is "1"; the two list filters and
 * ValidateItems apply this same test, and GetInValidQueryableItems applies its complement to build
 * a message. ValidateItems also queries the repository for items that are components of
 * combine_sta "4" bundles and rejects or drops them. CheckItemIsValid applies status, stock and
 * retirement checks to one distinct item.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Lantelin;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 多级库存下架业务应用服务
    /// </summary>
    public partial class LliaoBackAppService
    {
        /// <summary>
        /// 获取渠道有效商品
        /// </summary>
        /// <param name="items">明细数据</param>
        /// <returns>渠道有效商品</returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // The query is only composed here and runs later. The two Where calls combine as AND,
            // so an item must manage stock or be a bundle, and must also not be retired.
            return items
                .Where(e => e.item_stock == "1"
                || e.combine_sta == "1")
                .Where(e => e.sale_flag != "2");
        }

        /// <summary>
        /// 获取不在渠道有效商品
        /// </summary>
        /// <param name="items">明细数据</param>
        /// <param name="msg">消息</param>
        /// <returns>True 成功，False 失败</returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // && binds tighter than ||, so this reads (neither stock-managed nor bundle) OR
            // retired, which is exactly the complement of the valid filter. ToList runs the query
            // once.
            var invalidItems = items
                .Where(e => e.item_stock != "1"
                && e.combine_sta != "1"
                || e.sale_flag == "2")
                .ToList();

            if (invalidItems.Count <= 0)
            {
                msg = string.Empty;
            }
            else
            {
                var invalidItemNames = string.Empty;
                var invalidCombineItemNames = string.Empty;
                var invalidCaptialStockItemNames = string.Empty;
                var invalidSaleFlagItemNames = string.Empty;
                msg = string.Empty;
                foreach (var item in invalidItems)
                {
                    // Because of the else-if, an item that fails both tests is listed only under
                    // the stock heading. For example, an item with item_stock "0", combine_sta "0"
                    // and sale_flag "2" appears only there.
                    if (item.item_stock != "1" && item.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(invalidCaptialStockItemNames))
                        {
                            // The heading is added only when the accumulator is empty, so it
                            // appears once. Every item number that follows is written with a
                            // trailing comma.
                            invalidCaptialStockItemNames = "<br>不管理库存并且非捆绑商品：";
                        }
                        invalidCaptialStockItemNames += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(invalidSaleFlagItemNames))
                        {
                            invalidSaleFlagItemNames = "<br>已淘汰：";
                        }
                        invalidSaleFlagItemNames += string.Format("{0},", item.item_no);
                    }
                }

                if (!string.IsNullOrWhiteSpace(invalidItemNames))
                {
                    invalidItemNames = invalidItemNames.Substring(0, invalidItemNames.Length - 1);
                    msg = string.Concat(msg, invalidItemNames, "。");
                }

                if (!string.IsNullOrWhiteSpace(invalidCombineItemNames))
                {
                    invalidCombineItemNames = invalidCombineItemNames.Substring(0, invalidCombineItemNames.Length - 1);
                    msg = string.Concat(msg, invalidCombineItemNames, "。");
                }

                if (!string.IsNullOrWhiteSpace(invalidCaptialStockItemNames))
                {
                    // Substring drops the last trailing comma before the full stop is appended.
                    // For example, "<br>…：A1,B2," becomes "<br>…：A1,B2。".
                    invalidCaptialStockItemNames = invalidCaptialStockItemNames.Substring(0, invalidCaptialStockItemNames.Length - 1);
                    msg = string.Concat(msg, invalidCaptialStockItemNames, "。");
                }

                if (!string.IsNullOrWhiteSpace(invalidSaleFlagItemNames))
                {
                    invalidSaleFlagItemNames = invalidSaleFlagItemNames.Substring(0, invalidSaleFlagItemNames.Length - 1);
                    msg = string.Concat(msg, invalidSaleFlagItemNames, "。");
                }
            }

            // Returns true even when invalid items exist; callers learn about rejects only through
            // msg, which is empty when every item is valid.
            return true;
        }

        /// <summary>
        /// 验证商品明细
        /// </summary>
        /// <param name="items">明细数据</param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="validItems">有效商品</param>
        /// <param name="msg">消息对象</param>
        /// <returns>0 校验失败，大于0 为有效商品数量</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // The out parameter is assigned before any early return, so callers always get a list,
            // possibly empty.
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty and ends in the "does not exist" message.
            List<InnerItemInfo> detail = items != null ? items : new List<InnerItemInfo>();
            List<string> autoConvertItems = null;
            if (detail.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (detail.Count == 1)
            {
                // With exactly one row, the checks run in this order: status, retirement,
                // auto-convert component, stock management. The first failure returns 0 with a
                // message naming itemNo.
                var dto = detail.First();
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许发生仓库业务！", itemNo);
                    return 0;
                }

                //校验是否为淘汰商品
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }

                //校验是否为自动转货成分商品
                var queryResult = from i in Repository.t_bd_item_info
                                  join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                  where i.combine_sta == "4" && c.item_no == dto.item_no
                                  select 1;
                //存在则为自动转货成分商品,禁止库存调整
                if (queryResult.Any())
                {
                    // The join above matches the item against the component rows of any bundle
                    // whose combine_sta is "4"; a single match blocks the item.
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }

                //单品不生成的,非捆绑商品, 不允许
                if (dto.item_stock != "1" && dto.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
            }
            else
            {
                // With several rows, no row is rejected outright. Only when TradeVersions is "A"
                // are auto-convert components collected for filtering below; otherwise
                // autoConvertItems stays null and nothing is excluded.
                var tradeVersion = sysSetSrv.GetSystemValByVarId("TradeVersions", null, true);

                //交易版本为A时查询自动转货成分商品
                if (tradeVersion == "A")
                {
                    List<string> itemNos = detail.Select(e => e.item_no).ToList();
                    //查询自动转货成分商品
                    var queryAuto = from i in Repository.t_bd_item_info
                                    join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                    where i.combine_sta == "4" && itemNos.Contains(c.item_no)
                                    select c.item_no;
                    autoConvertItems = queryAuto.ToList();
                }
            }

            //过滤掉部分不符合业务校验的数据
            validItems = detail.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            //过滤掉自动转货成分商品
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // Drops every row whose item_no was found as a component of a combine_sta "4"
                // bundle.
                validItems = validItems.Where(e => !(autoConvertItems.Contains(e.item_no))).ToList();
            }

            // Reached when every row was filtered out. Single-row input rarely gets here, because
            // its own checks have already rejected such cases.
            if (validItems.Count == 0)
            {
                //无数据则全部过滤
                msg = "没有符合条件的商品！";
                return 0;
            }

            // For example, three rows where one is retired and one is an auto-convert component
            // return 1, and validItems holds the remaining row.
            return validItems.Count;
        }

        /// <summary>
        /// 获取有效的商品
        /// </summary>
        /// <param name="items">明细信息</param>
        /// <returns>返回有效的商品</returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Same test as the ValidateItems filter, without the auto-convert exclusion or any
            // messages.
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            return validItems;
        }

        /// <summary>
        /// 检查商品是否有效
        /// </summary>
        /// <param name="item">商品对象</param>
        /// <param name="msg">消息</param>
        /// <returns>True 成功，False 失败</returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {            
            //商品存在状态必须为“正常”				
            if (item.status != "1")
            {
                // The order of checks decides the message. A retired item that also does not
                // manage stock and is not a bundle gets the stock message, not the retired one.
                msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);
                return false;
            }

            //只有管理库存的商品或者是捆绑商品可发生库存调整业务
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生库存调整业务！", item.item_no);
                return false;
            }

            //校验是否为淘汰商品
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }
    }
}
