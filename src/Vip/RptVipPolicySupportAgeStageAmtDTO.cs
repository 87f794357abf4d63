/*
 * A report row per age_range and brand name, with unit_no, sale_qnty, sale_money and main_supcust.
 * age_range is a string label, not a number.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPolicySupportAgeStageAmtDTO : BaseReportDTO
    {
        public string age_range { get; set; }
        public string item_brandname { get; set; }
        public string unit_no { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public string main_supcust { get; set; }
    }
}
