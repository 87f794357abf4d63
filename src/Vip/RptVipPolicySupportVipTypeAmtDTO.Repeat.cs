/*
 * Report row type extending BaseReportDTO, holding string grouping columns plus nullable sale_qnty
 * and sale_money figures.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPolicySupportVipTypeAmtDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public string item_brandname { get; set; }
        /// <summary>
        /// Being nullable, a row can leave this value unset instead of showing zero.
        /// </summary>
        public decimal? sale_qnty { get; set; }
        public string unit_no { get; set; }
        public decimal? sale_money { get; set; }        
        public string main_supcust { get; set; }
    }
}
