using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 短信信息: one message to several members. Content may hold #cust, #sex and #vip_grade, which are
    /// replaced per member; Loan is the signature appended in brackets; Title and OperId go into the log.
    /// </summary>
    public class SMSInfo
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string Loan { get; set; }
        public string OperId { get; set; }
        public List<SMSVipInfo> Vips { get; set; }
    }
}
