/*
 * Carries one list row. The service fills Pay_way with the joined payment name, pay_way_code with
 * the raw code, and ret_amount_flag with the "是"/"否" display text instead of the raw flag.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vas
{
    /// <summary>
    /// 运营类型列表展示
    /// </summary>
    public class VASProjectListDTO : BaseEntityDTO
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
        /// <summary>
        /// 支付方式号
        /// </summary>
        public string pay_way_code { get; set; }
    }


}
