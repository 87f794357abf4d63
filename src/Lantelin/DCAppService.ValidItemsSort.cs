/*
 * Narrows item queries to stock-managed or bundled, non-retired items, and builds an HTML message
 * naming the rejected ones. It also maps sort keys to order-by selectors for detail rows and
 * detail DTOs. Both selector methods start from the base class result and replace it only for the
 * keys they know.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.Domain.Lantelin.Contract;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {


        /// <summary>
        /// 允许盘点单中出现重复商品
        /// </summary>
        public bool DCRepeatItemAllowed
        {
            get { return _crSetSrv.DCRepeatItemAllowed(); }
        }

        /// <summary>
        /// Composes the filters without running the query. An item is kept when item_stock is "1"
        /// or combine_sta is "1" or "P", and sale_flag is not "2".
        /// </summary>
        protected IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            var items2 = items.Where(e => e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P");
            var items3 = items2.Where(e => e.sale_flag != "2");
            return items3;
        }
        
        protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Because && binds tighter than ||, this reads (not stock-managed and combine_sta not
            // "1") or sale_flag "2". Rows with combine_sta "P" can still be fetched here; the loop
            // below decides which group each row goes into.
            var params_qry = items.Where(e => e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2");
            var params_lst = params_qry.ToList();

            // When the query returns no rows, msg comes back empty and the caller has nothing to
            // show.
            if (params_lst.Count <= 0)
            {
                msg = string.Empty; //不需要提示的返回空
                return true;
            }

            string msgFMt1 = string.Empty;
            string msgFMt2 = string.Empty;
            string msgFMt3 = string.Empty;
            string msgFMt4 = string.Empty;
            msg = string.Empty;
            foreach (var item in params_lst)
            {
                // An item that matches both conditions is listed only under this first heading,
                // never under the sale_flag group.
                if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
                {
                    if (string.IsNullOrWhiteSpace(msgFMt2))
                    {
                        msgFMt2 = "<br>不管理库存并且非捆绑商品：";
                    }
                    // Item numbers are HTML-encoded because the message mixes them with <br>
                    // markup.
                    msgFMt2 += string.Format("{0},", WebUtility.HtmlEncode(item.item_no));
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(msgFMt4))
                    {
                        msgFMt4 = "<br>已淘汰：";
                    }
                    msgFMt4 += string.Format("{0},", WebUtility.HtmlEncode(item.item_no));
                }
            }
            if (!string.IsNullOrWhiteSpace(msgFMt1))
            {
                msgFMt1 = msgFMt1.Substring(0, msgFMt1.Length - 1);
                msg += msgFMt1 + "。";
            }
            // Drops the trailing comma and ends the group with a full stop. For example,
            // "…：A1,B2," becomes "…：A1,B2。".
            if (!string.IsNullOrWhiteSpace(msgFMt2))
            {
                msgFMt2 = msgFMt2.Substring(0, msgFMt2.Length - 1);
                msg += msgFMt2 + "。";
            }
            if (!string.IsNullOrWhiteSpace(msgFMt3))
            {
                msgFMt3 = msgFMt3.Substring(0, msgFMt3.Length - 1);
                msg += msgFMt3 + "。";
            }
            if (!string.IsNullOrWhiteSpace(msgFMt4))
            {
                msgFMt4 = msgFMt4.Substring(0, msgFMt4.Length - 1);
                msg += msgFMt4 + "。";
            }
            // The result is true in every case, so callers can only tell that items were rejected
            // by checking whether msg is empty.
            return true;
        }




        /// <summary>
        /// Any key not listed here keeps the base selector. The listed keys wrap a single column in
        /// an anonymous type so the expression can be used against t_im_check_detail queries.
        /// </summary>
        protected override Expression<Func<t_im_check_detail, object>> CreateDetailOrderByExpression(string order)
        {
            Expression<Func<t_im_check_detail, object>> expr = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "item_no":
                    expr = (e) => new { e.item_no }; break;
                case "real_qty":
                    expr = (e) => new { e.real_qty }; break;
                case "sale_price":
                    expr = (e) => new { e.sale_price }; break;
                case "memo":
                    expr = (e) => new { e.memo }; break;
            }
            return expr;
        }

        protected override Func<DCDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // This is an in-memory delegate over DTOs, so it can sort by fields such as item_name
            // and sale_total that the entity expression above does not cover.
            Func<DCDetailDTO, object> expr = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "item_no":
                    expr = (e) => e.item_no; break;
                case "item_subno":
                    expr = (e) => e.item_subno; break;
                case "item_name":
                    expr = (e) => e.item_name; break;
                case "unit_no":
                    expr = (e) => e.unit_no; break;
                case "item_size":
                    expr = (e) => e.item_size; break;
                case "real_qty":
                    expr = (e) => e.real_qty; break;
                case "sale_price":
                    expr = (e) => e.sale_price; break;
                case "sale_total":
                    expr = (e) => e.sale_total; break;
                case "memo":
                    expr = (e) => e.memo; break;
            }
            return expr;
        }
    }
}
