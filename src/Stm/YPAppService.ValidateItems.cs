/*
 * Filters item records for a pre-count operation, returning how many items pass and setting msg
 * whenever zero is returned. A single item is checked on its own for status, stock management and
 * retirement, with a lookup of combination-split rows that point to items whose combine_sta is
 * "4". A list of several items only gets that lookup. Both paths end in the same filter: sale_flag
 * not "2", and either item_stock "1" or combine_sta "1" or "P".
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Stm;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.PublicComponent;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    
    public partial class YPAppService
    {
        /// <summary>
        /// 校验商品集合
        /// </summary>
        /// <param name="items"></param>
        /// <param name="itemNo"></param>
        /// <param name="validItems"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so it yields the not-found message.
            var temp = items ?? new List<InnerItemInfo>();

            var autoConvert = (List<string>)null;
            if (temp.Count == 0)
            {
                msg = string.Format(@"商品【{0}】不存在或无效！", itemNo);
                // Failure returns 0 and leaves validItems empty, with msg describing the cause.
                return 0;
            }
            else
            {
                #region 特殊处理
                if (temp.Count == 1)
                {
                    var curItem = temp.First();
                    // Only an exact "1" passes; any other value, including null, rejects the item.
                    if (curItem.status != "1")
                    {
                        msg = string.Format(@"商品【{0}】不允许预盘！", itemNo);
                        return 0;
                    }
                    // The lookup runs only for an item that does not manage stock and is not
                    // combine_sta "1" or "P"; otherwise only the retirement check below applies.
                    if (curItem.item_stock != "1" && curItem.combine_sta != "1" && curItem.combine_sta != "P")
                    {
                        bool isConvert = false;
                        // Matches split rows whose comb_item_no is a combine_sta "4" item and
                        // whose item_no equals the trimmed itemNo.
                        autoConvert = Repository.t_bd_item_combsplit.Join(Repository.t_bd_item_info.Where(e => e.combine_sta == "4"), cs => cs.comb_item_no, i => i.item_no, (cs, i) => new { cs, i })
                            .Where(h => h.cs.item_no == itemNo.Trim()).Select(h => h.cs.item_no).ToList();
                        // With no matching row the item is rejected, and combine_sta picks the
                        // message.
                        if (!autoConvert.Any())
                        {
                            if (curItem.combine_sta != "P")
                            {
                                msg = string.Format(@"商品【{0}】不管理库存并且非捆绑商品和自动转货成分商品，禁止发生盘点业务！", itemNo);
                                return 0;
                            }
                            msg = string.Format(@"商品【{0}】不管理库存并且非捆绑商品且也非自动加工商品和自动转货成分商品，禁止发生盘点业务！", itemNo);
                            return 0;
                        }
                    }
                    else if (curItem.sale_flag == "2")
                    {
                        msg = string.Format(@"商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                        return 0;
                    }
                }
                else
                {
                    bool isConvert = false;
                    var lstItemNo = temp.Select(e => e.item_no).ToList();
                    // Same lookup for every item number, compared untrimmed.
                    autoConvert = Repository.t_bd_item_combsplit.Join(Repository.t_bd_item_info.Where(e => e.combine_sta == "4"), cs => cs.comb_item_no, i => i.item_no, (cs, i) => new { cs, i })
                        .Where(h => lstItemNo.Contains(h.cs.item_no)).Select(h => h.cs.item_no).ToList();
                }

                if (autoConvert != null && autoConvert.Any())
                {
                    // An item that passed the lookup is still dropped here unless it manages stock
                    // or is combine_sta "1" or "P". For example, item_stock "0" and combine_sta
                    // "0" with a match passes the earlier check but ends with the message below.
                    validItems = temp.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P")).ToList();
                }
                else
                {
                    //查找有效商品
                    validItems = temp.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P")).ToList();
                }
                #endregion
                if (validItems.Count == 0)
                {
                    msg = @"没有符合条件的商品！";
                    return 0;
                }

                // For example, three items with one sale_flag "2" return 2.
                return validItems.Count;
            }
        }


    }
}
