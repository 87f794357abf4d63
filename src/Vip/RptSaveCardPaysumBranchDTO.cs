using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
	/// <summary>
	/// 储值卡付款情况汇总表（按门店）DTO
	/// </summary>
	public class RptSaveCardPaysumBranchDTO : BaseReportDTO
	{
		/// <summary>
		/// 卡类别
		/// </summary>
		public string card_type { set; get; }
		/// <summary>
		/// 卡号ID
		/// </summary>
		public string card_id { set; get; }
		/// <summary>
		/// 卡号
		/// </summary>
		public string card_no { set; get; }
		/// <summary>
		/// 卡状态
		/// </summary>
		public string cardstatus { set; get; }

		/// <summary>
		/// 门店编号
		/// </summary>
		public string branch_no { set; get; }

		/// <summary>
		/// 门店名称
		/// </summary>
		public string branch_name { set; get; }

		/// <summary>
		/// 消费金额
		/// </summary>
		public decimal? consum_amt { set; get; }

		/// <summary>
		/// 储值卡消费金额
		/// </summary>
		public decimal? cons_amt { set; get; }

		/// <summary>
		/// 累计储值优惠
		/// </summary>
		public decimal? residual_amt1 { set; get; }

		/// <summary>
		/// 付款合计金额
		/// </summary>
		public decimal? pay_amount { set; get; }

		/// <summary>
		/// 实收金额
		/// </summary>
		public decimal? real_amt { set; get; }

	}
}
