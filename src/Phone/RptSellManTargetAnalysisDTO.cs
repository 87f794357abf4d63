/*
 * Holds one salesperson's target analysis row and derives two read-only figures from it: the
 * amount still unsold, and the daily amount needed to close that gap before the target period
 * ends. un_sale_amt treats missing target or sales as zero and never goes below zero.
 * avg_un_sale_amt reads un_sale_amt and divides it by the whole days left in the period named by
 * year_month and target_type.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 业务员销售目标分析表
    /// </summary>
    public class RptSellManTargetAnalysisDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 营业员编号
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 目标
        /// </summary>
        public decimal? target_amt { get; set; }
        /// <summary>
        /// 已销售
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 完成度
        /// </summary>
        public decimal? target_per { get; set; }
        /// <summary>
        /// 目标类型(1按年 2按月)
        /// </summary>
        public string target_type { get; set; }
        /// <summary>
        /// 目标范围
        /// </summary>
        public string year_month { get; set; }
        /// <summary>
        /// 未销售
        /// </summary>
        public decimal? un_sale_amt
        {
            get
            {
                // A null target counts as 0, so a row with sales but no target yields 0 unsold
                // rather than null.
                decimal target = !this.target_amt.HasValue ? 0 : this.target_amt.Value;
                decimal sale = !this.sale_amt.HasValue ? 0 : this.sale_amt.Value;
                //未销售=目标-已销售
                return target - sale > 0 ? target - sale : 0;
            }
        }
        /// <summary>
        /// 日均销：等于【未销售】除以【剩余日期】；
        ///【剩余日期】为【目标范围】到期日期减去当前日期
        ///（季度范围及年度范围才需要显示此字段，月度目标范围为空）
        /// </summary>
        public decimal? avg_un_sale_amt
        {
            get
            {
                // Without a period or a type, no end date can be built, so the daily figure is 0.
                if (string.IsNullOrEmpty(this.year_month) || string.IsNullOrEmpty(this.target_type))
                {
                    return 0;
                }
                int sYearmonth = 0;
                // Only "1" is read as a yearly target; every other non-empty type falls to the
                // monthly branch.
                if (target_type == "1")
                {
                    // year_month is read as a year; the period ends on the first day of the
                    // following year, and .Days truncates the time left to whole days.
                    // Convert.ToDateTime throws if year_month does not parse.
                    sYearmonth = (Convert.ToDateTime(string.Format("{0}-{1}-{2}", year_month.TrimEnd(), "01", "01")).AddYears(1) - DateTime.Now).Days;
                }
                else
                {
                    // year_month gets "-01" appended and is parsed as the first day of a month;
                    // one month is added to reach the period end.
                    sYearmonth = (Convert.ToDateTime(string.Format("{0}-{1}", year_month.TrimEnd(), "01")).AddMonths(1) - DateTime.Now).Days;
                }
                // Zero or negative days means the period has ended or less than a whole day is
                // left, and returning 0 here avoids dividing by zero.
                if (!this.un_sale_amt.HasValue || this.un_sale_amt.Value == 0 || sYearmonth <= 0)
                {
                    return 0;
                }
                // Example: 300 unsold with 10 days left gives 30 per day.
                return un_sale_amt.Value / sYearmonth;
            }
        }
    }
}
