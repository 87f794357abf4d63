using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Row of the VIP loyalty report. Purchase dates are carried as strings, not DateTime. span and
    /// lastday_tonow are nullable ints, so a row without those values binds null rather than 0.
    /// </summary>
    public class RptVipLoyaltyVipSearchDTO : BaseReportDTO
    {
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 购买单数
        /// </summary>
        public int documents_num { get; set; }
        /// <summary>
        /// 购买件数
        /// </summary>
        public decimal sale_num { get; set; }
        /// <summary>
        /// 购买金额
        /// </summary>
        public decimal sale_amt { get; set; }
        /// <summary>
        /// 最后购买日
        /// </summary>
        public string last_sale_date { get; set; }
        /// <summary>
        /// 首次购买日
        /// </summary>
        public string first_sale_date { get; set; }
        /// <summary>
        /// 间隔天数
        /// </summary>
        public int? span { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 沉睡天数
        /// </summary>
        public int? lastday_tonow { get; set; }
    }
}
