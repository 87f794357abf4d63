using System.Data.Entity.Spatial;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 不区分门店、小组、个人表
    /// </summary>
    public class RptMonthOnMonthBasisNoBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// 新发展会员
        /// </summary>
        public int? new_vips { get; set; }
        /// <summary>
        /// 新发展会员环比
        /// </summary>
        public decimal? new_vipsbasis { get; set; }
        /// <summary>
        /// 发卷张数
        /// </summary>
        public int? gift_sums { get; set; }
        /// <summary>
        /// 发卷张数环比
        /// </summary>
        public decimal? gift_sumsbasis { get; set; }
        /// <summary>
        /// 发卷金额
        /// </summary>
        public decimal? sendgift_amount { get; set; }
        /// <summary>
        /// 发卷金额环比
        /// </summary>
        public decimal? sendgift_amountbasis { get; set; }
        /// <summary>
        /// 用卷张数
        /// </summary>
        public int? gift_nums { get; set; }
        /// <summary>
        /// 用卷张数环比
        /// </summary>
        public decimal? gift_numsbasis { get; set; }
        /// <summary>
        /// 券使用金额
        /// </summary>
        public decimal? gift_amount { get; set; }
        /// <summary>
        /// 券使用金额环比
        /// </summary>
        public decimal? gift_amountbasis { get; set; }
        /// <summary>
        /// 会员券使用张数
        /// </summary>
        public int? vipgift_nums { get; set; }
        /// <summary>
        /// 会员券使用张数环比
        /// </summary>
        public decimal? vipgift_numsbasis { get; set; }
        /// <summary>
        /// 会员券使用金额
        /// </summary>
        public decimal? vipgift_amount { get; set; }
        /// <summary>
        /// 会员券使用金额环比
        /// </summary>
        public decimal? vipgift_amountbasis { get; set; }
        /// <summary>
        /// 月销售额
        /// </summary>
        public decimal? month_amount { get; set; }
        /// <summary>
        /// 月销售额环比
        /// </summary>
        public decimal? month_amountbasis { get; set; }
        /// <summary>
        /// 实际销售额
        /// </summary>
        public decimal? sale_amount { get; set; }
        /// <summary>
        /// 实际销售额环比
        /// </summary>
        public decimal? sale_amountbasis { get; set; }
    }
}
