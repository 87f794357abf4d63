/*
 * Carries one sales-flow row of the store item sales report as plain properties. The read-only
 * saleway_text property turns the single-letter sell_way code into display text; it has no setter
 * and is computed on every read.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 门店商品销售流水帐
    /// </summary>
    public class STRptQueryByDetailDTO : BaseReportDTO
    {
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public Nullable<DateTime> oper_date { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        /// <summary>
        /// Holds the code that saleway_text translates; STRptQueryBySumAppService splits its totals
        /// by the same A, B and C values.
        /// </summary>
        public string sell_way { get; set; }
        public Nullable<decimal> sale_qnty { get; set; }
        public Nullable<decimal> sale_money { get; set; }
        public Nullable<decimal> source_money { get; set; }
        public Nullable<decimal> zr_money { get; set; }
        public Nullable<decimal> sale_price { get; set; }
        public Nullable<decimal> source_price { get; set; }
        public Nullable<decimal> maf_add_price { get; set; }
        public Nullable<decimal> zkl { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public string maf_price_memo { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 使用卡号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 销售方式文本
        /// </summary>
        public string saleway_text
        {
            get
            {
                // Only "A", "B" and "C" get their own text. Null, empty, lowercase or any other
                // code falls through to 其他, so a new sell way shows as other until a branch for it
                // is added here.
                if (!string.IsNullOrEmpty(sell_way) && sell_way == "A")
                {
                    return "销售";
                }
                else if (sell_way == "B")
                {
                    return "退货";
                }
                else if (sell_way == "C")
                {
                    return "赠送";
                }
                else
                {
                    return "其他";
                }
            }
        }

    }

}
