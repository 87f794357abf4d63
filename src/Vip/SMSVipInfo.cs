namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>A recipient of a message: the member's card, name and mobile.</summary>
    public class SMSVipInfo
    {
        public string CardId { get; set; }
        public string VipName { get; set; }
        public string Mobile { get; set; }
    }
}
