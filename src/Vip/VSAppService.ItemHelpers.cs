/*
 * Helpers for VSAppService that filter and resolve items. CreateBaseWhereExpr returns a list
 * holding one filter that keeps items whose sale_flag is neither "1" nor "2". GetItemNoTypeDesc
 * turns a string of type codes into a comma-joined list of labels. GetFirstItem finds an item by
 * code, checking several item fields in priority order. The helpers keep no shared state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using EVMETOR.ESHOP5.Common;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VSAppService
    {
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> exprs = new List<Expression<Func<InnerItemInfo, bool>>>();

            Expression<Func<InnerItemInfo, bool>> expr;
            // Items whose sale_flag is null or any value other than "1" and "2" pass this filter.
            expr = t => t.sale_flag != "1" && t.sale_flag != "2";

            exprs.Add(expr);
            return exprs;
        }
        /// <summary>
        /// 获取可售类别显示
        /// </summary>
        public string GetItemNoTypeDesc(string itemNoTypes)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(itemNoTypes))
            {
                // Each code is tested with Contains, so input order and repeats don't matter: "30"
                // and "033" both give the label for 0 followed by the label for 3, in the fixed
                // order below.
                if (itemNoTypes.Contains("0"))
                    sb.Append("普通商品,");
                if (itemNoTypes.Contains("1"))
                    sb.Append("捆绑商品,");
                if (itemNoTypes.Contains("2"))
                    sb.Append("制单拆分,");
                if (itemNoTypes.Contains("3"))
                    sb.Append("制单组合,");
                if (itemNoTypes.Contains("4"))
                    sb.Append("自动转货,");
                if (itemNoTypes.Contains("A"))
                    sb.Append("混售商品,");
            }
            // Drops the trailing comma left by the last label; null, empty or unrecognised input
            // returns an empty string.
            if (sb.Length > 0)
                return sb.ToString().TrimEnd(',');
            return sb.ToString();
        }
        protected virtual InnerItemInfo GetFirstItem(string itemNo, List<InnerItemInfo> items)
        {
            InnerItemInfo result;
            // Fields are tried in turn: item_no, item_subno, item_supcust, item_rem, then
            // item_barcode, each compared after trimming both sides. An earlier field wins, so if
            // the code equals one item's barcode and another's item_no, the second item is
            // returned.
            result = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (result != null)
                return result;
            result = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (result != null)
                return result;
            result = items.FirstOrDefault(p => p.item_supcust != null && p.item_supcust.Trim() == itemNo.Trim());
            if (result != null)
                return result;
            result = items.FirstOrDefault(p => p.item_rem != null && p.item_rem.Trim() == itemNo.Trim());
            if (result != null)
                return result;
            result = items.FirstOrDefault(p => p.item_barcode != null && p.item_barcode.Trim() == itemNo.Trim());
            if (result != null)
                return result;
            // Reached when no item matches on any of the five fields, including when the list is
            // empty.
            return null;
        }

        private class TempCS
        {
            public string comb_item_no { get; set; }
            public string item_no { get; set; }
            public string stock_type { get; set; }
            public string product_area { get; set; }
            public string main_supcust { get; set; }
            public decimal? valid_days { get; set; }
            public short? not_sale_days { get; set; }
            public decimal? avg_cost { get; set; }
            public string sale_flag { get; set; }
        }
    }
}
