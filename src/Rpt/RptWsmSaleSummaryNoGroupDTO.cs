using Core = EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
	/// <summary>
	/// One row of the no-group sale summary report. sale_branch_price, sale_amt, ret_amt, giv_amt,
	/// sum_amt, not_tax_amt, tax_amt and price appear as field strings in
	/// RptWsmSaleSummaryNoGroupColumnCtrl, so renaming one here needs the same change there.
	/// Amounts, quantities and rates are nullable decimals, so an absent value stays null instead
	/// of reading as zero.
	/// </summary>
	public class RptWsmSaleSummaryNoGroupDTO : Core.BaseReportDTO
	{

		/// <summary>
		/// 商品小类代码
		/// </summary>
		public string branch_clsno { get; set; }

		/// <summary>
		/// 商品小类名称
		/// </summary>
		public string branch_clsname { get; set; }

		/// <summary>
		/// 门店代码
		/// </summary>
		public string branch_no { get; set; }

		/// <summary>
		/// 门店名称
		/// </summary>
		public string branch_name { get; set; }

		/// <summary>
		/// 商品编码
		/// </summary>
		public string item_no { get; set; }

		/// <summary>
		/// 商品名
		/// </summary>
		public string item_name { get; set; }

		/// <summary>
		/// 零售价
		/// </summary>
		public decimal? sale_branch_price { get; set; }

		/// <summary>
		/// 销售数量
		/// </summary>
		public decimal? sale_qty { get; set; }

		/// <summary>
		/// 销售金额
		/// </summary>
		public decimal? sale_amt { get; set; }

		/// <summary>
		/// 退货数量
		/// </summary>
		public decimal? ret_qty { get; set; }

		/// <summary>
		/// 退货金额
		/// </summary>
		public decimal? ret_amt { get; set; }

		/// <summary>
		/// 赠送数量
		/// </summary>
		public decimal? giv_qty { get; set; }

		/// <summary>
		/// 赠送金额
		/// </summary>
		public decimal? giv_amt { get; set; }

		/// <summary>
		/// 预售金额
		/// </summary>
		public decimal? pre_amt { get; set; }

		/// <summary>
		/// 数量小计
		/// </summary>
		public decimal? sum_qty { get; set; }

		/// <summary>
		/// 金额小计
		/// </summary>
		public decimal? sum_amt { get; set; }

		/// <summary>
		/// 规格/型号名
		/// </summary>
		public string item_subno { get; set; }

		/// <summary>
		/// 规格/型号名
		/// </summary>
		public string item_subname { get; set; }

		/// <summary>
		/// 单位名
		/// </summary>
		public string unit_no { get; set; }

		/// <summary>
		/// 类别名
		/// </summary>
		public string item_clsno { get; set; }
		/// <summary>
		/// Paired with item_clsno, in the same way that branch_clsname pairs with branch_clsno.
		/// </summary>
		public string item_clsname { get; set; }

		public string item_size { get; set; }

		/// <summary>
		/// 品牌名
		/// </summary>
		public string item_brand { get; set; }

		/// <summary>
		/// 品牌名
		/// </summary>
		public string item_brandname { get; set; }

		/// <summary>
		/// 自定义1/项目
		/// </summary>
		public string pro_code1 { get; set; }

		/// <summary>
		/// 自定义2/系列
		/// </summary>
		public string pro_code2 { get; set; }

		/// <summary>
		/// 自定义3/功能
		/// </summary>
		public string pro_code3 { get; set; }

		/// <summary>
		/// 自定义4/材质
		/// </summary>
		public string pro_code4 { get; set; }

		/// <summary>
		/// 自定义5/交易
		/// </summary>
		public string pro_code5 { get; set; }

		/// <summary>
		/// 自定义6/价格
		/// </summary>
		public string pro_code6 { get; set; }

		/// <summary>
		/// 组合状态
		/// </summary>
		public string combine_sta { get; set; }

		/// <summary>
		/// 不含税金额
		/// </summary>
		public decimal? not_tax_amt { get; set; }

		/// <summary>
		/// 税额
		/// </summary>
		public decimal? tax_amt { get; set; }

		/// <summary>
		/// 税率
		/// </summary>
		public decimal? sale_tax { get; set; }

		/// <summary>
		/// 供应商代码
		/// </summary>
		public string main_supcust { get; set; }

		/// <summary>
		/// 供应商名称
		/// </summary>
		public string sup_name { get; set; }

		/// <summary>
		/// 进价
		/// </summary>
		public decimal? price { get; set; }

		/// <summary>
		/// 销售标志;exchgoods/oper/window-正常销售/oper/mail-邮购销售/member-会员换购/provide-调取商品/auto-自动回填(自动回填/后台处理不用)	
		/// </summary>
		public string sale_flag { get; set; }
	}
}
