/*
 * A report row per sold line. It holds the flow and branch, the item with its class, brand and
 * barcode, the source and sale prices, quantity and money, cost_amt and avg_amt, and the sell way,
 * operators, salesman and shift. It also holds the buying member's card and contact fields and the
 * name of the card issuer branch.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleItemDetailDTO : BaseReportDTO
    {
        public decimal? cost_amt { get; set; }
        public decimal? avg_amt { get; set; }
        /// <summary>
        /// flow_id is a nullable decimal, while flow_no beside it is a string.
        /// </summary>
        public decimal? flow_id { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? source_price { get; set; }
        public decimal? sale_price { get; set; }
        /// <summary>
        /// This property is spelled sale_qnty here but sale_qty in the brand, class and item-sum
        /// rows. Code that copies between those rows has to map the two names by hand.
        /// </summary>
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public string sell_way { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string sale_man { get; set; }
        public DateTime? oper_date { get; set; }
        public string shift_no { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public DateTime? birthday { get; set; }
        public string vip_add { get; set; }
        public string vip_tel { get; set; }
        public string mobile { get; set; }
        public string oper_name1 { get; set; }
        public string item_barcode { get; set; }
        /// <summary>
        /// produce_date and valid_date are strings, unlike oper_date and oper_dtdate, which are
        /// DateTime?.
        /// </summary>
        public string produce_date { get; set; }
        public string valid_date { get; set; }
        public DateTime? oper_dtdate { get; set; }
        public string card_issuer_branch_name { get; set; }
        public string sale_name { get; set; }
    }
}
