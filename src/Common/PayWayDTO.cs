namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 付款方式传输对象
    /// </summary>
    public class PayWayDTO
    {
        /// <summary>
        /// 付款方式编码
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? rate { get; set; }

        /// <summary>
        /// 是否积分
        /// </summary>
        public string jf_flag { get; set; }

        /// <summary>
        /// 是否交款
        /// </summary>
        public string jk_flag { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string pay_memo { get; set; }
    }
}
