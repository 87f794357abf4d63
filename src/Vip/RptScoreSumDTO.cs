/*
 * Row shape for the points summary report; property names match the aliases of that query, and the
 * point columns are nullable decimals.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
	/// <summary>
	/// 会员积分汇总返回对象
	/// </summary>
	public class RptScoreSumDTO : BaseReportDTO
	{
		public string card_id { get; set; }

		public string card_no { get; set; }

		public string vip_name { get; set; }

		public string mobile { get; set; }

		public decimal? acc_num { get; set; }

		public decimal? dec_num { get; set; }

		public decimal? change_num { get; set; }

		public decimal? now_acc_num { get; set; }

		public string branch_no { get; set; }

		public string branch_name { get; set; }

		public string type_name { get; set; }
	}
}
