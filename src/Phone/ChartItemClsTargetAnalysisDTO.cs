/*
 * Holds the summed sale_amt and target_amt returned by the item-class target query.
 */
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public class ChartItemClsTargetAnalysisDTO : BasePhoneReportDTO
    {
        public decimal? sale_amt { get; set; }
        public decimal? target_amt { get; set; }
    }
}
