/*
 * Carries one payment detail item for the detail and edit forms. Pay_way holds the raw payment-way
 * code and ret_amount_flag the raw flag, so the service copies both to and from the entity
 * unchanged.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vas
{
    /// <summary>
    /// 运营类型详细信息
    /// </summary>
    public class VASProjectDTO : BaseEntityDTO
    {
        public string Trans_no { get; set; }

        public string Trans_name { get; set; }

        public decimal? Df_Price { get; set; }

        public string ret_amount_flag { get; set; }

        public string memo { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string Pay_way { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public decimal? num1 { get; set; }
        /// <summary>
        /// 单位内容
        /// </summary>
        public string other1 { get; set; }
    }
}
