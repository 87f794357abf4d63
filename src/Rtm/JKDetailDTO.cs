/*
 * Carries one payin sheet row between the client and JKAppService.CreateDetail, which copies
 * pay_way, par_value, rate, memo and cashier_id into the entity; pay_name, cashier_name,
 * rmb_amount and amount are not read there.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class JKDetailDTO : BaseSheetDetailDTO
    {

        /// <summary>
        /// 收款方式
        /// </summary>
        public string pay_way { get; set; }
        public string pay_name { get; set; }
        /// <summary>
        /// 张数
        /// </summary>
        public int amount { get; set; }
        /// <summary>
        /// 面值
        /// </summary>
        public decimal? par_value { get; set; }
        /// <summary>
        /// 币值
        /// </summary>
        public decimal? rate { get; set; }

        public string memo { get; set; }
        public string cashier_id { get; set; }
        public string cashier_name { get; set; }

        public decimal? rmb_amount { get; set; }
    }
}
