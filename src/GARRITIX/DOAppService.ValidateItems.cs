/*
 * Checks the items found for an item number before they are used in a business document, and
 * returns the survivors with an error message when none qualify. ValidateItems rejects a single
 * match outright for status, retirement or auto-convert component reasons, or it filters several
 * matches. GetValidItems and CheckItemIsValid apply similar stock and combination rules to a list
 * and to one item. Every rejection writes its reason into the ref msg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        #region 数据验证

        /// <summary>
        /// 数量验证
        /// </summary>
        /// <param name="items"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // The out list is assigned first so that it is set on every early return, and a null
            // input is treated like an empty one.
            validItems = new List<InnerItemInfo>();
            var list = items ?? new List<InnerItemInfo>();

            //自动转货商品验证
            List<string> autoConvertItems = null;

            //商品不存在
            if (list.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！",itemNo);
                return 0;
            }

            // These flags are set only in the single-match branch, so several matches always go
            // through the first filter below.
            bool isCombAll1 = false;
            bool isPicking = false;
            if (list.Count == 1)
            {
                var dto = list.First();

                //商品暂停使用
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许直调出库！", itemNo);
                    return 0;
                }

                //商品已淘汰
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }

                if (dto.combine_sta.Equals("1"))
                {
                    isCombAll1 = true;
                }
                if (dto.combine_sta.Equals("P"))
                {
                    isPicking = true;
                }

                //检测商品是否为自动转货成分商品
                var bRepairSheetValid = from i in Repository.t_bd_item_info
                                        join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                        where
                                            i.combine_sta == "4"
                                            && c.item_no == dto.item_no
                                        select 1;
                // The query joins items whose combine_sta is "4" to their component rows, and any
                // such row naming this item rejects it.
                if (bRepairSheetValid.Any())
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生直调出库业务！", itemNo);
                    return 0;
                }
            }
            else
            {
                //状态处理
                var tradeVersions = this.sysSetSrv.GetSystemValByVarId("TradeVersions", null, true);
                // Auto-convert components are collected only when the TradeVersions system value
                // is "A"; otherwise autoConvertItems stays null and no later exclusion happens.
                if (tradeVersions == "A")
                {

                    var itemNos = list.Select(e => e.item_no).ToList();
                    var query = from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4"
                                      && itemNos.Contains(c.item_no)
                                select c.item_no;
                    autoConvertItems = query.ToList();
                }


            }

            // For example, a single match with combine_sta "1" takes the second filter and is kept
            // even when item_stock is not "1", while the first filter would have dropped it.
            if (!isCombAll1 && !isPicking)
            {
                validItems = list.Where(e => e.sale_flag != "2" && e.combine_sta != "1"
                                  && e.combine_sta != "P").ToList();
            }
            else
            {
                // This keeps items whose sale_flag is neither "2" nor "3" and which are
                // stock-managed or have combine_sta "1" or "P".
                validItems = list.Where(e => e.sale_flag != "2" && e.sale_flag != "3"
                && ((e.item_stock == "1" || e.combine_sta == "1") || e.combine_sta == "P")).ToList();
            }

            //自动转货商品特殊处理,不需要检测自动转货商品
            //自动转货商品，搜到的是转货成分商品，需要过滤掉。
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // This removes every item whose number appears among the auto-convert components
                // found above.
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
            }

            // On success msg is left as the caller passed it, and it is written only on failure
            // paths.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            // A zero result always comes with a message, so callers can treat a positive count as
            // success.
            return validItems.Count;
        }

        /// <summary>
        /// 查询有效的商品信息，商品类型需为库存商品或者为捆绑商品
        /// </summary>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Only non-retired items that are stock-managed or combination items are kept.
            var item = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            // Unlike ValidateItems and CheckItemIsValid, this filter does not accept combine_sta
            // "P" unless item_stock is "1".
            return item;
        }

        /// <summary>
        /// The checks run in a fixed order (status, stock or combination, retirement), and the
        /// first failure alone sets msg.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            //商品暂停使用
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }

            //商品不管理库存或者非捆绑商品
            if ((item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P"))
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }

            //商品已淘汰
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }

        #endregion
    }
}
