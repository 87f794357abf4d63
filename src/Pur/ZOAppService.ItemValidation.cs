/*
 * Supplies the purchase-order rules for item validation: settings are read from _poSetSrv, and
 * overrides decide which items may be bought. Most checks share one rule set: status must be "1",
 * item_stock or combine_sta must be "1", and sale_flag must be neither "2" nor "3".
 * GetValidQueryableItems and GetInValidQueryableItems split a query into passing and failing
 * items, and the failing items become a grouped message. ValidateItems and CheckItemIsValid test
 * looked-up items and report the first rule broken. GetValidItems and the multi-item path of
 * ValidateItems use different filters.
 */
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService
    {

        #region 参数相关

        /// <summary>
        /// 采购订单有效期天数
        /// </summary>
        public int POValidDay
        {
            get
            {
                // Not cached: every read calls the settings service, so a changed setting is seen
                // on the next access; the other properties here behave the same way.
                return _poSetSrv.POValidDay();
            }
        }

        /// <summary>
        /// 使用主供应商
        /// </summary>
        public bool UseMainSupply
        {
            get
            {
                return _poSetSrv.UseMainSupply();
            }
        }

        /// <summary>
        /// 进货价大于成本价，是否提示
        /// </summary>
        public bool PromptInPriceLargerCost
        {
            get { return _poSetSrv.PromptInPriceLargerCost(); }
        }

        /// <summary>
        /// 进货价大于进价，是否提示
        /// </summary>
        public bool PromptInPriceLargerInfoIn
        {
            get { return _poSetSrv.PromptInPriceLargerInfoIn(); }
        }

        /// <summary>
        /// 取系统最新进价
        /// </summary>
        public bool AutoCalcPrice
        {
            get { return _poSetSrv.AutoCalcPrice(); }
        }

        /// <summary>
        /// 允许添加商品时忽略批次
        /// </summary>
        public bool IgnoreItemBatch
        {
            get { return _poSetSrv.IgnoreItemBatch(); }
        }
        #endregion

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // The filter stays on the IQueryable, so it composes with any further operators before
            // the query is enumerated.
            items = items.Where(e => e.status == "1" && (e.item_stock == "1" || e.combine_sta == "1") && e.sale_flag != "2" && e.sale_flag != "3");
            return items;
        }

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // This is the exact negation of the predicate in GetValidQueryableItems, so each item
            // passes exactly one of the two filters.
            items = items.Where(e => e.status != "1" || (e.item_stock != "1" && e.combine_sta != "1") || (e.sale_flag == "2" || e.sale_flag == "3"));
            // ToList runs the query once; the loop and the count below work on that snapshot.
            var list = items.ToList();
            if (list.Count <= 0)
            {
                msg = string.Empty;
            }
            else
            {
                string st = string.Empty, ifStock = string.Empty, saleFlag = string.Empty, saleFlag2 = string.Empty;
                msg = string.Empty;
                // Each failing item is listed under only the first rule it breaks, in the order
                // status, stock or bundle, sale_flag "3", sale_flag "2"; for example, an item with
                // status "0" and sale_flag "3" appears only in the status group.
                foreach (var pp in list)
                {
                    if (pp.status != "1")
                    {
                        if (string.IsNullOrWhiteSpace(st))
                        {
                            st = "<br>不允许采购：";
                        }
                        st += string.Format("{0},", pp.item_no);
                    }
                    else if (pp.item_stock != "1" && pp.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(ifStock))
                        {
                            ifStock = "<br>不管理库存并且非捆绑商品：";
                        }
                        ifStock += string.Format("{0},", pp.item_no);
                    }
                    else if (pp.sale_flag == "3")
                    {
                        if (string.IsNullOrWhiteSpace(saleFlag))
                        {
                            saleFlag = "<br>已停购：";
                        }
                        saleFlag += string.Format("{0},", pp.item_no);
                    }
                    else if (pp.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(saleFlag2))
                        {
                            saleFlag2 = "<br>已淘汰：";
                        }
                        saleFlag2 += string.Format("{0},", pp.item_no);
                    }
                }

                // Each group ends with a comma, which Substring drops before "。" is added, e.g.
                // "<br>不允许采购：A,B," becomes "<br>不允许采购：A,B。".
                if (!string.IsNullOrWhiteSpace(st))
                {
                    st = st.Substring(0, st.Length - 1);
                    msg += st + "。";
                }

                if (!string.IsNullOrWhiteSpace(ifStock))
                {
                    ifStock = ifStock.Substring(0, ifStock.Length - 1);
                    msg += ifStock + "。";
                }

                if (!string.IsNullOrWhiteSpace(saleFlag))
                {
                    saleFlag = saleFlag.Substring(0, saleFlag.Length - 1);
                    msg += saleFlag + "。";
                }
                if (!string.IsNullOrWhiteSpace(saleFlag2))
                {
                    saleFlag2 = saleFlag2.Substring(0, saleFlag2.Length - 1);
                    msg += saleFlag2 + "。";
                }
            }
            // Returns true whether or not any item failed; only msg, which is empty when none
            // failed, carries the outcome.
            return true;
        }


        /// <summary>
        /// Returns the number of usable items in validItems, or 0 with msg set; validItems is an
        /// empty list on every early return.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            // A null list is treated like an empty one, so itemNo is reported as missing or
            // invalid.
            var inItem = items ?? new List<InnerItemInfo>();
            if (inItem.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // Detailed reasons are given only for a single match; with several matches, items are
            // filtered quietly at the next step.
            if (inItem.Count == 1)
            {
                var item = inItem.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                else if (item.sale_flag == "3")
                {
                    msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", itemNo);
                    return 0;
                }
                else if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }

            // Unlike the single-item checks, this filter does not test status, and it also admits
            // items whose combine_sta is "P".
            validItems = inItem.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && ((e.item_stock == "1" || e.combine_sta == "1") || e.combine_sta == "P")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            // On success msg is left as the caller passed it.
            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Because item_stock must equal "1", the bracketed alternative adds nothing, and a
            // bundle item with any other item_stock is dropped; status is not tested.
            var validItems =
                   items
                   .Where(e => e.sale_flag != "2" && e.sale_flag != "3"
                        && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1"))
                  .ToList();
            return validItems;
        }

        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Applies the same rule order as the single-item branch of ValidateItems, so the first
            // broken rule decides the message; when all rules pass, it returns true and leaves msg
            // unchanged.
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
            else if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
    }
}
