/*
 * Holds the item-validation and purchase-setting side of the purchase receipt service. The setting
 * properties each pass straight through to `_poSetSrv`. A sellable item is one whose `status` is
 * "1", whose `item_stock` or `combine_sta` is "1", and whose `sale_flag` is neither "2" nor "3".
 * The query filter, the invalid-item report, the list validation and the single-item check each
 * apply this rule in their own form. `getItemsEx` turns one chosen item into a `PIItemDTO` and
 * applies the fresh-item overrides.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购入库单应用层服务
    /// </summary>
    public partial class PIAppService
    {
        /// <summary>
        /// Every setting property below reads from this service on each get; none of them caches a
        /// value, so a changed setting shows up on the next read.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Pur.Contract.IPOSetting _poSetSrv;

        /// <summary>
        /// 获取并转换item
        /// </summary>
        /// <param name="itemDTO">接收处理后的item</param>
        /// <param name="msg">返回描述</param>
        /// <param name="isProCodeOpen">自定义属性是否启动</param>
        /// <param name="bFreshItem">是否刷新价格</param>
        /// <param name="bFreshWgt">是否刷新重量</param>
        /// <param name="decFreshAmt">刷新价格</param>
        /// <param name="decFreshQty">刷新数量</param>
        /// <param name="firstItem">被处理的item</param>
        private void getItemsEx(ref PIItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt,decimal decFreshQty, DistinctInnerItemInfo firstItem)
        {
            //获取属性值
            if (isProCodeOpen)
            {
                // A failure here does not stop the conversion: the exception text is appended to
                // `msg` and the DTO is still built.
                try
                {
                    CompleteProCodeName(firstItem);
                }
                catch (Exception ex)
                {
                    // Each failure adds a ";"-separated segment, e.g. an empty `msg` and error "x"
                    // give ";获取商品自定义属性失败:x".
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }

            // This replaces whatever `itemDTO` held on entry, so the ref argument is output only.
            itemDTO = Convert2ItemDTO(firstItem);
            // The fresh quantity only overrides `real_qty` when the item is both a fresh item and
            // weighed; otherwise the converted quantity stays.
            if (bFreshItem && bFreshWgt)
                itemDTO.real_qty = decFreshQty;
           
            itemDTO.is_fresh_item = bFreshItem;

            // The flag is set before `FreshItem` runs, and `RefreshItemDTO` comes last so it sees
            // the amounts after the fresh-item step.
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            RefreshItemDTO(itemDTO);
        }
        /// <summary>
        /// 允许的付款工作日
        /// </summary>
        public int PayValidDay {
            get {
                return _poSetSrv.PayValidDay();
            }
        }

        /// <summary>
        /// 优先启用单据分配供应商
        /// </summary>
        public bool UseMainSupply{
            get
            {
                return _poSetSrv.UseMainSupply();
            }
        }

        /// <summary>
        /// 入库价大于成本时提示
        /// </summary>
        public bool PromptInPriceLargerCost{
            get
            {
                return _poSetSrv.PromptInPriceLargerCost();
            }
        }

        /// <summary>
        /// 入库价大于信息录入价提示
        /// </summary>
        public bool PromptInPriceLargerInfoIn
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerInfoIn();
            }
        }

        /// <summary>
        /// 用户必须填写订单号
        /// </summary>
        public bool MustOrder{
            get
            {
                return _poSetSrv.MustOrder();
            }
        }

        /// <summary>
        /// 审核后付款提示
        /// </summary>
        public bool PromptPayAfterApprove{
            get
            {
                return _poSetSrv.PromptPayAfterApprove();
            }
        }

        /// <summary>
        /// 自动计算供应商价格
        /// </summary>
        public bool AutoCalcPrice{
            get
            {
                return _poSetSrv.AutoCalcPrice();
            }
        }
        /// <summary>
        /// 允许采购数量为0
        /// </summary>
        public bool PiZero{
            get
            {
                return _poSetSrv.PiZero();
            }
        }

        /// <summary>
        /// 修改进价同时修改进价主供处
        /// </summary>
        public bool PiUpdateInPrice{
            get
            {
                return _poSetSrv.PiUpdateInPrice();
            }
        }
        /// <summary>
        /// 采购修改同时修改供应商品主供
        /// </summary>
        public bool PiUpdateSupply{
            get
            {
                return _poSetSrv.PiUpdateSupply();
            }
        }

        /// <summary>
        /// Delegates to the settings service like the other properties.
        /// </summary>
        public bool InOnlyOne{
            get
            {
                return _poSetSrv.InOnlyOne();
            }
        }
        /// <summary>
        /// 采购单数量超过订单数量不允许采购
        /// </summary>
        public bool PiQtyLimitByOrder{
            get
            {
                return _poSetSrv.PiQtyLimitByOrder();
            }
        }
        /// <summary>
        /// 忽略批次
        /// </summary>
        public bool IgnoreItemBatch{
            get
            {
                return _poSetSrv.IgnoreItemBatch();
            }
        }

        /// <summary>
        /// Stays an `IQueryable`, so these chained `Where` calls are ANDed into the provider query
        /// instead of running in memory.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items
                .Where(e => e.status == "1")
                .Where(e => e.item_stock == "1" || e.combine_sta == "1")
                .Where(e => e.sale_flag != "2" && e.sale_flag != "3");
            return items;
        }

        /// <summary>
        /// Builds a user message listing every invalid item grouped by reason. It returns true
        /// whether or not any are found, so callers must look at `msg`, which is empty when all
        /// items pass.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Because && binds tighter than ||, this is status not "1", or (neither stock nor
            // bundle), or sale_flag "2" or "3" — the exact complement of the filter in
            // `GetValidQueryableItems`.
            List<InnerItemInfo> item_nos = items
                .Where(e => e.status != "1" || e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2" || e.sale_flag == "3")
                .ToList();

            if (item_nos.Count <= 0)
                msg = string.Empty;
            else
            {
                string status_item_nos = string.Empty, item_stock_item_nos = string.Empty, sale_3_item_nos = string.Empty, sale_2_item_nos = string.Empty;
                msg = string.Empty;
                // The else-if chain puts each item under only its first failing reason, in the
                // order status, stock/bundle, stopped, retired.
                foreach (InnerItemInfo it in item_nos)
                {
                    //判断允许采购
                    if (it.status != "1")
                    {
                        // The heading is written only when the first item of that group arrives;
                        // each item number is followed by a comma.
                        if (string.IsNullOrWhiteSpace(status_item_nos))
                            status_item_nos = "<br>不允许采购：";
                        status_item_nos += string.Format("{0},", it.item_no);
                    }
                    //不管理库存且非捆绑商品，禁止发生采购业务
                    else if (it.item_stock != "1" && it.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(item_stock_item_nos))
                            item_stock_item_nos = "<br>不管理库存并且非捆绑商品：";
                        item_stock_item_nos += string.Format("{0},", it.item_no);
                    }
                    //已停购，禁止发生采购业务
                    else if (it.sale_flag == "3")
                    {
                        if (string.IsNullOrWhiteSpace(sale_3_item_nos))
                            sale_3_item_nos = "<br>已停购：";
                        sale_3_item_nos += string.Format("{0},", it.item_no);
                    }
                    else if (it.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(sale_2_item_nos))
                            sale_2_item_nos = "<br>已淘汰：";
                        sale_2_item_nos += string.Format("{0},", it.item_no);
                    }
                }
                // Each non-empty group loses its trailing comma and ends with "。". E.g. A failing
                // status and B, C with sale_flag "3" give "<br>不允许采购：A。<br>已停购：B,C。".
                if (!string.IsNullOrWhiteSpace(status_item_nos))
                {
                    status_item_nos = status_item_nos.Substring(0, status_item_nos.Length - 1);
                    msg += status_item_nos + "。";
                }
                if (!string.IsNullOrWhiteSpace(item_stock_item_nos))
                {
                    item_stock_item_nos = item_stock_item_nos.Substring(0, item_stock_item_nos.Length - 1);
                    msg += item_stock_item_nos + "。";
                }
                if (!string.IsNullOrWhiteSpace(sale_3_item_nos))
                {
                    sale_3_item_nos = sale_3_item_nos.Substring(0, sale_3_item_nos.Length - 1);
                    msg += sale_3_item_nos + "。";
                }
                if (!string.IsNullOrWhiteSpace(sale_2_item_nos))
                {
                    sale_2_item_nos = sale_2_item_nos.Substring(0, sale_2_item_nos.Length - 1);
                    msg += sale_2_item_nos + "。";
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the count of purchasable matches for `itemNo` and fills `validItems` with them.
        /// A return of 0 means `msg` explains why and `validItems` is empty.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is handled like an empty one, which reports that the item does not
            // exist.
            List<InnerItemInfo> itemList = items ?? new List<InnerItemInfo>();
            if (itemList.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或者无效！", itemNo);
                return 0;
            }
            // With exactly one match, the rules are checked one at a time so the message names the
            // first rule broken. An item that passes falls through to the filter below and yields
            // 1, leaving `msg` as it was.
            if (itemList.Count == 1)
            {
                InnerItemInfo item = itemList.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                //不管理库存且非捆绑商品，禁止发生采购业务
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                //已停购，禁止发生采购业务
                if (item.sale_flag == "3")
                {
                    msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", itemNo);
                    return 0;
                }
                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // With several matches, no per-item message is produced. The status, stock/bundle and
            // sale_flag rules filter the list here.
            validItems = itemList
                .Where(e => e.status == "1" && e.sale_flag != "2" && e.sale_flag != "3" && (e.item_stock == "1" || e.combine_sta == "1"))
                .ToList();
            // Reached with several matches when none survive the filter, or never for a single
            // valid match.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Filters in memory on `sale_flag` and the stock/bundle rule only; `status` is not part of
        /// this filter.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            //不管理库存且非捆绑商品无法采购
            List<InnerItemInfo> validItems = items
                .Where(e => e.sale_flag != "2" && e.sale_flag != "3")
                .Where(e => e.item_stock == "1" || e.combine_sta == "1")
                .ToList();
            return validItems;
        }

        /// <summary>
        /// Checks the same rules in the same order as the single-match branch of `ValidateItems`,
        /// so both give the same message for the same item. The first failing rule sets `msg` and
        /// returns false; `msg` is left alone when the item passes.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            //判断允许采购
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }

            //不管理库存且非捆绑商品，禁止发生采购业务
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            //已停购，禁止发生采购业务
            if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }


    }
}
