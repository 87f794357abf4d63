/*
 * Filters item records down to those a branch may request from stock. It writes a reason into msg
 * and returns 0 when nothing qualifies; otherwise it returns the final count of validItems. A
 * single item runs through early-exit checks (status, sale_flag, headquarters stop-buying,
 * auto-convert component, stock management), which also set the combined, replaced or auto-convert
 * flags. For several items these checks are skipped, and under TradeVersions "A" the method
 * instead collects item numbers to exclude. The flags choose the filter, the exclusion lists are
 * removed, and in the auto-convert case the result is replaced by rows from the stored procedure
 * pr_get_ctm_info.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.AutoMapper;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 定要
    /// </summary>
    public partial class DYKTAppService
    {
        /// <summary>
        /// 将数量不为零的商品按照是否合成、商品状态等进行分类
        /// </summary>
        /// <remarks>
        /// 分类后的商品明细赋值到validDetails数组中，见原来PR_BACK_GET_C_DETAIL中操作
        /// 全为合成：未分类SIZE等于1，且与真实商品相同的商品，修改msg，返回0
        /// 分类后的明细SIZE=0：根据未分类的情况修改超快提示信息，返回0
        /// </remarks>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, string stockNo,
                                                                                            out List<InnerItemInfo> validItems, ref string msg)
        {
            //先判断商品信息是否均存在
            validItems = new List<InnerItemInfo>();
            // A null items list is treated as empty, so it ends at the "does not exist" message
            // below.
            var tempDetais = items ?? new List<InnerItemInfo>();
            List<string> autoConvertItems = null;
            #region 外围判断
            // Read once. When false, the stop-buying lookups in the single-item and multi-item
            // branches take effect.
            bool allowSBuying = _dySetSrv.AllowBranchDeliveryHeaderSBuying();
            List<string> stopBuyingItems = null;
            if (tempDetais.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else//根据是否多个商品分税处理 ① 单个商品(可能组合可能被替代)  ② 多个商品(一定非组合非被替代，因为组合和被替代只有一个商品)
            {
                #region 检查所有商品的合法性
                bool isAllCombine = false;
                bool isAllReplaced = false;
                bool isAllAutoCombine = false;
                // The flags below are only ever set in this single-item branch. With several items
                // they stay false and the normal filter applies.
                if (tempDetais.Count == 1)
                {
                    var dto = tempDetais.First();
                    /*
                     *  不允许采购（管理系统‘商品状态为-0 停用’；交易平台‘商品状态为禁售(0)’）
                     *  已淘汰（管理系统‘商品状态为-2已淘汰’；交易平台‘月销量为-1’）
                     */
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
                    // combine_sta is compared with Equals on the instance, so a null combine_sta
                    // throws here instead of leaving the flags false.
                    if (dto.combine_sta.Equals("1"))
                        isAllCombine = true;
                    if (dto.combine_sta.Equals("P"))
                        isAllReplaced = true;
                    //总部停购商品不允许要货
                    if (!allowSBuying)
                    {
                        var sBuyingItems = Repository.t_bd_item_info.Where(i => i.sale_flag == "3" && i.item_no == dto.item_no).Select(i => 1);
                        if (sBuyingItems.Any())
                        {
                            msg = string.Format("总部商品【{0}】已经停购，禁止门店要货！", itemNo);
                            return 0;
                        }
                    }

                    // Pairs each item with the combsplit rows in which it is the composite
                    // (comb_item_no). The next query asks whether dto is a component (c.item_no)
                    // of any composite whose combine_sta is "4".
                    var joinTable = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new ti<t_bd_item_info, t_bd_item_combsplit>(i, c));
                    var autoConvert = joinTable.Where(h => h.i.combine_sta == "4" && h.c.item_no == dto.item_no).Select(h => 1);
                    if (autoConvert.Any())
                    {
                        // Outside TradeVersions "A" such a component is rejected. Under "A" it is
                        // marked isAllAutoCombine and processing continues.
                        if (sysSetSrv.GetSystemValByVarId("TradeVersions") != "A")
                        {
                            msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生要货业务！", itemNo);
                            return 0;
                        }
                        isAllAutoCombine = true;
                    }
                    if (sysSetSrv.GetSystemValByVarId("TradeVersions") != "A")
                    {
                        // Only a plain item, with none of the three flags set, must manage stock.
                        if (!isAllCombine && !isAllReplaced && !isAllAutoCombine)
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
                {//补货明细 2016-06-30修改处理；
                    // Only under TradeVersions "A" are exclusion lists built for several items.
                    // Otherwise both lists stay null and the two exclusion filters below are
                    // skipped.
                    if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
                    {
                        var itemNos = tempDetais.Select(e => e.item_no).ToList();
                        var joinTable = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new ti<t_bd_item_info, t_bd_item_combsplit>(i, c));
                        //判断明细中是否有自动转货成分商品
                        autoConvertItems = joinTable.Where(h => h.i.combine_sta == "4" && itemNos.Contains(h.c.item_no)).Select(h => h.c.item_no).ToList();
                        if (!allowSBuying)
                        {
                            // Loads every item number with sale_flag "3" in the table, not just
                            // those in the request, and the later Contains filter narrows it.
                            var sBuyingItems = Repository.t_bd_item_info.Where(i => i.sale_flag == "3").Select(i => i.item_no);
                            stopBuyingItems = sBuyingItems.ToList();
                        }
                    }
                }
                /*
                 * 数量不为零商品归类
                 *  
                 * 属于明细直接返回（交易平台‘除了禁售和合成(共3档)’；管理系统‘除了禁售、合成和不管理库存(共4档)’）
                 * 都是合成（交易平台‘除了禁售(共2档)’；管理系统‘除了禁售和不管理库存(共3档)’）
                 */
                //正常商品分税处理
                if (!isAllCombine && !isAllReplaced && !isAllAutoCombine)
                {
                    // Outside "A" the extra item_stock == "1" condition drops items that do not
                    // manage stock.
                    if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
                        validItems = tempDetais.Where(e => e.sale_flag != "2" && e.combine_sta != "1").ToList();
                    else
                        validItems = tempDetais.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList();
                }
                else//全为合中分税处理
                {
                    // Only the sale_flag filter applies here. The single item already passed the
                    // sale_flag check, so this list holds exactly that item.
                    validItems = tempDetais.Where(e => e.sale_flag != "2").ToList();
                }

                // Non-null here only when set in the multi-item branch, because the single-item
                // branch never assigns autoConvertItems.
                if (autoConvertItems != null && autoConvertItems.Any())
                {
                    validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
                }

                if (stopBuyingItems != null && stopBuyingItems.Any())
                {
                    validItems = validItems.Where(e => !stopBuyingItems.Contains(e.item_no)).ToList();
                }

                // Example: two items, one with sale_flag "2" and the other a component of a "4"
                // composite under "A". The first is dropped by the filter and the second by the
                // exclusion list, so the method returns 0 with this message.
                if (validItems.Count == 0)
                {
                    msg = "没有符合条件的商品！";
                    return 0;
                }
                else//正常处理
                {
                    if (isAllAutoCombine)
                    {
                        // Recomputes the component list from the input items. It then unions in
                        // items whose combine_sta is "1"; Union drops duplicate item numbers.
                        var itemNos = tempDetais.Select(e => e.item_no).ToList();
                        var joinTable = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new ti<t_bd_item_info, t_bd_item_combsplit>(i, c));
                        autoConvertItems = joinTable.Where(h => h.i.combine_sta == "4" && itemNos.Contains(h.c.item_no)).Select(h => h.c.item_no).ToList();
                        autoConvertItems = autoConvertItems.Union(validItems.Where(e => e.combine_sta == "1").Select(e => e.item_no)).ToList();
                        #region 对自动转货成分商品进行处理，查询商品信息
                        var itemInfos = new List<InnerItemInfo>();
                        string spName = "exec dbo.pr_get_ctm_info @itemno_list,@stockNo";
                        var param = new SqlParameter[2]
                        {
                            new SqlParameter("@itemno_list", string.Join("|", autoConvertItems)),
                            new SqlParameter("@stockNo",stockNo)
                        };
                        try
                        {
                            // SqlQuery maps result columns to InnerItemInfo properties by name.
                            // The returned rows replace validItems entirely, so the caller
                            // receives procedure rows, not the input records.
                            itemInfos = Repository.Database.SqlQuery<InnerItemInfo>(spName, param).ToList();
                            validItems = itemInfos;
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                        #endregion
                        // If the procedure returns no rows, this returns 0 without setting msg.
                        return itemInfos.Count;
                    }
                    else return validItems.Count;
                }
                #endregion
            }
            #endregion
        }
    }
}
