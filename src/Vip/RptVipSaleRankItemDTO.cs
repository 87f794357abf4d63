using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Attributes;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员消费商品排行报表DTO
    /// </summary>
    public class RptVipSaleRankItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员卡类型
        /// </summary>
        [DesCnAttribute("会员卡类型")]
        public string type_name { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        [DesCnAttribute("商品编码")]
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        [DesCnAttribute("商品名称")]
        public string item_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        [DesCnAttribute("销售数量")]
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        [DesCnAttribute("销售金额")]
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        [DesCnAttribute("规格")]
        public string item_size { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        [DesCnAttribute("单位")]
        public string unit_no { get; set; }
    }
}
