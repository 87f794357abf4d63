using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row per member card: spend and gross profit for the period, plus each as a share of the
    /// total. Money fields are nullable, so readers must handle a missing value.
    /// </summary>
    public class RptVipContributionRateDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡种名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 会员ID
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 手机号码
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 本期购买(元)
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 本期毛利(元)
        /// </summary>
        public decimal? sale_profit { get; set; }
        /// <summary>
        /// 毛利总额占比
        /// </summary>
        public decimal? profit_rate { get; set; }
        /// <summary>
        /// 购买金额（折扣）占比
        /// </summary>
        public decimal? amt_rate { get; set; }
    }
}
