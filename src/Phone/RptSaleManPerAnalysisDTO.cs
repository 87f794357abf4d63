/*
 * Holds one salesperson row: branch, name, net sales, deduction-plus-profit total and
 * deduction-to-sales rate.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleManPerAnalysisDTO : BasePhoneReportDTO
    {

        public string branch_name { get; set; }

        public string sale_name { get; set; }

        public decimal? sale_money { get; set; }

        public decimal? dpfm_amt { get; set; }

        public decimal? rate { get; set; }


    }
}
