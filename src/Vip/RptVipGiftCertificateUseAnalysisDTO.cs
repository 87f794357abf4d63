using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row per coupon type. type_flag holds the goods-limit label (general, single item,
    /// category or brand), not the issue type. Both percent fields are fractions with four decimal
    /// places, and they are 0 when the divisor is 0. A limit_goods value of 0 means unrestricted.
    /// </summary>
    public class RptVipGiftCertificateUseAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 优惠券编码
        /// </summary>
        public string cert_code { get; set; }
        /// <summary>
        /// 优惠券名称
        /// </summary>
        public string cert_memo { get; set; }
        /// <summary>
        /// 是否限制商品
        /// </summary>
        public string limit_goods { get; set; }
        /// <summary>
        /// 限制方式 I=单品，C=品类，B=品牌
        /// </summary>
        public string limit_goodstype { get; set; }
        /// <summary>
        /// 优惠券类型
        /// </summary>
        public string type_flag { get; set; }
        /// <summary>
        /// 发放数量
        /// </summary>
        public decimal send_num { get; set; }
        /// <summary>
        /// 使用数量
        /// </summary>
        public decimal use_num { get; set; }
        /// <summary>
        /// 优惠券使用率
        /// </summary>
        public decimal use_num_percent { get; set; }
        /// <summary>
        /// 优惠抵扣金额
        /// </summary>
        public decimal use_amt { get; set; }
        /// <summary>
        /// 优惠券使用消费总金额
        /// </summary>
        public decimal sale_amt { get; set; }
        /// <summary>
        /// 消费抵扣百分比
        /// </summary>
        public decimal use_amt_percent { get; set; }
        /// <summary>
        /// 店铺个数
        /// </summary>
        public decimal branch_num { get; set; }
        /// <summary>
        /// 领用人数
        /// </summary>
        public decimal send_cust_num { get; set; }
        /// <summary>
        /// 使用人数
        /// </summary>
        public decimal use_cust_num { get; set; }
        /// <summary>
        /// 领用未使用非会员人数
        /// </summary>
        public decimal notuse_vip_num { get; set; }

    }
}
