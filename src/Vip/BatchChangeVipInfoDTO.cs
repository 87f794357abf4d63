namespace EVMETOR.ESHOP5.Application.Vip
{
    public class BatchChangeVipInfoDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string card_type { get; set; }
        public string residual_amt { get; set; }
    }
}
