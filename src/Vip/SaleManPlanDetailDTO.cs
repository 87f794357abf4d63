/*
 * A salesperson's plan row with sale_id, memo and min_sale. For each of eight measures it holds a
 * nullable decimal followed by two strings of the same name ending in _n and _o.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SaleManPlanDetailDTO
    {
        /// <summary>
        /// The decimal and its _n and _o strings are separate properties, and nothing here keeps
        /// them in step.
        /// </summary>
        public decimal? allsale_amt { get; set; }
        public string allsale_amt_n { get; set; }
        public string allsale_amt_o { get; set; }
        public decimal? allsale_qty { get; set; }
        public string allsale_qty_n { get; set; }
        public string allsale_qty_o { get; set; }
        public decimal? avg_price { get; set; }
        public string avg_price_n { get; set; }
        public string avg_price_o { get; set; }
        public string memo { get; set; }
        public decimal? min_sale { get; set; }
        public decimal? ret_qty { get; set; }
        public string ret_qty_n { get; set; }
        public string ret_qty_o { get; set; }
        public decimal? sale_amt { get; set; }
        public string sale_amt_n { get; set; }
        public string sale_amt_o { get; set; }
        public string sale_id { get; set; }
        public decimal? sale_qty { get; set; }
        public string sale_qty_n { get; set; }
        public string sale_qty_o { get; set; }
        public decimal? vip_qty { get; set; }
        public string vip_qty_n { get; set; }
        public string vip_qty_o { get; set; }
        public decimal? yf_qty { get; set; }
        public string yf_qty_n { get; set; }
        public string yf_qty_o { get; set; }
    }
}
