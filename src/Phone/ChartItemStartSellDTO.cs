using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 单品销售情况DTO
    /// </summary>
    public class ChartItemStartSellDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 单品码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 单品名
        /// </summary>
        public string item_name { get; set; }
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
            // This property has no setter, so it never takes the query's profit_rate. A missing or
            // zero amount gives 0; for example, 30 / 200 gives 0.15.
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
        public string no { get { return item_no; } }
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get { return item_name; } }
        /// <summary>
        /// 营业总额
        /// </summary>
        public decimal sumamt { get; set; }
    }
}
