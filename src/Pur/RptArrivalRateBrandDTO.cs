using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// One brand in the arrival-rate report: the approved purchase orders' ordered against received
    /// quantities and amounts of its items.
    /// </summary>
    public class RptArrivalRateBrandDTO : BaseReportDTO
    {
        public string item_brand { get; set; }
        public string brand_name { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? real_rat { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? unreal_qty { get; set; }
        public decimal? unreal_amt { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? plus_amt { get; set; }
    }
}
