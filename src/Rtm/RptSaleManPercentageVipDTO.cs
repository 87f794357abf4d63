/*
 * Holds one row of the VIP salesman report, with property names matching the query's column names.
 * profit_amt and profit_rate get values only in profit mode, and outside it deduct_qty can be
 * null.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManPercentageVipDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }

        public string sale_man { get; set; }

        public string sale_name { get; set; }

        public decimal? sale_qty { get; set; }

        public decimal? sale_money { get; set; }

        public decimal? dpfm_amt { get; set; }

        public decimal? rate { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_rate { get; set; }

        public decimal? send_qty { get; set; }

        public decimal? return_qty { get; set; }
        public decimal? deduct_qty { get; set; }
    }
}
