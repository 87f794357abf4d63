using System.Web;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 门店会员消费占比-实体
    /// </summary>
    public class RptVipConsumeAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 会员人数-总体
        /// </summary>
        public decimal sum_vipnum { get; set; }

        /// <summary>
        /// 会员人数-销售
        /// </summary>
        public decimal sale_vipnum { get; set; }

        /// <summary>
        /// 占比
        /// </summary>
        public decimal sale_share { get; set; }

        /// <summary>
        /// 销售金额-总体
        /// </summary>
        public decimal sum_saleamt { get; set; }

        /// <summary>
        /// 销售金额-会员
        /// </summary>
        public decimal vip_saleamt { get; set; }

        /// <summary>
        /// 占比
        /// </summary>
        public decimal vip_saleamt_share { get; set; }

        /// <summary>
        /// 销售数量-总体
        /// </summary>
        public decimal sum_salenum { get; set; }

        /// <summary>
        /// 销售数量-会员
        /// </summary>
        public decimal vip_salenum { get; set; }

        /// <summary>
        /// 占比
        /// </summary>
        public decimal vip_salenum_share { get; set; }

        /// <summary>
        /// 总小票数
        /// </summary>
        public decimal sum_tradnum { get; set; }

        /// <summary>
        /// 总会员小票数
        /// </summary>
        public decimal vip_tradnum { get; set; }

        /// <summary>
        /// 客单价占比
        /// </summary>
        public decimal vip_tradnum_share { get; set; }

        /// <summary>
        /// 总体客单价
        /// </summary>
        public decimal? sum_sheetprice { get; set; }

        /// <summary>
        /// 会员销售客单价
        /// </summary>
        public decimal? vip_sheetprice { get; set; }

        /// <summary>
        /// 价差倍率
        /// </summary>
        public decimal? price_stretch_rate { get; set; }

        /// <summary>
        /// 本店会员消费
        /// </summary>
        public decimal? branch_vipqty { get; set; }
    }
}
