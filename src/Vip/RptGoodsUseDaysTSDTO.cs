using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
	/// <summary>
	///  到期商品统计DTO
	/// </summary>
	public class RptGoodsUseDaysTSDTO : BaseReportDTO
	{
		/// <summary>
		/// 会员卡号
		/// </summary>
		public string card_no { set; get; }

		/// <summary>
		/// 会员姓名
		/// </summary>
		public string vip_name { set; get; }

		/// <summary>
		/// 联系电话
		/// </summary>
		public string mobile { set; get; }

		/// <summary>
		/// 商品编号
		/// </summary>
		public string item_no { set; get; }

		/// <summary>
		/// 商品名称
		/// </summary>
		public string item_name { set; get; }

		/// <summary>
		/// 消费日期
		/// </summary>
		public string oper_date { set; get; }

		/// <summary>
		/// 门店
		/// </summary>
		public string branch_name { set; get; }

		/// <summary>
		/// 消费数量
		/// </summary>
		public decimal? sale_qty { set; get; }
		/// <summary>
		/// 到期日
		/// </summary>
		public string lastUseDate { set; get; }
	}
}
