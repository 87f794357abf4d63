/*
 * Decides which catalogue items may enter purchase documents and builds their item DTOs.
 * GetValidQueryableItems and GetInValidQueryableItems split an item query on the same conditions:
 * status, the stock-or-bundle flag, and sale_flag not "2" or "3". GetInValidQueryableItems also
 * gathers the rejected item numbers into an HTML message grouped by reason. ValidateItems applies
 * these checks to the rows found for one item number. getItemsEx turns one item into a YXItemDTO,
 * and the properties expose purchase settings read through _yxSetSrv.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using Quartz;
using Quartz.Impl;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class YXAppService


    {
        private void getItemsEx(ref YXItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, DistinctInnerItemInfo item)
        {
            // Custom property names are filled in only when this flag is on. A failure is appended
            // to msg after a semicolon rather than thrown, so the DTO is still built.
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(item);
                }
                catch (Exception ex)
                {
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }
            // Replaces whatever itemDTO the caller passed in, and the steps below change only this
            // new object.
            itemDTO = Convert2ItemDTO(item);
            // The fresh quantity is set only for weighed fresh items, and it is set before
            // FreshItem and RefreshItemDTO run, so both of them see it.
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }
            FreshItem(itemDTO,bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
        }

        /// <summary>
        /// 25天--基本设置--运行--下单方式--如下单时间超过25天不能下单并提示《少于25天无法采购，若还是要采购，请联系供应商！》《少于25天无法收货，若还是要收货，请联系供应商！》
        /// </summary>
        public int POValidDay
        {
            // Each of these properties asks _yxSetSrv on every read and nothing is cached here, so
            // a changed setting shows on the next access.
            get { return _yxSetSrv.POValidDay(); }
        }

        /// <summary>
        /// 使用品牌供应商--基础设置--采购设置
        /// </summary>
        public bool UseMainSupply
        {
            get { return _yxSetSrv.UseMainSupply(); }
        }
        /// <summary>
        /// 入库价等于最新成本价提示
        /// </summary>
        public bool PromptInPriceLargerCost
        {
            get { return _yxSetSrv.PromptInPriceLargerCost(); }
        }
        /// <summary>
        /// 入库价超出进价提示
        /// </summary>
        public bool PromptInPriceLargerInfoIn
        {
            get { return _yxSetSrv.PromptInPriceLargerInfoIn(); }
        }
        /// <summary>
        /// 启用自动计算
        /// </summary>
        public bool AutoCalcPrice
        {
            get { return _yxSetSrv.AutoCalcPrice(); }
        }
        /// <summary>
        /// 忽略商品批次 新增2019-01-10
        /// </summary>
        public bool IgnoreItemBatch
        {
            get { return _yxSetSrv.IgnoreItemBatch(); }
        }

        #region 合法性方法
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // GetInValidQueryableItems uses the negation of this same test, so the two methods
            // split an item query between them.
            return items.Where(e => (e.status=="1") && (e.item_stock == "1" || e.combine_sta =="1") && (e.sale_flag != "2" && e.sale_flag != "3"));
        }
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items,ref string msg)
        {
            //InnerItemInfo的类型是DistinctInnerItemInfo
            List<InnerItemInfo> invalidItems = items.Where(e => (e.status != "1" || (e.item_stock != "1" && e.combine_sta != "1") ||e.sale_flag == "2" || e.sale_flag == "3")).ToList();
            if (invalidItems.Count > 0)
            {
                string strItem01 = string.Empty;
                string strItem02 = string.Empty;
                string strItem03 = string.Empty;
                string strItem04 = string.Empty;
                msg = string.Empty;
                // Each item goes into only the first group it fails, checked in the order status,
                // stock-or-bundle, stopped, eliminated. For example, an item with status "0" and
                // sale_flag "3" is listed only as not purchasable.
                foreach (DistinctInnerItemInfo item in invalidItems)
                {
                    //1.不允许采购 //"1.允许采购 2.允许销售 3.允许采购和销售 4.不允许采购销售 看e_itemsku
                    if (item.status != "1")
                    {
                        if (string.IsNullOrWhiteSpace(strItem01))
                        {
                            strItem01 = "<br>不允许采购：";
                        }
                        strItem01 += string.Format("{0},", item.item_no);
                    }
                    else if (item.item_stock != "1" && item.combine_sta != "1")//2.是否管理库存 //3.捆绑标识
                    {
                        if (string.IsNullOrWhiteSpace(strItem02))
                        {
                            strItem02 = "<br>不管理库存并且非捆绑商品：";
                        }
                        strItem02 += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "3") //3已停购 
                    {
                        if (string.IsNullOrWhiteSpace(strItem03))
                        {
                            strItem03 = "<br>已停购：";
                        }
                        strItem03 += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")//2:已淘汰
                    {
                        if (string.IsNullOrWhiteSpace(strItem04))
                        {
                            strItem04 = "<br>已淘汰：";
                        }
                        strItem04 += string.Format("{0},", item.item_no);
                    }
                }
                // Substring drops the trailing comma, so "<br>已停购：A1,B2," becomes "<br>已停购：A1,B2"
                // before "。" is added. The groups are always joined in this fixed order.
                if (!string.IsNullOrWhiteSpace(strItem01))
                {
                    strItem01 = strItem01.Substring(0, strItem01.Length - 1);
                    msg = msg + strItem01 + "。";
                }
                if (!string.IsNullOrWhiteSpace(strItem02))
                {
                    strItem02 = strItem02.Substring(0, strItem02.Length - 1);
                    msg = msg + strItem02 + "。";
                }
                if (!string.IsNullOrWhiteSpace(strItem03))
                {
                    strItem03 = strItem03.Substring(0, strItem03.Length - 1);
                    msg = msg + strItem03 + "。";
                }
                if (!string.IsNullOrWhiteSpace(strItem04))
                {
                    strItem04 = strItem04.Substring(0, strItem04.Length - 1);
                    msg = msg + strItem04 + "。";
                }
            }
            else
            {
                // msg is cleared in both branches, so any text the caller passed in is discarded.
                msg = string.Empty;
            }
            // True is returned whether or not invalid items were found, so the caller must read
            // msg to tell the two cases apart.
            return true; //有无效的商品要提示操作员
        }
        /// <summary>
        /// Returns the number of valid rows for itemNo and fills validItems, or returns 0 with a
        /// reason in msg. msg is left as passed in when valid rows are found.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> listItems = items == null ?
                    new List<InnerItemInfo>() : items;
            // A null list is treated like an empty one, so both give the "not found or invalid"
            // message.
            if (listItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (listItems.Count == 1)
            {
                // Only a single match gets a specific reason. With several rows these checks are
                // skipped and the filter below decides. A single row with combine_sta "P" and
                // item_stock not "1" is rejected here and never reaches that filter.
                InnerItemInfo item = listItems.First();

                if (item.status != "1")//1.允许采购
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                else if (item.item_stock != "1" && item.combine_sta != "1") //3.捆绑标识
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }

                if (item.sale_flag == "3") //3已停购 
                {
                    msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", itemNo);
                    return 0;
                }

                if (item.sale_flag == "2")//2:已淘汰
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
              
            }

            // Unlike the single-item checks, combine_sta "P" also passes here.
            var validList = listItems.Where(e => e.status == "1" && e.sale_flag != "2" && e.sale_flag != "3"
               && ((e.item_stock == "1" || e.combine_sta == "1") || e.combine_sta == "P")).ToList();
            validItems = validList;

            // Reached only when two or more rows came back and none passed the filter, because a
            // single row is either rejected above or passes.
            if (validItems.Count == 0)
            {
                msg = string.Format("没有符合条件的商品！");
                return 0;
            }

            return (validItems.Count);
        }

        #endregion

    }
}
