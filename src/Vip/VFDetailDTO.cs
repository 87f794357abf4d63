using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员充值单 - 详情dto
    /// </summary>
    public class VFDetailDTO: BaseSheetDetailDTO
    {
        /// <summary>
        /// 收费代号
        /// </summary>
        public string charge_no { get; set; }

        /// <summary>
        /// 收费名称
        /// </summary>
        public string charge_name { get; set; }

        /// <summary>
        /// 收费金额
        /// </summary>
        public decimal? fee_amount { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
