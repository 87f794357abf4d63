using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Entity.Basic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Logistics;
using EVMETOR.ESHOP5.Infrastructure.Core.Repo;
using EVMETOR.ESHOP5.Application.Basic;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Common.Dictionay;
using EVMETOR.ESHOP5.Application.GARRITIX;
using EVMETOR.ESHOP5.Domain.Logistics.Contract;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Domain.Common.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Basic.BranchRegion;
using System.Data;
using EVMETOR.ESHOP5.Entity.Invoice;
using EVMETOR.ESHOP5.Common.Helper;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService : PurchaseBusinessAppService<ZIMasterDTO, ZIDetailDTO, ZIOrderDTO, ZIItemDTO, t_zm_sheet_master, t_zm_sheet_detail>
    {
        private void getItemsEx(ref ZIItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, DistinctInnerItemInfo firstItem)
        {
            if (isProCodeOpen)
            {
                // A failure to load the custom attributes does not stop the item from being built.
                // The error is appended to msg with a ";" separator, so msg gains a leading ";"
                // when it was empty.
                try
                {
                    CompleteProCodeName(firstItem);
                }
                catch (Exception ex)
                {
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }

            // Any itemDTO passed in is discarded and replaced by a fresh conversion of firstItem.
            itemDTO = Convert2ItemDTO(firstItem);
            // 秤重商品
            if (bFreshItem && bFreshWgt)
                itemDTO.real_qty = decFreshQty;
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
        }
        public string branchzbName
        {
            get
            {
                // The name of branch "000001" is read from the branch service on every get, and
                // nothing is cached.
                BranchDTO data = _branchSrv.GetBranchInfo("000001");
                return data.branch_name;
            }
        }
        /// <summary>
        /// Each setting below calls _poSetSrv on every read and nothing is cached here. Read a
        /// setting once into a local when it is needed inside a loop.
        /// </summary>
        public int PayValidDay
        {
            get
            {
                return _poSetSrv.PayValidDay();
            }
        }
        public bool UseMainSupply
        {
            get
            {
                return _poSetSrv.UseMainSupply();
            }
        }
        public bool PromptInPriceLargerCost
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerCost();
            }
        }
        public bool PromptInPriceLargerInfoIn
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerInfoIn();
            }
        }
        public bool MustOrder
        {
            get
            {
                return _poSetSrv.MustOrder();
            }
        }
        public bool PromptPayAfterApprove
        {
            get
            {
                return _poSetSrv.PromptPayAfterApprove();
            }
        }

        public bool AutoCalcPrice
        {
            get
            {
                return _poSetSrv.AutoCalcPrice();
            }
        }
        public bool PiZero
        {
            get
            {
                return _poSetSrv.PiZero();
            }
        }

        public bool PiUpdateInPrice
        {
            get
            {
                return _poSetSrv.PiUpdateInPrice();
            }
        }
        public bool PiUpdateSupply
        {
            get
            {
                return _poSetSrv.PiUpdateSupply();
            }
        }
        public bool InOnlyOne
        {
            get
            {
                return _poSetSrv.InOnlyOne();
            } 
        }
        public bool PiQtyLimitByOrder
        {
            get
            {
                return _poSetSrv.PiQtyLimitByOrder();
            } 
        }

        public bool BranchInOutByCenter
        {
            get
            {
                return _poSetSrv.BranchInOutByCenter();
            }
        }

        public string PosPrintLeftPad
        {
            get
            {
                return _poSetSrv.PosPrintLeftPad();
            }
        }

        public bool OverNotIn
        {
            get
            {
                return _poSetSrv.OverNotIn();
            }
            
        }
        public bool IgnoreItemBatch
        {
            get
            {
                return _poSetSrv.IgnoreItemBatch();
            }
        }
        /// <summary>
        /// 商品查询
        /// 1、排除已淘汰（sale_flag<>2）
        /// 2、排除已停购（sale_flag<>3）
        /// 3、仅保留状态为启用的（[status]=1）
        /// 4、仅保留库存商品或捆绑商品（item_stock=1 或 combine_sta=1）
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            IQueryable<InnerItemInfo> queryItems = items;
            // Each Where adds to the same IQueryable, so all three conditions reach the database
            // as one query. Nothing runs until the caller enumerates the result.
            queryItems = items.Where(e => e.status == "1");
            // 库存商品或者捆绑商品
            queryItems = queryItems.Where(e => e.item_stock == "1" || e.combine_sta == "1");
            // 有效商品
            queryItems = queryItems.Where(e => e.sale_flag != "2" && e.sale_flag != "3");

            return queryItems;
        }

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            IQueryable<InnerItemInfo> queryItems = items.Where(e => e.status != "1" || (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2" || e.sale_flag == "3");
            // The filter is the negation of the one in GetValidQueryableItems, so it is translated
            // to the store query and only rejected rows are loaded.
            List<InnerItemInfo> invalidItems = queryItems.ToList();
            if (invalidItems.Count > 0)
            {
                string strNotAllow = string.Empty;
                string strHasStopBuy = string.Empty;
                string strHasUnset = string.Empty;
                string strStatus = string.Empty;
                msg = string.Empty;
                // Each item lands in exactly one group, checked in the same order as
                // CheckItemIsValid: status first, then stock or bundle, then sale_flag 3, then 2.
                // An item failing several rules is reported only under the first.
                foreach (InnerItemInfo itemInfo in invalidItems)
                {
                    if (itemInfo.status != "1")
                    {
                        if (string.IsNullOrWhiteSpace(strNotAllow))
                        {
                            strNotAllow = "<br>不允许采购：";
                        }
                        strNotAllow += string.Format("{0},", itemInfo.item_no);
                    }
                    else if (itemInfo.item_stock != "1" && itemInfo.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(strHasStopBuy))
                        {
                            strHasStopBuy = "<br>不管理库存并且非捆绑商品：";
                        }
                        strHasStopBuy += string.Format("{0},", itemInfo.item_no);
                    }
                    else if (itemInfo.sale_flag == "3")
                    {
                        if (string.IsNullOrWhiteSpace(strHasUnset))
                        {
                            strHasUnset = "<br>已停购：";
                        }
                        strHasUnset += string.Format("{0},", itemInfo.item_no);
                    }
                    else if (itemInfo.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(strStatus))
                        {
                            strStatus = "<br>已淘汰：";
                        }
                        strStatus += string.Format("{0},", itemInfo.item_no);
                    }
                }

                // Each group ends with a comma, which is cut before the full stop is added. For
                // example, "<br>已停购：A,B," becomes "<br>已停购：A,B。". Groups are always appended in
                // this fixed order.
                if (!string.IsNullOrWhiteSpace(strNotAllow))
                {
                    strNotAllow = strNotAllow.Substring(0, strNotAllow.Length - 1);
                    msg += strNotAllow + "。";
                }

                if (!string.IsNullOrWhiteSpace(strHasStopBuy))
                {
                    strHasStopBuy = strHasStopBuy.Substring(0, strHasStopBuy.Length - 1);
                    msg += strHasStopBuy + "。";
                }

                if (!string.IsNullOrWhiteSpace(strHasUnset))
                {
                    strHasUnset = strHasUnset.Substring(0, strHasUnset.Length - 1);
                    msg += strHasUnset + "。";
                }

                if (!string.IsNullOrWhiteSpace(strStatus))
                {
                    strStatus = strStatus.Substring(0, strStatus.Length - 1);
                    msg += strStatus + "。";
                }
            }
            else
            {
                msg = string.Empty;
            }

            // The result is always true. Callers learn about rejected items only from msg, which
            // is empty when none were found.
            return true;
        }

        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> txnItems = items ?? new List<InnerItemInfo>();
            if (txnItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或者无效！", itemNo);
                return 0;
            }

            // The specific reasons are reported only when one item matches. For several matches,
            // only the filter below applies, and the generic message is used if nothing remains.
            if (txnItems.Count == 1)
            {
                InnerItemInfo temp = txnItems.First();
                if (temp.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }

                if (temp.item_stock != "1" && temp.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }

                if (temp.sale_flag == "3")
                {
                    msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", itemNo);
                    return 0;
                }

                if (temp.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }

            // Returns the number of usable items, or 0 with msg set. validItems is never null,
            // even on failure.
            validItems = txnItems.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // 库存商品或者捆绑商品
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            return validItems;           
        }

        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The first failing rule wins and sets msg. The order matches ValidateItems, so both
            // give the same message for the same item.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }

            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }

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

        /// <summary>
        /// 采购直送供应商id需要用当前选中供应商
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, dynamic> queryParams, List<string> itemNos)
        {
            // queryParams must contain "supplyNo". The dictionary indexer throws
            // KeyNotFoundException when the key is absent.
            string supplyNo = (string)queryParams["supplyNo"];
            List<PriceDTO> prices = GetValidPrice(branchNo, supplyNo, itemNos);

            return prices;
        }

        /// <summary>
        /// 将供应商替换为供方门店采购价
        /// </summary>
        /// <param name="fromBranchNo">供方门店</param>
        /// <param name="toBranchNo">需方门店</param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, string curBranchNo, List<string> itemNos)
        {
            // The current branch is passed as the default type. Note that the inner overload takes
            // itemNos first, then toBranchNo and fromBranchNo, so keep the argument order when
            // editing.
            string defaultType = curBranchNo;
            List<PriceDTO> prices = GetSchemePrice(itemNos, toBranchNo, fromBranchNo, defaultType);

            return prices;
        }

    }
}
