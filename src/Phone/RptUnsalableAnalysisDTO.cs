using EVMETOR.ESHOP5.Domain.Core.Attributes;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 滞销商品分析DTO
    /// </summary>
    [JsonCnName("滞销商品分析")]
    public class RptUnsalableAnalysisDTO:BasePhoneReportDTO
    {
        /// <summary>
        /// 门店名称
        /// </summary>
        [JsonCnName("门店名称")]
        public string branch_name { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [JsonCnName("商品名称")]
        public string item_name { get; set; }

        /// <summary>
        /// 门店库存
        /// </summary>
        [JsonCnName("门店库存")]
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 门店销量
        /// </summary>
        [JsonCnName("门店销量")]
        public decimal? sale_qty { get; set; }
    }
}
