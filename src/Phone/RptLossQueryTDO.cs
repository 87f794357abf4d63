/*
 * Row shape for the loss report; in per-branch mode item_no and item_name carry the branch number
 * and name beside the summed quantity and amount.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptLossQueryTDO : BasePhoneReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public string item_subno { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
    }
}
