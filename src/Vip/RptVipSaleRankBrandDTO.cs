using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Core.Attributes;
using EVMETOR.ESHOP5.Common.Attributes;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员消费品牌排行报表DTO
    /// </summary>
    public class RptVipSaleRankBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员卡类型
        /// </summary>
        [DesCnAttribute("会员卡类型")]
        public string type_name { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        [DesCnAttribute("品牌")]
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        [DesCnAttribute("品牌名称")]
        public string item_brandname { get; set; }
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
        /// branch_name
        /// </summary>
        [DesCnAttribute("branch_name")]
        public string branch_name { get; set; }
    }
}
