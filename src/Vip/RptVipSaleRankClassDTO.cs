using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Attributes;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员消费类别排行报表DTO
    /// </summary>
    public class RptVipSaleRankClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员卡类型
        /// </summary>
        [DesCnAttribute("会员卡类型")]
        public string type_name { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        [DesCnAttribute("商品类别")]
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类别名称
        /// </summary>
        [DesCnAttribute("商品类别名称")]
        public string item_clsname { get; set; }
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
    }
}
