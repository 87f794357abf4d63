namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 收银员传输对象
    /// </summary>
    public class CashierDTO
    {
        /// <summary>
        /// 收银员编码
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 收银员名称
        /// </summary>
        public string name { get; set; }
    }
}
