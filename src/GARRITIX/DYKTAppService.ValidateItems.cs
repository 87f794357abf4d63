/*
 * Checks the items looked up for an item number and decides whether they may be ordered, returning
 * how many are valid and setting an error message when none are. A single match goes through the
 * status, obsolete, stop-buying, auto-convert component and stock checks, and fails fast on the
 * first one it breaks. Several matches are checked by filters only, plus exclusion lists that are
 * loaded only when the TradeVersions setting is "A". Both paths end in the shared filtering
 * region, which builds validItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService

    {
        /// <summary>
        /// Returns validItems.Count, or 0 with msg set. validItems is always assigned, so callers
        /// get a list even on failure.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items,string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // Null input is treated as an empty list, so it gets the same "does not exist" message
            // as no match.
            List<InnerItemInfo> tmpItems = items == null ? new List<InnerItemInfo>() : items;
            List<string> autoConvertItems = null;
            // Read once here and used by both the single-item and the multi-item branch.
            bool allowBranchDeliveryHeaderSBuying = _dySetSrv.AllowBranchDeliveryHeaderSBuying();
            List<string> stopBuyingItems = null;
            bool isCombineItem = false;
            bool isCombinedItem = false;
            bool isDetailItem = false;

            if (tmpItems.Count == 0)
            {
                msg = "商品【" + itemNo + "】不存在或无效！";
                return 0;
            }
            else
                if (tmpItems.Count == 1)
                {
                    var dto = tmpItems.First();
                    // Only status "1" passes. Any other value, including null, rejects the item.
                    if (dto.status != "1")
                    {
                        msg = "商品【"+itemNo+"】不允许采购！";
                        return 0;
                    }
                    if (dto.sale_flag == "2")//淘汰标记
                    {
                        msg = "商品【"+itemNo+"】已淘汰，禁止发生任何业务！";
                        return 0;
                    }
                    // Combination flags "1" and "P" skip the stock-management check and make the
                    // region at 111 use the looser filter.
                    if (dto.combine_sta.Equals("1"))
                        isCombineItem = true;
                    if (dto.combine_sta.Equals("P"))
                        isCombinedItem = true;
                    if (!allowBranchDeliveryHeaderSBuying)
                    {
                        // The head-office stop-buying check runs only when branch buying is not
                        // allowed. It uses sale_flag "3" on the item's own record.
                        var stopBuyingItemsQuery = from i in Repository.t_bd_item_info
                                                   where i.sale_flag == "3"
                                                   && i.item_no == dto.item_no
                                                   select 1;
                        if (stopBuyingItemsQuery.Any())
                        {
                            msg = "总部商品【" + itemNo + "】已经停购，禁止门店要货！";
                            return 0;
                        }
                    }
                    // Matches when this item is a component of a combination whose main item has
                    // combine_sta "4". Outside version "A" this rejects the item. In "A" it only
                    // sets isDetailItem.
                    var combineDetailItemQuery = from i in Repository.t_bd_item_info
                                                 join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                                 where i.combine_sta == "4" && c.item_no == dto.item_no
                                                 select 1;
                    if (combineDetailItemQuery.Any())
                    {
                        if (sysSetSrv.GetSystemValByVarId("TradeVersions") != "A")
                        {
                            msg = "商品【"+itemNo+"】是自动转货成分商品，禁止发生要货业务！";
                            return 0;
                        }
                        else
                            isDetailItem = true;
                    }
                    // Stock management is enforced only outside version "A" and only for plain
                    // items.
                    if (sysSetSrv.GetSystemValByVarId("TradeVersions") != "A")//非连锁版本要货库存控制
                    {
                        if (!isCombineItem && !isCombinedItem && !isDetailItem)//组合或组合成份商品不需要判断库存管理标记
                        {
                            if (dto.item_stock != "1")
                            {
                                msg = "商品【"+itemNo+"】不管理库存，禁止发生要货业务！";
                                return 0;
                            }
                        }
                    }
                }
                else
                {
                    // Outside version "A", several matches get no exclusion lists and rely only on
                    // the filters at 111.
                    if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")//连锁版
                    { //查找自动转货成份商品
                        var itemNos = tmpItems.Select(e => e.item_no).ToList();
                        var autoConvertItemsQry = from i in Repository.t_bd_item_info
                                                  join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                                  where i.combine_sta == "4" && itemNos.Contains(c.item_no) //组合主商品类型为转货型
                                                  select c.item_no;
                        autoConvertItems = autoConvertItemsQry.ToList();

                        if (!allowBranchDeliveryHeaderSBuying)
                        {
                            // Loads every stop-buying item number in the table, not just the
                            // matched ones. The filter at 123 keeps only the overlap.
                            var stopBuyingItemsQuery = from i in Repository.t_bd_item_info
                                                       where i.sale_flag == "3"
                                                       select i.item_no;
                            stopBuyingItems = stopBuyingItemsQuery.ToList();
                        }
                    }
                }
            #region 验证结果集合
            // In the multi-item path the three flags stay false, so the stricter filter always
            // applies there. Example: in version "A" with two matches, one with sale_flag "2" and
            // one with combine_sta "1", both are removed and the method returns 0.
            if (!isCombineItem && !isCombinedItem && !isDetailItem)
            {
                if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
                    validItems = tmpItems.Where(e => e.sale_flag != "2" && e.combine_sta != "1").ToList(); //连锁版验证条件：未淘汰 ，并且非组合商品
                else
                    validItems = tmpItems.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList();//非连锁版验证条件：未淘汰 ，管理库存，并且非组合商品
            }
            else
                validItems = tmpItems.Where(e => e.sale_flag != "2").ToList(); //未淘汰 
             //连锁版自动转货商品的处理
            if (autoConvertItems != null && autoConvertItems.Any())
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList(); //不包括连锁版自动转货成份商品
            // stopBuyingItems is non-null only in the multi-item branch in version "A" when branch
            // buying is not allowed.
            if (stopBuyingItems != null && stopBuyingItems.Any())
                validItems = validItems.Where(e => !stopBuyingItems.Contains(e.item_no)).ToList(); //不包括停购商品
            #endregion
            // Reached by both paths. A single item that passed every earlier check can still end
            // up here, for example one with combine_sta "1" in version "A".
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            else
                return validItems.Count;
        }
    }
}
