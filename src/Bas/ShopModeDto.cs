/*
 * Carries the stored shop mode and the on or off state of each feature format back to callers.
 * LoadSystem fills one FormatSupportDto for each format number from 0 to 2.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 分销商模式Dto
    /// </summary>
    public class ShopModeDto : BaseEntityDTO
    {
        /// <summary>
        /// The stored shop_mode value as text, such as "0" or "1".
        /// </summary>
        public string styleNo { get; set; }
        public System.Collections.Generic.List<FormatSupportDto> support { get; set; }

    }
    public class FormatSupportDto : BaseEntityDTO
    {
        /// <summary>
        /// 机构类型代码
        /// </summary>
        public int FormatNo { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsOpened { get; set; }
    }
}
