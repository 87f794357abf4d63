/*
 * Flags order items whose sale status makes them unsaleable or changes them, and reports them in
 * one message. The query first gathers the member items of combination items with combine_sta "4".
 * It then keeps the incoming items that have sale_flag "2" or "3" or appear among those members.
 * Matches are grouped into comma-separated lists, each starting with an HTML break. The method
 * returns true in every path, so the result is carried only by msg.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

using System.Linq.Expressions;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Data.Entity;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {
        /// <summary>
        /// 商品销售状态组合校验
        /// </summary>
        /// <param name="items">订单商品集合</param>
        /// <param name="msg">校验消息</param>
        /// <returns></returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            var querableItemList = items;
            //=====================商品组合商品对应关系
            List<string> itemList = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new
            {
                i = i,
                c = c
            }).Where(h => h.i.combine_sta == "4").Select(h => h.c.item_no).ToList();

            // An item matching more than one condition is reported once, under the first branch of
            // the loop below that it matches: flag "2", then "3", then member.
            var details = querableItemList.Where(e => e.sale_flag == "2" || e.sale_flag == "3" || itemList.Contains(e.item_no));  //库存中已淘汰的商品 库存中停购商品 成员商品

            var resultDetails = details.ToList();

            // With no matches msg is cleared, so the caller sees an empty message.
            if (!(resultDetails.Count > 0))
            {
                msg = string.Empty;
                return true;
            }

            string zhongChan = string.Empty;  //自动转换的成分商品
            string tingGou = string.Empty;  //已停购商品
            string taoTai = string.Empty;  //已淘汰商品
            string actual = string.Empty;
            msg = string.Empty;
            // Each group gets its label only with its first item, and a repeated item number is
            // listed again.
            foreach (var p in resultDetails)
            {
                if (p.sale_flag == "2")  //已淘汰商品
                {
                    if (string.IsNullOrWhiteSpace(taoTai))
                    {
                        taoTai = "<br>已淘汰：";
                    }

                    taoTai += string.Format("{0},", p.item_no);
                }
                else if (p.sale_flag == "3") //已停购商品
                {
                    if (string.IsNullOrWhiteSpace(tingGou))
                    {
                        tingGou = "<br>已停购：";
                    }

                    tingGou += string.Format("{0},", p.item_no);
                }
                else //成员商品
                {
                    if (string.IsNullOrWhiteSpace(zhongChan))
                    {
                        zhongChan = "<br>自动转换的成分商品：";
                    }

                    zhongChan += string.Format("{0},", p.item_no);
                }
            }

            if (!string.IsNullOrWhiteSpace(actual))
            {
                actual = actual.Substring(0, actual.Length - 1);
                msg = msg + actual + "。";
            }
            // Groups are appended as members, stopped, then eliminated; e.g. A (flag "2"), B (flag
            // "3") and C (member) give "<br>自动转换的成分商品：C。<br>已停购：B。<br>已淘汰：A。".
            if (!string.IsNullOrWhiteSpace(zhongChan)) //成分商品
            {
                zhongChan = zhongChan.Substring(0, zhongChan.Length - 1); //除去最后的逗号
                msg = msg + zhongChan + "。";
            }
            if (!string.IsNullOrWhiteSpace(tingGou)) //停买
            {
                tingGou = tingGou.Substring(0, tingGou.Length - 1);
                msg = msg + tingGou + "。";
            }
            if (!string.IsNullOrWhiteSpace(taoTai))  //淘汰
            {
                taoTai = taoTai.Substring(0, taoTai.Length - 1);
                msg = msg + taoTai + "。";
            }
            return true;
        }
    }
}
