namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 服务分组
    /// </summary>
    public class ServiceGroupDTO
    {
        /// <summary>
        /// 分组
        /// </summary>
        public string group { get; set; }
        /// <summary>
        /// 分组编码
        /// </summary>
        public string group_id { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string group_name { get; set; }
        /// <summary>
        /// 分组数量
        /// </summary>
        public int count { get; set; }
    }
}
