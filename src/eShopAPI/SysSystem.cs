namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// Pairs a variable id with its value, both kept as strings.
    /// </summary>
    public class SysSystem
    {
        /// <summary>
        /// 系统变量
        /// </summary>
        public string sys_var_id { get; set; }
        /// <summary>
        /// 系统变量值
        /// </summary>
        public string sys_var_value { get; set; }
    }
}
