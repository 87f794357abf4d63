/*
 * Filters a list of item records down to those a branch may request from stock, returning how many
 * remain and setting a message when it rejects. A single record passes through sequential checks
 * that return 0 early: status, sale flag, head-office stop, being a component of a combine_sta "4"
 * item, and stock management. Several records are filtered with list queries instead. The
 * "TradeVersions" system value switches which rules apply, and in version "A" a single component
 * item's result is replaced by rows from the stored procedure dbo.pr_get_ctm_info for the given
 * stock number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        /// <summary>
        /// validItems is assigned on every path and is empty on the early rejections; msg is
        /// written only on paths that return 0.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, string stockNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null input is treated as an empty list, so it gets the "not found" message below.
            var res = items ?? new List<InnerItemInfo>();
            int count;

            List<string> autoConvertItems = null;
            // When this is false, items whose head-office sale_flag is "3" are excluded. For one
            // item this is a direct query; for several items a preloaded list is used, and only in
            // version "A".
            bool allowDeliveryStop = _dySetSrv.AllowBranchDeliveryHeaderSBuying();
            List<string> stopBuyingItems = null;
            if (res.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            //筛选商品
            var buf = false;
            var buf1 = false;
            var buf2 = false;
            if (res.Count == 1)
            {
                var dto = res.First();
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
                if (dto.combine_sta.Equals("1"))
                    buf = true;
                if (dto.combine_sta.Equals("P"))
                    buf1 = true;

                if (!allowDeliveryStop)
                {
                    var head = Repository.t_bd_item_info.Where(i => i.sale_flag == "3" && i.item_no == dto.item_no).Select(i => 1);
                    if (head.Any())
                    {
                        msg = string.Format("总部商品【{0}】已经停购，禁止门店要货！", itemNo);
                        return 0;
                    }
                }

                // Tests whether dto appears as a component in t_bd_item_combsplit under any item
                // whose combine_sta is "4". Selecting 1 with Any only checks that such a row
                // exists.
                var itemcombs = Repository.t_bd_item_info
                    .Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                    .Where(h => h.i.combine_sta == "4" && h.c.item_no == dto.item_no)
                    .Select(h => 1);
                if (itemcombs.Any())
                {
                    // Outside version "A" such components are rejected. In "A", buf2 sends them to
                    // the stored-procedure expansion further down.
                    if (sysSetSrv.GetSystemValByVarId("TradeVersions", null) != "A")
                    {
                        msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生要货业务！", itemNo);
                        return 0;
                    }
                    buf2 = true;
                }

                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null) != "A")
                {
                    // An item with none of the flags must have item_stock "1" when not in version
                    // "A".
                    if (!buf && !buf1 && !buf2)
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
                //获取自动转货商品信息
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null) == "A")
                {
                    // With several items in version "A", records which of the requested items are
                    // components of combine_sta "4" items.
                    var itemNos = res.Select(e => e.item_no).ToList();
                    autoConvertItems =
                        Repository.t_bd_item_info
                                  .Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                                  .Where(h => h.i.combine_sta == "4" && itemNos.Contains(h.c.item_no))
                                  .Select(h => h.c.item_no)
                                  .ToList();

                    if (!allowDeliveryStop)
                    {
                        // Loads every item with sale_flag "3", not only the requested ones.
                        stopBuyingItems = Repository.t_bd_item_info.Where(i => i.sale_flag == "3").Select(i => i.item_no).ToList();
                    }
                }
            }
            //筛选商品
            if (!buf && !buf1 && !buf2)
            {
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null) == "A")
                {
                    validItems = res.Where(e => e.sale_flag != "2" && e.combine_sta != "1").ToList();
                }
                else
                {
                    validItems = res.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList();
                }
            }
            else
            {
                validItems = res.Where(e => e.sale_flag != "2").ToList();
            }
            //禁止自动转货非成分商品（且非自动转货成分商品）要货
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // Keeps only the component items when any were found. For example, if A, B and C
                // are requested and only B is a component, only B remains. If none are components,
                // the list is unchanged.
                validItems = validItems.Where(i => autoConvertItems.Contains(i.item_no)).ToList();
            }
            //总部停购商品不能要货
            if (stopBuyingItems != null && stopBuyingItems.Any())
            {
                validItems = validItems.Where(i => !stopBuyingItems.Contains(i.item_no)).ToList();
            }

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                count = 0;
            }
            else if (buf2)
            {
                // Recomputes the component list, because the single-item path left
                // autoConvertItems null. It then adds valid items whose item_no_type is "3" or
                // "4"; Union drops any duplicates.
                var itemNos = res.Select(e => e.item_no).ToList();
                autoConvertItems =
                    Repository.t_bd_item_info
                              .Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                              .Where(h => h.i.combine_sta == "4" && itemNos.Contains(h.c.item_no))
                              .Select(h => h.c.item_no)
                              .ToList();

                autoConvertItems = autoConvertItems.Union(
                    validItems
                        .Where(e => e.item_no_type == "3" || e.item_no_type == "4")
                        .Select(e => e.item_no)).ToList();

                var convertItems = new List<InnerItemInfo>();
                var fields = new SqlParameter[2];
                // Item numbers go to the procedure as one pipe-joined string, so ["A","B"] becomes
                // "A|B".
                fields[0] = new SqlParameter("@itemno_list", string.Join("|", autoConvertItems));
                fields[1] = new SqlParameter("@stockNo", stockNo);
                var sql = "exec dbo.pr_get_ctm_info @itemno_list,@stockNo";
                try
                {
                    convertItems = Repository.Database.SqlQuery<InnerItemInfo>(sql, fields).ToList();

                    // The procedure rows replace the filtered list, so the count below counts
                    // those rows. It can be 0 without msg being set.
                    validItems = convertItems;
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                count = convertItems.Count;
            }
            else
            {
                count = validItems.Count;
            }

            return count;
        }
    }
}
