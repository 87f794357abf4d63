namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 顾客信息统计DTO
    /// </summary>
    public class GZCustomerInfoDTO :EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 临时顾客号
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 顾客姓名
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 顾客微信号
        /// </summary>
        public string cust_man { get; set; }
        /// <summary>
        /// 顾客手机号
        /// </summary>
        public string cust_tel { get; set; }
    }
}
