/*
 * A member card row for batch changes: card_id, card_no and type, holder name and mobile, expiry,
 * branch and type names, status, father_card, salesperson and referrer_id. residual_amt is text,
 * while now_acc_num and consum_amt are nullable decimals.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class BatchChangeVipInfoDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string card_type { get; set; }
        public string residual_amt { get; set; }
        public string vip_name { get; set; }
        public string mobile { get; set; }
        public System.DateTime? vip_end_date { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string type_name { get; set; }
        public decimal? now_acc_num { get; set; }
        public decimal? consum_amt { get; set; }
        public string card_status { get; set; }
        public string father_card { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string referrer_id { get; set; }
    }
}
