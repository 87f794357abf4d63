/*
 * Holds one row of the salesperson-by-class deduction report; the properties follow the query's
 * column aliases, where sale_man is the salesperson id. profit_amt, profit_rate, cost_price and
 * pos_dct_amt appear only in the profit query variant, and the nullable decimals let absent values
 * stay null.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManPercentageLargeSumDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? dpfm_amt { get; set; }
        public decimal? rate { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_rate { get; set; }
        public decimal? send_qty { get; set; }
        public decimal? return_qty { get; set; }
        public decimal? deduct_qty { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? pos_dct_amt { get; set; }
        public decimal? deduct_amt { get; set; }
        public decimal? break_amt { get; set; }
    }
}
