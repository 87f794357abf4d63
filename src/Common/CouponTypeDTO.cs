namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>A coupon type in a lookup list: its code, kind (代金券, 领用券, 折扣券), memo and face value.</summary>
    public class CouponTypeDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string memo { get; set; }
        public decimal? cert_amt { get; set; }
        public decimal? FaceValue { get; set; }
    }
}
