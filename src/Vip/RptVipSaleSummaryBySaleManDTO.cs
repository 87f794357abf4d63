using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One report row per card, carrying its holder, card type and spending next to the sales guide
    /// and that guide's branch. sale_money is nullable, so a row without a value maps to null
    /// rather than zero.
    /// </summary>
    public class RptVipSaleSummaryBySaleManDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡ID
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 卡类型
        /// </summary>
        public string type_name { get; set; }

        /// <summary>
        /// 消费额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 导购员姓名
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 导购员机构
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 导购员
        /// </summary>
        public string sale_id { get; set; }
        public string sale_man { get; set; }
    }
}
