namespace EVMETOR.ESHOP5.Application.CL
{
    /// <summary>
    /// Carries one category's code, name and memo to callers.
    /// </summary>
    public class ServiceTypeDTO
    {
        /// <summary>
        /// 类型编码
        /// </summary>
        public string type_no { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
