/*
 * Decides which items may take part in stock operations, based on each item's item_stock,
 * combine_sta, sale_flag and status flags. Two overrides work on an IQueryable: one filters it and
 * one reports the excluded items by number. ValidateItems and GetValidItems work on lists that are
 * already loaded. ValidateItems runs strict checks when exactly one item is given, and otherwise
 * silently drops failing items, returning the survivors through validItems along with their count,
 * or 0 and a message in msg.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MBAppService
    {
        /// <summary>
        /// Keeps items whose item_stock is "1" and whose combine_sta is not "1", and excludes
        /// sale_flag "2". The query stays deferred, so the caller's provider executes it.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            var vitems =  from e in items  
                         where e.item_stock == "1" && e.combine_sta != "1" 
                         where e.sale_flag != "2"
                         select e;
            return vitems;
        }
        /// <summary>
        /// Finds items that are neither stock-managed nor combination ("1"), or that have sale_flag
        /// "2", and lists their numbers in labelled groups in msg. Returns true whether or not any
        /// are found; msg is empty when none are.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            var check_items = from e in items
                              where (e.item_stock != "1" && e.combine_sta != "1")
                                  || e.sale_flag == "2"
                              select e;
            // ToList executes the query once, so the count check and the loop both read the same
            // materialized rows.
            var checkLst = check_items.ToList();
            if (checkLst.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            var msgA = string.Empty;
            var msgB = string.Empty;
            var msgC = string.Empty;
            var msgD = string.Empty;
            msg = string.Empty;
            foreach (var item in checkLst)
            {
                // Because of the else, an item that meets both conditions is reported only in the
                // first group.
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(msgA))
                    {
                        msgA = "<br>不管理库存并且非捆绑商品：";
                    }
                    msgA += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag =="2")
                {
                    if (string.IsNullOrWhiteSpace(msgD))
                    {
                        msgD = "<br>已淘汰：";
                    }
                    msgD += string.Format("{0},", item.item_no);
                }
            }

            if (!string.IsNullOrWhiteSpace(msgA))
            {
                // Removes the trailing comma, so "<br>...：A01,B02," becomes "<br>...：A01,B02"
                // before "。" is appended.
                msgA = msgA.Substring(0, msgA.Length - 1);
                msg += msgA + "。";
            }
            if (!string.IsNullOrWhiteSpace(msgB))
            {
                msgB = msgB.Substring(0, msgB.Length - 1);
                msg += msgB + "。";
            }
            if (!string.IsNullOrWhiteSpace(msgC))
            {
                msgC = msgC.Substring(0, msgC.Length - 1);
                msg += msgC + "。";
            }
            if (!string.IsNullOrWhiteSpace(msgD))
            {
                msgD = msgD.Substring(0, msgD.Length - 1);
                msg += msgD + "。";
            }
            return true;
        }

        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            // A null list is treated like an empty one and yields 0 with the not-found message for
            // itemNo.
            var iitems = items ?? new List<InnerItemInfo>();
            List<string> autoConvertItems = null;
            if (iitems.Count == 0)
            {

                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else
            {
                // With exactly one item, each failed check returns 0 with its own message. With
                // several items, failing ones are removed below without any message.
                if (iitems.Count == 1)
                {
                    var dto = iitems.First();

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

                    // Matches combsplit rows whose component item_no is this item and whose
                    // comb_item_no belongs to an item with combine_sta "4". Any match blocks the
                    // item.
                    var q = from i in Repository.t_bd_item_info
                            join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                            where i.combine_sta == "4"
                                && c.item_no == dto.item_no
                            select i;

                    if (q.Any())
                    {
                        msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                        return 0;
                    }
                    if (dto.item_stock != "1" && dto.combine_sta != "1")
                    {
                        msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                        return 0;
                    }
                }
                else
                {
                    #region 自动转货成分商品
                    // The component lookup for several items runs only when the TradeVersions
                    // system value is "A". Otherwise autoConvertItems stays null and the removal
                    // step below is skipped.
                    var tradeVersions = sysSetSrv.GetSystemValByVarId("TradeVersions", null, true);
                    if (tradeVersions == "A")
                    {
                        var itemNos = iitems.Select(e => e.item_no).ToList();
                        var combItemNos = from i in Repository.t_bd_item_info
                                          join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                          where i.combine_sta == "4"
                                            && itemNos.Contains(c.item_no)
                                          select c.item_no;
                        autoConvertItems = combItemNos.ToList();
                    }
                    #endregion
                }
                // An item passes here if it is not sale_flag "2" and is either stock-managed or a
                // combination. For example, item_stock "0" with combine_sta "1" and sale_flag "0"
                // passes, while item_stock "0" with combine_sta "0" does not.
                validItems = iitems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

                if (autoConvertItems != null && autoConvertItems.Any())
                {
                    validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
                }
                if (validItems.Count == 0)
                {
                    msg = "没有符合条件的商品！";
                    return 0;
                }
                // The return value is the number of items in validItems. Every path that returns 0
                // also sets msg.
                return validItems.Count;
            }
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Stock-managed or combination items pass first, then sale_flag "2" items are removed.
            // A null items list makes Where throw ArgumentNullException.
            var ritems = items.Where(e => e.item_stock == "1" || e.combine_sta == "1").ToList().Where(e => e.sale_flag != "2").ToList(); ;

            return ritems;
        }
    }
}
