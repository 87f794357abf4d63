using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 品牌销售情况DTO
    /// </summary>
    public class ChartBrandStartSellDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 品牌码
        /// </summary>
        public string brand_no { get; set; }
        /// <summary>
        /// 品牌名
        /// </summary>
        public string brand_name { get; set; }
        /// <summary>
        /// 营业额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate
        {
            // This property has no setter, so it never takes the query's profit_rate. It is
            // recomputed here. A missing or zero amount gives 0; for example, 30 / 200 gives 0.15.
            get
            {
                if (!sale_amt.HasValue || sale_amt.Value == 0)
                    return 0;
                if (!profit_amt.HasValue || profit_amt.Value == 0)
                    return 0;
                return profit_amt.Value / sale_amt.Value;
            }
        }
        /// <summary>
        /// 编码
        /// </summary>
        public string no { get { return brand_no; } }
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get { return brand_name; } }
        /// <summary>
        /// 营业总额
        /// </summary>
        public decimal sumamt { get; set; }
    }
}
