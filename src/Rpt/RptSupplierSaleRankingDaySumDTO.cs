/*
 * Carries one row of the supplier sales ranking day-sum report, with supplier, sale way, quantity,
 * amount, cost, profit and rate columns.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Core;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierSaleRankingDaySumDTO : BaseReportDTO, IKBDTO
    {
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string sale_wayname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profitamt { get; set; }
        /// <summary>
        /// This is the profit-to-sales ratio. The query sets it to 0 when sales are zero.
        /// </summary>
        public decimal? avg_rate { get; set; }
        public decimal? kb_sale_amt { get; set; }
        public string oper_date { get; set; }
    }
}
