/*
 * Carries one card's row for batch recharging. It holds the card identity, holder name, branch and
 * point state, alongside the recharge, pay, remaining and bonus amounts and points. The amounts
 * are nullable decimals, so a value that was never given stays apart from zero.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class ValueCardBatchRechargeDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string card_type { get; set; }
        public string vip_name { get; set; }
        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal? recharge_amt { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal? pay_amt { get; set; }
        /// <summary>
        /// 剩余金额
        /// </summary>
        public decimal? remain_amt { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }
        /// <summary>
        /// 赠送积分
        /// </summary>
        public decimal? send_acc { get; set; }
        public string memo { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string acc_flag { get; set; }
        /// <summary>
        /// Nullable like the amounts above, so a card with no known point balance reads as null
        /// rather than 0.
        /// </summary>
        public decimal? now_acc_num { get; set; }
        /// <summary>
        /// A non-nullable int, so it reads 0 when never set.
        /// </summary>
        public int send_cnt { get; set; }
        public string sale_id { get; set; }//销售员代码
    }
}
