/*
 * Splits a query of InnerItemInfo by whether each item may be purchased. GetValidQueryableItems
 * narrows the query to purchasable items. GetInValidQueryableItems lists the rejected items in an
 * HTML-styled message, grouped by reason. Both first load into memory the component item numbers
 * of combination items whose combine_sta is "4". They then test each incoming item_no against that
 * list.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Drops items with status "0" or sale_flag "2"; the combination-component filter is
            // applied afterwards.
            var itemQuery = items.Where(e => e.status != "0" && e.sale_flag != "2");

            // ToList runs this join immediately, so the later Contains checks against an in-memory
            // list of component item numbers.
            var itemInfoQuery = (from i in this.Repository.t_bd_item_info
                                 join c in this.Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                 select new { i=i,c=c}).Where(x => x.i.combine_sta == "4").Select(x => x.c.item_no).ToList();
            itemQuery = itemQuery.Where(e => !itemInfoQuery.Contains(e.item_no)); 

            return itemQuery;
        }

        /// <summary>
        /// 获取无法采购的商品
        /// </summary>
        /// <param name="items"></param>
        /// <param name="msg"></param>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items,ref string msg)
        {
            var itemInfoQuery = (from i in this.Repository.t_bd_item_info
                                 join c in this.Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                 select new { i, c }).Where(x => x.i.combine_sta == "4").Select(x => x.c.item_no).ToList();
            // An item is rejected if any one of the four conditions holds; the loop below decides
            // which single reason it is reported under.
            var itemQuery = items.Where(e => e.status == "0" || e.item_sup_flag == "C" || e.sale_flag == "2"|| itemInfoQuery.Contains(e.item_no));
            var itemList = itemQuery.ToList();
            if (itemList.Count <= 0)
            {
                // With nothing rejected, msg is cleared to empty rather than left with its
                // incoming value.
                msg = string.Empty;
            }
            else
            {
               var tempMsg = string.Empty;
                var combMsg = string.Empty;
                var saleMsg = string.Empty;
                var conMsg = string.Empty;
                msg = string.Empty;
                // The branches are checked in order, so an item with both status "0" and sale_flag
                // "2" appears only in the 不允许采购 group.
                foreach (var item in itemList)
                {
                    if (item.status=="0")
                    {
                        if (string.IsNullOrWhiteSpace(tempMsg))
                        {
                            tempMsg = "<br>不允许采购：";
                        }
                        // Each number is followed by a comma, e.g. items A1 and B2 give
                        // "<br>不允许采购：A1,B2,", and the trailing comma is trimmed later.
                        tempMsg += string.Format("{0},",item.item_no);
                    }
                    else if (item.item_sup_flag == "C")
                    {
                        if (string.IsNullOrWhiteSpace(conMsg))
                        {
                            conMsg = "<br>联营的商品：";
                        }
                        conMsg += string.Format("{0},",item.item_no);
                    }
                    else if (item.sale_flag=="2")
                    {
                        if (string.IsNullOrWhiteSpace(saleMsg))
                        {
                            saleMsg = "<br>已淘汰：";
                        }
                        saleMsg += string.Format("{0},", item.item_no);
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(combMsg))
                        {
                            combMsg = "<br>自动转换的成分商品：";
                        }
                        combMsg += string.Format("{0},", item.item_no);
                    }
                }

                // Groups are appended in the order status, combination component, item_sup_flag
                // "C", then sale_flag. This is not the order of the loop branches.
                if (!string.IsNullOrWhiteSpace(tempMsg))
                {
                    // Removes the final comma, so "…A1,B2," becomes "…A1,B2" before "。" is added.
                    tempMsg = tempMsg.Substring(0, tempMsg.Length - 1);
                    msg += tempMsg + "。";
                }

                if (!string.IsNullOrWhiteSpace(combMsg))
                {
                    combMsg = combMsg.Substring(0, combMsg.Length - 1);
                    msg += combMsg + "。";
                }

                if (!string.IsNullOrWhiteSpace(conMsg))
                {
                    conMsg = conMsg.Substring(0, conMsg.Length - 1);
                    msg += conMsg + "。";
                }

                if (!string.IsNullOrWhiteSpace(saleMsg))
                {
                    saleMsg = saleMsg.Substring(0, saleMsg.Length - 1);
                    msg += saleMsg + "。";
                }
            }
            // The result is true in every case; only msg shows whether any item was rejected.
            return true;
        }
    }
}
