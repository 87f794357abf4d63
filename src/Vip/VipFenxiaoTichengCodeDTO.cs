namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// A single referral code; an unset push_amt reads as 0.
    /// </summary>
    public class VipFenxiaoTichengCodeDTO
    {
        /// <summary>
        /// 推送码
        /// </summary>
        public string code_no { get; set; }

        /// <summary>
        /// 码描述
        /// </summary>
        public string code_name { get; set; }

        /// <summary>
        /// 推送奖励
        /// </summary>
        public decimal push_amt { get; set; }
    }
}
