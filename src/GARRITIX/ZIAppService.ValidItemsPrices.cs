/*
 * Decides which items count as valid for purchasing, as a deferred query filter and as an
 * in-memory list filter, and builds a message that groups rejected item numbers by reason.
 * Validity means status "1", stock-managed or bundle item (item_stock or combine_sta "1"), and a
 * sale_flag other than "2" or "3". The two price methods only pick arguments out of their inputs
 * and forward them to shared price helpers. The two properties call a service on every read and
 * cache nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Application.GARRITIX;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Domain;
using System.Data;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService
    {
        public string branchzbName
        {
            get
            {
                // The branch code is fixed, so this always names the same branch; a new service
                // call is made on each access.
                var data = _branchSrv.GetBranchInfo("000001");
                return data.branch_name;
            }
        }
        public int PayValidDay
        {
            get
            {
                // Delegates to the purchase-order settings service on every read.
                return _poSetSrv.PayValidDay();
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
            // Each Where is chained onto the previous result, so the three conditions combine as
            // AND; nothing runs until the caller enumerates the query.
            queryItems = items.Where(e => e.status == "1");
            // 库存商品或者捆绑商品
            queryItems = queryItems.Where(e => e.item_stock == "1" || e.combine_sta == "1");
            // 有效商品
            queryItems = queryItems.Where(e => e.sale_flag != "2" && e.sale_flag != "3");

            return queryItems;
        }

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // This condition is the exact negation of the valid filter above, so every item falls
            // into exactly one of the two sets.
            IQueryable<InnerItemInfo> queryItems = items.Where(e => e.status != "1" || (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2" || e.sale_flag == "3");
            // Materializes the query here, so the database is hit once, before the message is
            // built.
            List<InnerItemInfo> invalidItems = queryItems.ToList();
            if (invalidItems.Count > 0)
            {
                string strNotAllow = string.Empty;
                string strHasStopBuy = string.Empty;
                string strHasUnset = string.Empty;
                string strStatus = string.Empty;
                msg = string.Empty;
                // The else-if order means each item is listed under only its first failing reason:
                // status, then stock/bundle, then sale_flag "3", then "2".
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

                // Sections always appear in this fixed order, whatever order the items came in.
                // Each string ends with a comma after its last item number, which Substring drops
                // before the full stop is added. Example: A has status "0" and B has sale_flag
                // "3", giving "<br>不允许采购：A。<br>已停购：B。".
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

            // Always returns true; callers learn about rejected items only through msg, which
            // stays empty when none are found.
            return true;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // 库存商品或者捆绑商品
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            return validItems;           
        }


        /// <summary>
        /// 采购直送供应商id需要用当前选中供应商
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, dynamic> queryParams, List<string> itemNos)
        {
            // Throws KeyNotFoundException if queryParams has no "supplyNo" entry, and an
            // InvalidCastException if the value is not a string.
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
            string defaultType = curBranchNo;
            // Passes curBranchNo as the default type and reorders the arguments for the overload,
            // which takes the item list first.
            List<PriceDTO> prices = GetSchemePrice(itemNos, toBranchNo, fromBranchNo, defaultType);

            return prices;
        }

    }
}
