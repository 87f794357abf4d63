/*
 * Row type for this report. Each property matches a query column alias by name: strings for codes
 * and names, and nullable decimals for quantities, prices and amounts, which left joins and nullif
 * can leave NULL.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptItemPayWayDetailDTO : Core.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        public string sell_way { get; set; }
        public string item_no { get; set; }    
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? source_price { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_amount { get; set; }
        public string pay_way { get; set; }
        public string pay_name { get; set; }
        public decimal? pay_amount { get; set; }
        /// <summary>
        /// NULL when the receipt amount is zero, as for gifts, and assign_amount is NULL in the
        /// same rows.
        /// </summary>
        public decimal? sale_money_rate { get; set; }
        public decimal? assign_amount { get; set; }
        public string supcust_no { get; set; }
        /// <summary>
        /// Holds '****' whenever the query masks supplier names.
        /// </summary>
        public string sup_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
    }
}
