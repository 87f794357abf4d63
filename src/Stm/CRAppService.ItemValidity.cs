/*
 * Filters inventory-count items by validity and reports the rejected ones for the stock-check page
 * of CRAppService. An item is valid when it is stock-managed (item_stock "1") or its combine_sta
 * is "1" or "P", and its sale_flag is not "2". GetValidQueryableItems adds that rule to a query,
 * while GetInValidQueryableItems applies its negation and turns the matches into an HTML message.
 * The repeat-item setting is read through _crSetSrv, and detail sorting maps a few column names to
 * order-by expressions on t_im_check_detail.
 */
using System;
using System.Web;
using System.Data;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using Newtonsoft.Json;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 业务模块前端页面――存货盘点
    /// 日期：2016.01.20
    /// </summary>
    public partial class CRAppService
    {
        #region Query & Validation & Private




        /// <summary>
        /// 是否允许商品重复
        /// </summary>
        public bool CRRepeatItemAllowed
        {
            get
            {
                // The setting is fetched from the service on every access; nothing is cached here.
                return this._crSetSrv.CRRepeatItemAllowed();
            }
        }

        /// <summary>
        /// 获取有效的商品清单
        /// </summary>
        protected IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Both Where calls only compose the query without running it, so the caller decides
            // when and how it executes.
            items = items.Where(e => e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P");
            items = items.Where(e => e.sale_flag != "2");
            return items;
        }

        /// <summary>
        /// 获取无效的商品清单
        /// </summary>
        protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // This is the exact negation of the valid filter, so each item lands in exactly one of
            // the two methods.
            items = items.Where(e => (e.item_stock != "1" && e.combine_sta != "1" && e.combine_sta != "P") || e.sale_flag == "2");
            var ls = items.ToList();
            // With nothing invalid, msg is cleared; every path of this method returns true, so the
            // outcome is carried only in msg.
            if (ls.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            string item1 = string.Empty;
            string item2 = string.Empty;
            string item3 = string.Empty;
            string item4 = string.Empty;
            msg = string.Empty;
            foreach (var item in ls)
            {
                // The stock rule is checked first, so an item that fails both rules is listed only
                // under the stock heading, never under 已淘汰.
                if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
                {
                    if (string.IsNullOrWhiteSpace(item2))
                    {
                        item2 = "<br>不管理库存并且非捆绑商品：";
                    }
                    // Item numbers are HTML-encoded because msg embeds <br> markup; each gets a
                    // trailing comma. Example: items A and B produce "<br>不管理库存并且非捆绑商品：A,B,".
                    item2 += string.Format("{0},", HttpUtility.HtmlEncode(item.item_no));
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(item4))
                    {
                        item4 = "<br>已淘汰：";
                    }
                    item4 += string.Format("{0},", HttpUtility.HtmlEncode(item.item_no));
                }
            }

            if (!string.IsNullOrWhiteSpace(item1))
            {
                item1 = item1.Substring(0, item1.Length - 1);
                msg += item1 + "。";
            }

            if (!string.IsNullOrWhiteSpace(item2))
            {
                // This drops the final comma and closes the group with "。", turning the example
                // into "...：A,B。". The length is at least one because the header is set only when
                // an item is appended.
                item2 = item2.Substring(0, item2.Length - 1);
                msg += item2 + "。";
            }

            if (!string.IsNullOrWhiteSpace(item3))
            {
                item3 = item3.Substring(0, item3.Length - 1);
                msg += item3 + "。";
            }

            if (!string.IsNullOrWhiteSpace(item4))
            {
                item4 = item4.Substring(0, item4.Length - 1);
                msg += item4 + "。";
            }

            return true;
        }




        protected override Expression<Func<t_im_check_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Starts from the base expression, so any order name not matched below keeps the base
            // behaviour. Each case wraps its single column in an anonymous object to fit the
            // object result type.
            var orderby = base.CreateDetailOrderByExpression(order);

            switch (order)
            {
                case "item_no":
                    orderby = e => new { e.item_no };
                    break;
                case "real_qty":
                    orderby = e => new { e.real_qty };
                    break;
                case "sale_price":
                    orderby = e => new { e.sale_price };
                    break;
                case "memo":
                    orderby = e => new { e.memo };
                    break;
            }

            return orderby;
        }

        #endregion
    }
}
