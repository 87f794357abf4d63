using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Properties match the column aliases of the salesman card query. vipnums is the card count.
    /// </summary>
    public class RptSaleManCreateVipDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

		public string branch_name { get; set; }
        /// <summary>
        /// 店员编码
        /// </summary>
        public string sale_id { get; set; }

		/// <summary>
		/// 店员姓名
		/// </summary>
		public string sale_name { get; set; }

		/// <summary>
		/// 发卡张数
		/// </summary>
		public int vipnums { get; set; }


	}
}
