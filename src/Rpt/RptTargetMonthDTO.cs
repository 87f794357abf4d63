/*
 * Holds one row of the monthly target report, with percent computed on each read from month_sell2
 * and month_aim.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTargetMonthDTO : BaseReportDTO
    {
        public string year_month { get; set; }
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branch_no { get; set; }
		/// <summary>
		/// 门店名称
		/// </summary>
		public string branch_name { get; set; }
        /// <summary>
        /// 销售目标
        /// </summary>
        public decimal? month_aim { get; set; }
        /// <summary>
        /// 门店月度实际销售额
        /// </summary>
        public decimal? month_sell2 { get; set; }
        /// <summary>
        /// 目标达成率
        /// </summary>
        public decimal? percent
        {
            get {
                // A zero target returns 0 instead of dividing by zero. A null target or null sales
                // makes the lifted division yield null. Example: sales 8000 against an aim of
                // 10000 gives 0.8, a fraction rather than a percentage.
                if (month_aim==0 && month_aim !=null) {
                    return 0;
                } else{
                     return month_sell2 / month_aim;

				}
            }
        }
    }
}
