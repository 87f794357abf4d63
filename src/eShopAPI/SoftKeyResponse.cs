namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// If never set, isDemo reads false while LockNo and SerialNo stay null.
    /// </summary>
    public class SoftKeyResponse : ApiResponse
    {
        /// <summary>
        /// 是否演示
        /// </summary>
        public bool isDemo { get; set; }
        /// <summary>
        /// 锁序号
        /// </summary>
        public string LockNo { get; set; }
        /// <summary>
        /// 软件序列号
        /// </summary>
        public string SerialNo { get; set; }
    }
}
