/*
 * Carries one member card's details for batch recharge selection: id, holder name, card number,
 * phone, branch, card type and the point flag and balance, as plain values.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class ValueCardBatchRechargeVipDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string card_no { get; set; }
        public string tel { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string acc_flag { get; set; }
        public decimal? now_acc_num { get; set; }
        public string card_type { get; set; }
    }
}
