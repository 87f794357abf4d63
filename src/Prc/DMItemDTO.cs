using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// IEMP6商品档案维护DTO
    /// </summary>
    public class DMItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 促销价格
        /// </summary>
        public decimal spec_saleprice { get; set; }

        /// <summary>
        /// 特价限量
        /// </summary>
        public decimal limit_qty { get; set; }

        /// <summary>
        /// 是否出现在进销存费用率
        /// </summary>
        public string rate_flag { get; set; }

        /// <summary>
        /// 占销售成本百分比
        /// </summary>
        public decimal sup_rate { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal? old_price { get; set; }

        /// <summary>
        /// 进货价
        /// </summary>
        public decimal? in_price { get; set; }



    }


}
