using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// POS价格调整单商品纪录表 DTO
    /// </summary>
    public class PAItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 操作类型
        /// </summary>
        public string oper_type { get; set; }
    }
}
