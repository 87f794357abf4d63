/*
 * Filters and validates items for warehouse in/out and transfer work by overriding three
 * base-class hooks of this partial IOAppService. GetValidQueryableItems narrows an item query to
 * the usable items. GetInValidQueryableItems builds an HTML-style message listing the rejected
 * items, grouped by reason. ValidateItems checks the matches found for one item number. It rejects
 * a single match with a specific message and filters several matches down to the usable ones. It
 * also reads the item and combsplit repository tables and the TradeVersions system value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using System.Data.Entity;
using System.Data;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Stm;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 进出仓应用服务 及 逻辑业务处理
    /// </summary>
    public partial class IOAppService

    {
        #region 方法重写

        /// <summary>
        /// The kept condition is the exact negation of the one in GetInValidQueryableItems, so
        /// every item falls into one of the two methods.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            //管理库存或捆绑商品，且未淘汰、非联营商品
            return items.Where(e => e.item_stock == "1" || e.combine_sta == "1")
                .Where(e => e.sale_flag != "2" && e.item_sup_flag != "C");
        }

        /// <summary>
        /// Always returns true; the outcome is carried in msg, which is empty when no item matches
        /// the rejection filter.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items,ref string msg)
        {
            //不管理库存且非捆绑商品，或已淘汰、联营商品
            var results = items.Where(e => (e.item_stock != "1" && e.combine_sta != "1") || (e.sale_flag == "2" || e.item_sup_flag == "C")).ToList();
            // The query runs once here via ToList, and the grouping below works on that in-memory
            // list.
            if (results.Count > 0)
            {
                var errorItem = string.Empty;
                var errorIItem2 = string.Empty;
                var itemMsg = string.Empty;
                var itemMsg2 = string.Empty;
                msg = string.Empty;
                foreach (InnerItemInfo re in results)
                {
                    // The branches are tried in this order and each item lands in exactly one
                    // group, so a "C" item that also lacks stock management is listed only as a
                    // joint-operation item.
                    if (re.item_sup_flag == "C")
                    {
                        if (string.IsNullOrWhiteSpace(itemMsg))
                        {
                            itemMsg = "<br>联营商品：";
                        }
                        // Every number gets a trailing comma, trimmed later; for example
                        // "<br>联营商品：A1,B2," becomes "<br>联营商品：A1,B2。".
                        itemMsg += string.Format("{0},", re.item_no);
                    }
                    else if (re.item_stock != "1" && re.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(errorItem))
                        {
                            errorItem = "<br>不管理库存并且非捆绑商品：";
                        }
                        errorItem += string.Format("{0},", re.item_no);
                    }
                    else if (re.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(itemMsg2))
                        {
                            itemMsg2 = "<br>已淘汰：";
                        }
                        itemMsg2 += string.Format("{0},", re.item_no);
                    }
                }
                // Groups are appended in a fixed order, and empty groups add nothing.
                if (!string.IsNullOrWhiteSpace(itemMsg))
                {
                    itemMsg = itemMsg.Substring(0, itemMsg.Length - 1);
                    msg += itemMsg + "。";
                }
                if (!string.IsNullOrWhiteSpace(errorItem))
                {
                    errorItem = errorItem.Substring(0, errorItem.Length - 1);
                    msg += errorItem + "。";
                }
                if (!string.IsNullOrWhiteSpace(errorIItem2))
                {
                    errorIItem2 = errorIItem2.Substring(0, errorIItem2.Length - 1);
                    msg += errorIItem2 + "。";
                }
                if (!string.IsNullOrWhiteSpace(itemMsg2))
                {
                    itemMsg2 = itemMsg2.Substring(0, itemMsg2.Length - 1);
                    msg += itemMsg2 + "。";
                }
            }
            else
            {
                msg = string.Empty;
            }
            return true;
        }

        /// <summary>
        /// Returns the count of usable items, or 0 with msg set; validItems is assigned on every
        /// path and is empty on the early exits.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items,string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            // A null list is treated the same as an empty one and yields the "not found or
            // invalid" message.
            var allItems = items ?? new List<InnerItemInfo>();
            List<string> autoConvertItems = null;
            if (allItems.Count==0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (allItems.Count == 1)
            {
                // With exactly one match, each check below stops with a message naming itemNo. An
                // item passing them all still goes through the common filter after the branches.
                var dto = allItems.First();
                //商品状态不正常
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许发生仓库业务！", itemNo);
                    return 0;
                }
      
                //商品已淘汰
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                //商品是捆绑商品
                if (dto.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】是捆绑商品，禁止发生转仓业务！", itemNo);
                    return 0;
                }

                //商品是自动转货成分商品(非捆绑)
                var list1 = from i in Repository.t_bd_item_info
                            join c in Repository.t_bd_item_combsplit
                            on i.item_no equals c.comb_item_no
                            where i.combine_sta=="4"
                            && c.item_no==dto.item_no
                            select 1;
                if (list1.Any())
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生转仓业务！", itemNo);
                    return 0;
                }
                //商品不管理库存
                if (dto.item_stock != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生转仓业务！", itemNo);
                    return 0;
                }

             
            }
            else
            {
                //查找捆绑商品自动转货中的成分商品
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
                {
                    var itemNos = allItems.Select(e => e.item_no).ToList();
                    // Joins item info to combsplit on the parent item number and keeps the
                    // component numbers present in this batch.
                    autoConvertItems = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit,
                        i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                        .Where(c => c.i.combine_sta == "4" && itemNos.Contains(c.c.item_no))
                        .Select(h => h.c.item_no).ToList();
                }
            }
           // The status check applies only in the single-item path; this filter serves both paths.
           validItems = allItems.Where(e => e.sale_flag != "2"  //商品没淘汰
                && e.item_stock == "1"  && e.combine_sta != "1").ToList();

           //排除自动转货成分商品
           if (autoConvertItems != null && autoConvertItems.Any())
           {
               validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
           }

           // For example, three matches where two are retired and one is an auto-convert component
           // leave nothing, giving the generic message.
           if (validItems.Count() == 0)
           {
               msg = "没有符合条件的商品！";
               return 0;
           }
           return validItems.Count();
        }

        #endregion
    }
}
