/*
 * Reduces the items found for a scanned code to those a store may requisition, returning their
 * count and filling msg when none qualify. A single match goes through status, sale_flag and
 * head-office stop-buying checks and sets flags for combo, split-combo or auto-convert component
 * items. Several matches instead collect auto-convert components and stopped items, but only when
 * TradeVersions is "A". The flags choose the filter that builds validItems, the collected lists
 * then remove entries, and an auto-convert component is finally replaced by rows from
 * dbo.pr_get_ctm_info for stockNo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {

        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, string stockNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // Assigned first so every early return hands back an empty list rather than an unset
            // out value.
            validItems = new List<InnerItemInfo>();


            // A null list is treated as empty and is rejected as a missing item.
            var searchItems = items ?? new List<InnerItemInfo>();//条码转商品编号查询结果集
            List<string> autoConvertItems = null;//需要转自动转货的商品编号集合
            // Only consulted on the "A" trade version branches below.
            var allowBranchDeliveryHeaderSBuying = _ydSetSrv.AllowBranchDeliveryHeaderSBuying();//起配商品要货
            List<string> stopBuyingItems = null;//停购的商品编号集合
            if (searchItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // These flags are set only on the single-match path, so with several matches all three
            // stay false.
            bool b1 = false; //组合拆分拼配参数标识
            bool b2 = false;//今20160422天新增的组合拆分标记
            bool b3 = false;//目前新增的自动转货成分商品标记
            if (searchItems.Count == 1)//商品档案中只能找到唯一一个，也可能是条码转商品查询出来的
            {
                var dto = searchItems.First();

                //先验证每一条数据的合法性
                //是否允许采购 0：禁止采购  1：允许采购（经营模式为连锁必配）3:经营模式为第三方
                if (dto.status != "1") { msg = string.Format("商品【{0}】不允许采购！", itemNo); return 0; }
                if (dto.sale_flag == "2") { msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo); return 0; }
                if (dto.sale_flag == "3") { msg = string.Format("该商品【{0}】已经停购,禁止门店要货！", itemNo); return 0; }
                //判断是否是组合商品
                if (dto.combine_sta.Equals("1")) b1 = true;
                //按照组合拆分参数设定，标记是否是组合拆品
                if (dto.combine_sta.Equals("P")) b2 = true;

                if (base.sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
                {
                    //不允许起配的商品进行要货，需要判定当前查询的商品总部是否停购
                    if (!allowBranchDeliveryHeaderSBuying)
                    {
                        // Reads the stored item row rather than dto, so a stop-buy flag in
                        // t_bd_item_info is caught even when dto carried another sale_flag.
                        var tm = Repository.t_bd_item_info.Where(i => i.sale_flag == "3" && i.item_no == dto.item_no).Select(i => 1);
                        if (tm.Any())
                        {
                            msg = string.Format("总部商品【{0}】已经停购，禁止门店要货！", itemNo);
                            return 0;
                        }
                    }
                }


                //获取作为成分商品列表
                var searchCombsplitItems = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                                           .Where(h => h.i.combine_sta == "4" && h.c.item_no == dto.item_no);
                // Projects to a constant so Any only tests whether this item is a component of
                // some combine_sta "4" item.
                var anycombsplitItems = searchCombsplitItems.Select(h => 1);
                // Outside "A" such a component is refused outright; under "A" it is marked so the
                // stored procedure supplies the result at the end.
                if (anycombsplitItems.Any())
                {
                    //若当前查询的商品，需要自动转货\
                    if (base.sysSetSrv.GetSystemValByVarId("TradeVersions") != "A")
                    {
                        msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生要货业务！", itemNo);
                        return 0;
                    }
                    else
                    {
                        b3 = true;
                    }
                }

                //只控制各版本Pos要货
                if (base.sysSetSrv.GetSystemValByVarId("TradeVersions") != "A")
                {
                    // The stock-management requirement applies only to plain items outside "A".
                    if (b1 == false && b2 == false && b3 == false)
                    {
                        if (dto.item_stock != "1") { msg = string.Format("商品【{0}】不管理库存，禁止发生要货业务！", itemNo); return 0; }
                    }
                }

            }



            #region 处理多个商品的情况

            if (searchItems.Count > 1)
            {

                if (base.sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
                {

                    // Starts with every candidate number so the join below can filter combsplit
                    // rows with Contains.
                    autoConvertItems = searchItems.Select((e) => e.item_no).ToList();//都参与过滤

                    var searchCombsplitItems = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                                          .Where(h => h.i.combine_sta == "4" && autoConvertItems.Contains(h.c.item_no));
                    // Keeps only candidates that are components of a "4" item, e.g. candidates X
                    // and Y with only Y listed becomes [Y], and Y is later removed.
                    autoConvertItems = searchCombsplitItems.Select(h => h.c.item_no).ToList();

                    #region 设置只提示起配商品要货规则

                    if (!allowBranchDeliveryHeaderSBuying)
                    {
                        // Loads every stopped item number in the table, not just the candidates.
                        stopBuyingItems = Repository.t_bd_item_info.Where(i => i.sale_flag == "3").Select(i => i.item_no).ToList();
                    }
                    #endregion


                }

            }
            #endregion

            // Plain items drop eliminated (sale_flag "2") and combo ("1") entries, and outside "A"
            // also unmanaged stock; flagged items only lose eliminated entries.
            if (b1 == false && b2 == false && b3 == false)
            {

                //共享库存
                if (base.sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
                {
                    //过滤出商品列表中未过期的商品
                    validItems = searchItems.Where((e) => e.sale_flag != "2" && e.combine_sta != "1").ToList();
                }
                //非共享库存
                else
                {
                    //过滤出商品列表中未过期且库存管理的商品
                    validItems = searchItems.Where((e) => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList();
                }
            }
            else
            {
                //过滤出商品列表中未过期的商品
                validItems = searchItems.Where((e) => e.sale_flag != "2").ToList();
            }

            #region 商品自动转货部分

            //过滤出自动转货商品集合
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // Removes auto-convert components found in the multi-match case.
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();

            }
            // Set only under "A" when branch delivery of stopped items is disallowed.
            if (stopBuyingItems != null && stopBuyingItems.Any())
            {
                validItems = validItems.Where(e => !stopBuyingItems.Contains(e.item_no)).ToList();
            }
            #endregion

            if (validItems == null || validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            //以下为成分商品的跟踪处理II

            if (b3 == false)
            {
                // Without an auto-convert component the filtered list itself is the result.
                return validItems.Count;
            }
            else
            {

                //当这一个商品的code进行的查询的时候

                #region


                var tmItemNos = searchItems.Select((e) => e.item_no).ToList();//所有物品的编号都在里面，查询后的结果保存到validItems
                // Rebuilds the component list from all candidates, since the earlier list exists
                // only for several matches.
                var searchCombsplitItems = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                                          .Where(h => h.i.combine_sta == "4" && tmItemNos.Contains(h.c.item_no));
                autoConvertItems = searchCombsplitItems.Select(h => h.c.item_no).ToList();
                // The join yields one row per parent combo, so item Z in two combos gives [Z, Z];
                // Union collapses it to [Z] while adding non-"4" valid items.
                autoConvertItems = autoConvertItems.Union(validItems.Where(e => e.combine_sta != "4").Select(e => e.item_no)).ToList();//都参与过滤

                var lisSearchItems = new List<InnerItemInfo>();

                SqlParameter[] sp = new SqlParameter[2];
                // The procedure receives all numbers as one "|"-separated string, e.g. "Z" or
                // "A1|B2".
                string itemNo_list = string.Join("|", autoConvertItems);
                sp[0] = new SqlParameter("@itemno_list", itemNo_list);
                sp[1] = new SqlParameter("@stockNo", stockNo);

                string sql = "exec dbo.pr_get_ctm_info @itemno_list,@stockNo";
                try
                {
                    // The procedure's rows replace the filtered list, so this path may return 0
                    // with msg unchanged.
                    lisSearchItems = this.Repository.Database.SqlQuery<InnerItemInfo>(sql, sp).ToList();
                    validItems = lisSearchItems;
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                return lisSearchItems.Count;
                #endregion

            }
        }



    }
}
