using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.ENUM;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 项目编码表
    /// </summary>
    public class ServiceItemDTO : BaseEntityDTO
    {
        /// <summary>
        /// 项目编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 项目单位
        /// </summary>
        public string item_unit { get; set; }
    }

}
