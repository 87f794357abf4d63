using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	///<summary>
	///小票销售员统计DTO
	///</summary>
	public class RptCustomerConsumeSaleManDTO : BaseReportDTO
	{
		/// <summary>
		/// 销售员编码
		/// </summary>
		public string sale_id { get; set; }

		/// <summary>
		/// 销售员名称
		/// </summary>
		public string sale_name { get; set; }

		/// <summary>
		/// 日期
		/// </summary>
		public string oper_date { get; set; }

		/// <summary>
		/// 营业额
		/// </summary>
		public decimal? pos_amt { get; set; }

		/// <summary>
		/// 合计额
		/// </summary>
		public decimal? sum_amt { get; set; }

		/// <summary>
		/// 连接率
		/// </summary>
		public decimal? joint_rate { get; set; }

		/// <summary>
		/// 金额占比
		/// </summary>
		public decimal? amt_rate { get; set; }

		/// <summary>
		/// 小票数
		/// </summary>
		public int? pos_qty { get; set; }

		/// <summary>
		/// 合计小票数
		/// </summary>
		public int? sum_qty { get; set; }

		/// <summary>
		/// 数量占比
		/// </summary>
		public decimal? qty_rate { get; set; }

		/// <summary>
		/// 平均单价
		/// </summary>
		public decimal? avg_price { get; set; }

		/// <summary>
		/// 客流量
		/// </summary>
		public int passenger_num { get; set; }

		/// <summary>
		/// 转换率
		/// </summary>
		public decimal? conversion { get; set; }

        /// <summary>
        /// 会员销售数量
        /// </summary>
        public int? vip_pos_qty { get; set; }
	}
}
