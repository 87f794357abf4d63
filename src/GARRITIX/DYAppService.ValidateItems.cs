/*
 * Screens item records for an order and returns how many remain usable, putting those records in
 * validItems and setting msg whenever it returns 0. A single record gets strict per-item checks,
 * each of which stops with its own message, while several records are filtered in bulk. The system
 * value "TradeVersions" changes the rules: when it is "A", components of combine_sta "4" items are
 * allowed and item_stock is not required.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 订货管理
    /// </summary>
    public partial class DYAppService
    {
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            var itemList = items ?? new List<InnerItemInfo>();
            List<string> autoConvertItems = null, stopBuyingItems = null;
            // When this is true, the sale_flag "3" stop-buying check is skipped on both paths.
            bool isBranchDeliverHeadBG = _dySetSrv.AllowBranchDeliveryHeaderSBuying();

            // A null list is treated as empty, so it also ends here with the not-found message
            // naming itemNo.
            if (itemList.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            bool isComb = false, isSplit = false, isConv = false;
            if (itemList.Count == 1)//单个商品查询
            {
                var dto = itemList.First();
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                // isComb, isSplit and isConv are only set on the single-record path, so a
                // multi-record list always goes through the stricter filter further down.
                if (dto.combine_sta.Equals("1"))
                    isComb = true;
                if (dto.combine_sta.Equals("P"))
                    isSplit = true;
                if (!isBranchDeliverHeadBG)
                {
                    // The lookup uses dto.item_no, but the message shows the itemNo argument.
                    if (Repository.t_bd_item_info.Where(i => i.sale_flag == "3" && i.item_no == dto.item_no).Select(i => 1).Any())
                    {
                        msg = string.Format("总部商品【{0}】已经停购，禁止门店要货！", itemNo);
                        return 0;
                    }
                }

                //该商品是自动转货商品的成分商品
                if (Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit,
                        i => i.item_no, c => c.comb_item_no,
                        (i, c) => new { i, c })
                    .Where(h => h.i.combine_sta == "4" && h.c.item_no == dto.item_no).Select(i => 1).Any()
                )
                {
                    // A record listed as a component of a combine_sta "4" item is rejected outside
                    // version "A"; under "A" it sets isConv, which widens the final filter.
                    if (sysSetSrv.GetSystemValByVarId("TradeVersions")!="A")
                    { 
                         msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生要货业务！", itemNo);
                        return 0;
                    }
                    isConv = true;
                }

                
                if (sysSetSrv.GetSystemValByVarId("TradeVersions")!="A")
                { 
                 // The item_stock check applies only to plain records, meaning not combined, split
                 // or converted.
                 if ((!isComb) && (!isSplit)&&(!isConv))
                 {
                   if (dto.item_stock != "1")
                   {
                       msg = string.Format("商品【{0}】不管理库存，禁止发生要货业务！", itemNo);
                       return 0;
                    }
                  }
                 }
            }
            else
            {
                if(sysSetSrv.GetSystemValByVarId("TradeVersions")=="A")
                {
                 //在自动转货中有意义
                    var itemNos = itemList.Select(e => e.item_no).ToList();
                    // Holds the input item numbers that are components of combine_sta "4" items.
                    // Example: inputs A and B where only B matches gives ["B"], and the later
                    // filter keeps only B. An empty result applies no filter.
                    autoConvertItems = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit,
                            i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                        .Where(h => h.i.combine_sta == "4" && itemNos.Contains(h.c.item_no))
                        .Select(h => h.c.item_no).ToList();
               if (!isBranchDeliverHeadBG)
               { 
                    // Loads every sale_flag "3" item number from the table. This is only reached
                    // under version "A", and those items are removed later.
                    stopBuyingItems = Repository.t_bd_item_info
                          .Where(i => i.sale_flag == "3").Select(i => i.item_no).ToList();
               }
                
                }
            }



            //过滤，不是成分商品转换的
            if (!isComb && !isSplit && !isConv)
            {
                    if(sysSetSrv.GetSystemValByVarId("TradeVersions")=="A")
                    {
                       // Version "A" keeps records that are not sale_flag "2" and not combine_sta
                       // "1", whatever their item_stock.
                       validItems = itemList.Where(e => e.sale_flag != "2" && e.combine_sta != "1").ToList();
                    }
                    else
                    { 
                       validItems = itemList.Where(e =>  e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList();
                    }

            }
            else
            {
                // A single record that passed the earlier checks already has sale_flag other than
                // "2", so it is always kept here.
                validItems = itemList.Where(e => e.sale_flag != "2").ToList();
            }

            if (autoConvertItems != null && autoConvertItems.Any())
                validItems = validItems.Where(e => autoConvertItems.Contains(e.item_no)).ToList();
            if (stopBuyingItems != null && stopBuyingItems.Any())
                validItems = validItems.Where(e => !stopBuyingItems.Contains(e.item_no)).ToList();

            // On success msg is left unchanged, and the count equals validItems.Count.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }
    }
}
