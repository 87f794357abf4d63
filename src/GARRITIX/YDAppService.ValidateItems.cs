/*
 * Filters the candidate item records for a requisition entry and returns how many are usable. The
 * usable records go to validItems, and msg gets a reason whenever zero is returned. A single
 * candidate must pass a chain of rejection checks on status, sale_flag, combine state,
 * headquarters stop-buying and stock management. Several candidates skip those checks; instead,
 * under "TradeVersions" value "A", lookup lists are loaded from the repository. Both paths then
 * apply a shared sale filter, followed by the optional convertible-component and stop-buying
 * filters.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.AutoMapper;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {
        /// <summary>
        /// 检查要货单中商品
        /// </summary>
        /// <param name="items"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // Assigned first so the out parameter is set on every early return below.
            validItems = new List<InnerItemInfo>();
            // A null input is treated as empty, so it reaches the not-found message.
            List<InnerItemInfo> lstItem = items ?? new List<InnerItemInfo>();
            // Both lists stay null unless the multi-item path under version "A" fills them, and
            // null skips their filters near the end.
            List<string> allAutoConvertList = null;
            List<string> stopBuyingItems = null;
            // When this is false, headquarters stop-buying checks apply under version "A".
            var ItemCanBranchDielibery = _ydSetSrv.AllowBranchDeliveryHeaderSBuying();//允许为总店采购

            if (lstItem.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            bool isCombineMaster = false;
            bool isCombineChild = false;
            bool isConvert = false; //是否自动转货成分商品

            if (lstItem.Count == 1)
            {
                var dto = lstItem.First();
                // Status must be exactly "1"; any other value, including null, rejects the item.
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
                if (dto.sale_flag == "3")
                {
                    msg = string.Format("该商品【{0}】已经停购,禁止门店要货！", itemNo);
                    return 0;
                }
                // combine_sta "1" marks a combination master and "P" a child; either flag relaxes
                // the stock rule and the final sale filter.
                if (dto.combine_sta.Equals("1")) isCombineMaster = true;
                if (dto.combine_sta.Equals("P")) isCombineChild = true;

                //停购不允许要货
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
                {
                    // Runs only under version "A" when buying for headquarters is not allowed.
                    if (ItemCanBranchDielibery == false)
                    {
                        //检查总部状态为 停购 禁止门店要货 
                        var flag = Repository.t_bd_item_info.Where(i => i.sale_flag == "3" && i.item_no == dto.item_no).Select(t => 1).Any();
                        if (flag)
                        {
                            msg = string.Format("总部商品【{0}】已经停购，禁止门店要货！", itemNo);
                            return 0;
                        }
                    }
                }

                //变成成分商品
                var query_convert = from i in Repository.t_bd_item_info
                                    join c in Repository.t_bd_item_combsplit
                                      on i.item_no equals c.comb_item_no
                                    where i.combine_sta == "4"  //状态为4的时候禁止要货
                                          && c.item_no == dto.item_no
                                    select 1;
                // True when the item is a component of some item whose combine_sta is "4". Outside
                // version "A" this rejects it; under "A" it marks it as convertible.
                if (query_convert.Any()) //成分商品
                {
                    if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) != "A")
                    {
                        msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生要货业务！", itemNo);
                        return 0;
                    }
                    else
                    {
                        isConvert = true;
                    }
                }
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) != "A")
                {
                    // Only a plain item, neither combination nor convertible, must manage stock
                    // (item_stock "1"), and only outside version "A".
                    if (!(isCombineMaster || isCombineChild || isConvert))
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
                //筛选出自动转货成分商品
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
                {
                    // Collects which candidates are components of combine_sta "4" items, in one
                    // query.
                    var itemNos = lstItem.Select(e => e.item_no).ToList();
                    var queryAuto = from i in Repository.t_bd_item_info
                                    join c in Repository.t_bd_item_combsplit
                                     on i.item_no equals c.comb_item_no
                                    where i.combine_sta == "4"  //状态为4的时候禁止要货
                                          && itemNos.Contains(c.item_no)
                                    select c.item_no;
                    allAutoConvertList = queryAuto.ToList();

                    //允许为总店采购
                    if (ItemCanBranchDielibery == false)
                    {
                        //检查总部状态为 停购 禁止门店要货 
                        var queryStopBuying = Repository.t_bd_item_info
                            .Where(i => i.sale_flag == "3")
                            .Select(i => i.item_no);
                        // Loads every stop-bought item_no in the table, not only the candidates.
                        stopBuyingItems = queryStopBuying.ToList();
                    }
                }

            }

            //上面条件检查允许采购 这个条件检查是否允许任何销售出去
            if (!(isCombineMaster || isCombineChild || isConvert))
            {
                // On the multi-item path all three flags remain false, so this branch is always
                // taken there.
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
                {
                    // Candidates with sale_flag "2" or combine_sta "1" drop out; the other branch
                    // also requires item_stock "1".
                    validItems = lstItem.Where(e => e.sale_flag != "2" && e.combine_sta != "1").ToList();
                }
                else
                {
                    validItems = lstItem.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList();
                }
            }
            else
            {
                // A combination or convertible single item is checked only for not being
                // eliminated.
                validItems = lstItem.Where(e => e.sale_flag != "2").ToList();
            }

            //过滤出能转货的成分商品
            if (allAutoConvertList != null && allAutoConvertList.Any())
            {
                // If any candidate is a convertible component, only those remain. Example:
                // candidates A, B and C where only B is a component leaves just B. An empty list
                // leaves validItems unchanged.
                validItems = validItems.Where(e => allAutoConvertList.Contains(e.item_no)).ToList();
            }

            //筛选出停购商品
            if (stopBuyingItems != null && stopBuyingItems.Any())
            {
                // Removes items that headquarters has stopped buying.
                validItems = validItems.Where(e => !stopBuyingItems.Contains(e.item_no)).ToList();
            }

            // The filters can leave nothing even when candidates existed, so this gives its own
            // message.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }
    }
}
