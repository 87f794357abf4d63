/*
 * Narrows item queries for this service and reports items that are left out, alongside three flags
 * read from _apSetSrv. GetValidQueryableItems only adds filters to an IQueryable, so nothing runs
 * until the caller enumerates it. GetInValidQueryableItems runs its query at once and turns the
 * matching items into a text message. Each group of item numbers in that message starts with a
 * <br> tag and ends with "。".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class APAppService
    {



        /// <summary>
        /// Each of these three properties calls _apSetSrv on every read, so its value is never
        /// cached here.
        /// </summary>
        public bool TransApprArea
        {
            get
            {
                return _apSetSrv.TransApprArea();
            }
        }
        public bool TransApprHQ
        {
            get
            {
                return _apSetSrv.TransApprHQ();
            }
        }

        public bool OnlyShowAreaBranch
        {
            get
            {
                return _apSetSrv.OnlyShowAreaBranch();
            }
        }

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // The filter is only composed here; it runs when the caller enumerates the result.
            items = items.Where(e => e.sale_flag != InnerItemInfo.SaleFlag_deleted);//停止进货商品过滤

            // Drops an item when it is a component (c.item_no) in t_bd_item_combsplit of some item
            // whose combine_sta is "4". The Any() subquery keeps this translatable to SQL instead
            // of loading rows into memory.
            items = items.Where(e => !(from i in Repository.t_bd_item_info
                                       join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                       where i.combine_sta == "4" && c.item_no == e.item_no
                                       select i.item_no).Any());
            return items;
        }
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Selects items that have item_stock other than "1" and combine_sta other than "1" and
            // "P", or that are marked deleted. ToList runs the query immediately.
            List<InnerItemInfo> itemsLst = items.Where(e => (e.item_stock != "1" && e.combine_sta != "1" && e.combine_sta != "P") || e.sale_flag == InnerItemInfo.SaleFlag_deleted).ToList();
            // Returns true with an empty msg when nothing matched.
            if (itemsLst.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            string strPerformComboNo = string.Empty;
            string strNoStockno = string.Empty;
            string strSplitno = string.Empty;
            string strDeletedNo = string.Empty;
            msg = string.Empty;
            foreach (var item in itemsLst)
            {
                // An item that both lacks item_stock "1" and is deleted is listed only under the
                // first heading, because of the else.
                if (item.item_stock != "1")
                {
                    if (string.IsNullOrWhiteSpace(strNoStockno))
                    {
                        strNoStockno = "<br>不管理库存：";
                    }
                    strNoStockno += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == InnerItemInfo.SaleFlag_deleted)
                {
                    if (string.IsNullOrWhiteSpace(strDeletedNo))
                    {
                        strDeletedNo = "<br>已淘汰：";
                    }
                    strDeletedNo += string.Format("{0},", item.item_no);
                }
            }
            if (!string.IsNullOrWhiteSpace(strPerformComboNo))
            {
                // Cuts the trailing comma before adding "。". For example, A with item_stock "0"
                // and B with item_stock "1" and deleted give "<br>不管理库存：A。<br>已淘汰：B。".
                strPerformComboNo = strPerformComboNo.Substring(0, strPerformComboNo.Length - 1);
                msg += strPerformComboNo + "。";
            }
            if (!string.IsNullOrWhiteSpace(strNoStockno))
            {
                strNoStockno = strNoStockno.Substring(0, strNoStockno.Length - 1);
                msg += strNoStockno + "。";
            }
            if (!string.IsNullOrWhiteSpace(strSplitno))
            {
                strSplitno = strSplitno.Substring(0, strSplitno.Length - 1);
                msg += strSplitno + "。";
            }
            if (!string.IsNullOrWhiteSpace(strDeletedNo))
            {
                strDeletedNo = strDeletedNo.Substring(0, strDeletedNo.Length - 1);
                msg += strDeletedNo + "。";
            }
            // Returns true on both paths, so the caller learns about the excluded items only
            // through msg.
            return true;
        }
    }
}
