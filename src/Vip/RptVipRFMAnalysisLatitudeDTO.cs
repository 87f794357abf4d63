using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员RFM维度分析表传输类
    /// </summary>
    public class RptVipRFMAnalysisLatitudeDTO : BaseReportDTO
    {
        /// <summary>
		/// RFM值(X-Y-Z)
		/// </summary>
		public string rfm_model { get; set; }

		/// <summary>
		/// 小于1周会员数
		/// </summary>
		public decimal one_lnum { get; set; }

		/// <summary>
		/// 小于1周会员占比
		/// </summary>
		public decimal one_lnum_percent { get; set; }

		/// <summary>
		/// 1-2周会员数
		/// </summary>
		public decimal two_lnum { get; set; }

		/// <summary>
		/// 1-2周会员占比
		/// </summary>
		public decimal two_lnum_percent { get; set; }

		/// <summary>
		/// 2-3周会员数
		/// </summary>
		public decimal three_lnum { get; set; }

		/// <summary>
		/// 2-3周会员占比
		/// </summary>
		public decimal three_lnum_percent { get; set; }

		/// <summary>
		/// 3-4周会员数
		/// </summary>
		public decimal four_lnum { get; set; }

		/// <summary>
		/// 3-4周会员占比
		/// </summary>
		public decimal four_lnum_percent { get; set; }

		/// <summary>
		/// 大于4周会员数
		/// </summary>
		public decimal five_above_lnum { get; set; }

		/// <summary>
		/// 大于4周会员占比
		/// </summary>
		public decimal five_above_lnum_percent { get; set; }
    }
}
