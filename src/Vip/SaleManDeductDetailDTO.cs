/*
 * One deduction tier: its number, a nullable rate, start and end goals as text, flag, sale_id, and
 * a non-nullable flow_id that is 0 when unset.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SaleManDeductDetailDTO
    {
        public string deduct_no { get; set; }
        public decimal? deduct_rate { get; set; }
        public string end_goal { get; set; }
        public string flag { get; set; }
        public decimal flow_id { get; set; }
        public string sale_id { get; set; }
        public string start_goal { get; set; }
    }
}
