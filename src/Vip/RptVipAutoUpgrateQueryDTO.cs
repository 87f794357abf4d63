using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员技术报表-会员自动升级表
    /// </summary>
    public class RptVipAutoUpgrateQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 会员卡发卡门店
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 会员卡发卡门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 原会员类型
        /// </summary>
        public string OldTypeName { get; set; }

        /// <summary>
        /// 新会员类型
        /// </summary>
        public string NewTypeName { get; set; }

        /// <summary>
        /// 升级方式
        /// </summary>
        public string upgradeName { get; set; }

        /// <summary>
        /// 升级时间
        /// </summary>
        public string oper_date { get; set; }
    }
}
