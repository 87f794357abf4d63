/*
 * Decides which item records may take part in the flows of the DIAppService partial class.
 * ValidateItems filters a candidate list and returns how many items survive, or 0 with msg set to
 * the reason. GetValidItems applies a looser filter without messages, and CheckItemIsValid checks
 * one item and reports the first rule it breaks. FindBrancheWarehouseInSend counts and optionally
 * pages a branch query built elsewhere in the class.
 */
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    using ItemFlags = EVMETOR.ESHOP5.Common.ItemFlags;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class DIAppService
    {
        /// <summary>
        /// The result is validItems.Count, or 0 with msg set. A single candidate is checked
        /// strictly and its combine_sta can set isCombine or isPackage, which decides which filter
        /// runs later. With several candidates, none is rejected outright, but when TradeVersions
        /// is "A" their component codes may be collected and removed afterwards.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so it gets the not-found message instead of
            // throwing.
            var itemCandidate = items ?? new List<InnerItemInfo>();
            List<string> autoConvertItems=null ;
            if (itemCandidate.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            var isCombine = false;
            var isPackage = false;
            
            // Only this branch can set isCombine or isPackage, so a list of several candidates
            // always uses the first filter further down.
            if (itemCandidate.Count == 1)
            {
                var dto = itemCandidate.Single();
                if (dto.status != ItemFlags.ENABLE)
                {
                    msg = string.Format("商品【{0}】不允许直调入库！", itemNo);
                    return 0;
                }
                if (dto.sale_flag == ItemFlags.ELIMINATED)
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }

                if (dto.combine_sta.Equals(ItemFlags.IS_COMBINE)) isCombine = true;

                if (dto.combine_sta.Equals(ItemFlags.IS_BUNDLING)) isPackage = true;
                
                #region 库存不管理但是具备自动转化成分商品的捆绑商品不允许货主还货入库
                // Joins each parent item to its split rows and looks for a parent with combine_sta
                // "4" whose component is this item; any match rejects the item.
                var qry =
                          from i in this.Repository.t_bd_item_info
                          join c in this.Repository.t_bd_item_combsplit
                          on i.item_no equals c.comb_item_no
                          where i.combine_sta == "4"
                          && c.item_no == dto.item_no
                          select 1;
                if (qry.Any())
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生直调入库业务！", itemNo);
                    return 0;
                }
                #endregion
            }else
            {
                //聚合捆绑商品中后台处理的成分商品的编码
                var tradeVersion = sysSetSrv.GetSystemValByVarId("TradeVersions", null, true);
                // For any other value, autoConvertItems stays null and the later removal step is
                // skipped.
                if (tradeVersion == "A")
                {
                    var itemNos = itemCandidate.Select(e => e.item_no).ToList();

                    //库存不管理但是具备自动转化成分商品的捆绑商品不允许货主还货入库
                    autoConvertItems =
                              (from i in this.Repository.t_bd_item_info
                              join c in this.Repository.t_bd_item_combsplit
                              on i.item_no equals c.comb_item_no
                              where
                              i.combine_sta == "4"
                              && itemNos.Contains(c.item_no)
                              select c.item_no).ToList();

                }
               
            }

            // Example: one combine item with item_stock not enabled goes to the second branch and
            // is kept unless its sale_flag is eliminated or taking out of service. Several
            // candidates go to the first branch, which drops all combine and bundling entries.
            if (!isCombine && !isPackage)
            {
                validItems =
                    itemCandidate.Where(e =>
                        e.sale_flag != ItemFlags.ELIMINATED
                        && e.combine_sta != ItemFlags.IS_COMBINE
                        && e.combine_sta != ItemFlags.IS_BUNDLING
                    ).ToList();
            }
            else
            {
                validItems =
                    itemCandidate.Where(e =>
                        e.sale_flag != ItemFlags.ELIMINATED
                        && e.sale_flag != ItemFlags.TAKING_OUT_OF_SERVICE
                        && (e.item_stock == ItemFlags.ENABLE
                            || e.combine_sta == ItemFlags.IS_COMBINE
                            || e.combine_sta == ItemFlags.IS_BUNDLING)
                    ).ToList();
            }
            // The null check is needed because autoConvertItems is only assigned for several
            // candidates under version "A".
            if (autoConvertItems!=null && autoConvertItems.Any())
            {
                //过滤一下中右自动转化成分商品的捆绑商品，自动转化成分商品优先级高于捆绑商品
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
            }

            // Reached when every candidate was filtered out, for example a list holding only
            // eliminated or bundling items.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // A null list throws here. Unlike ValidateItems, a bundling item is kept only when its
            // stock is enabled, and taking out of service is not excluded.
            var validItems = items.Where(e => e.sale_flag != ItemFlags.ELIMINATED
                                                        && (e.item_stock == ItemFlags.ENABLE
                                                            || e.combine_sta == ItemFlags.IS_COMBINE)).ToList();
            return validItems;
        }

        /// <summary>
        /// The checks run in a fixed order, status, then stock or bundling, then eliminated, so an
        /// item that breaks several rules reports only the first one.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != ItemFlags.ENABLE)
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }

            if (item.item_stock != ItemFlags.ENABLE && item.combine_sta != ItemFlags.IS_BUNDLING)
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }

            if (item.sale_flag == ItemFlags.ELIMINATED)
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }

        public List<BranchDTO> FindBrancheWarehouseInSend(Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            total = 0;
            var query = QueryBrancheWarehouseInSend(queryParams);
            // An unknown type, or type 3 with an unhandled login trade type, gives no query.
            if (query == null)
                return new List<BranchDTO>();
            // The total is counted before paging, so it reflects all matches, not just the
            // returned page.
            total = query.Count();
            // pageIndex is 1-based: pageIndex 2 with pageSize 20 skips 20 rows and takes 20.
            // Ordering by id keeps the pages stable. If either value is missing, the whole result
            // is returned.
            if (pageIndex.HasValue && pageSize.HasValue)
                query = query.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            return query.ToList();
        }
    }
}
