using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 货品设置
    /// </summary>
    public class AutoDeliveryItemDTO : BaseItemDTO
    {
		/// <summary>
		/// Every quantity below is a nullable decimal, so a value never supplied stays null rather
		/// than 0. Arithmetic with a null operand yields null, so callers must handle null
		/// explicitly.
		/// </summary>
		private string _out_branch_no;
		private string _item_clsno;
		private string _item_brand;
		private string _main_supcust;
		/// <summary>
		/// The same name garritix_qty has a different role in each class here: daily average sales
		/// in this one, a sales coefficient in AutoDeliveryTargetDTO and a document quantity in
		/// AutoDeliveryDetailDTO. Values must not be copied across classes by name alone.
		/// </summary>
		private decimal? _garritix_qty;
		private decimal? _dy_qty;
		private decimal? _sale_qty;
		private decimal? _out_stock;
		private decimal? _in_stock;
		private decimal? _max_qty;
		private decimal? _min_qty;
		private string _memo;

		/// <summary>
		/// 配送中心
		/// </summary>
		public string out_branch_no { get => _out_branch_no; set => _out_branch_no = value; }

		/// <summary>
		/// 分类编码
		/// </summary>
		public string item_clsno { get => _item_clsno; set => _item_clsno = value; }

		/// <summary>
		/// 品牌
		/// </summary>
		public string item_brand { get => _item_brand; set => _item_brand = value; }

		/// <summary>
		/// 供应商
		/// </summary>
		public string main_supcust { get => _main_supcust; set => _main_supcust = value; }

		/// <summary>
		/// 日均销
		/// </summary>
		public decimal? garritix_qty { get => _garritix_qty; set => _garritix_qty = value; }

		/// <summary>
		/// 下单倍数
		/// </summary>
		public decimal? dy_qty { get => _dy_qty; set => _dy_qty = value; }

		/// <summary>
		/// 安全天数
		/// </summary>
		public decimal? sale_qty { get => _sale_qty; set => _sale_qty = value; }

		/// <summary>
		/// 配送库存
		/// </summary>
		public decimal? out_stock { get => _out_stock; set => _out_stock = value; }

		/// <summary>
		/// 门店在途库存
		/// </summary>
		public decimal? in_stock { get => _in_stock; set => _in_stock = value; }

		/// <summary>
		/// 预计日销上限
		/// </summary>
		public decimal? max_qty { get => _max_qty; set => _max_qty = value; }

		/// <summary>
		/// 预计日销下限
		/// </summary>
		public decimal? min_qty { get => _min_qty; set => _min_qty = value; }

		/// <summary>
		/// 备注
		/// </summary>
		public string memo { get => _memo; set => _memo = value; }
    }

    /// <summary>
    /// 门店商品参数设置
    /// </summary>
    public class AutoDeliveryTargetDTO : BaseItemDTO
    {
		private string _out_branch_no;
		private string _branch_no;
		private string _branch_name;
		/// <summary>
		/// Here garritix_qty is the per-branch sales coefficient, not the item-level daily average
		/// of the same name.
		/// </summary>
		private decimal? _garritix_qty;
		private decimal? _adv_qty;
		private decimal? _out_stock;
		private decimal? _in_stock;
		private decimal? _max_qty;
		private decimal? _min_qty;

		/// <summary>
		/// 配送中心编码
		/// </summary>
		public string out_branch_no { get => _out_branch_no; set => _out_branch_no = value; }

		/// <summary>
		/// 店铺代码
		/// </summary>
		public string branch_no { get => _branch_no; set => _branch_no = value; }

		/// <summary>
		/// 店铺名称
		/// </summary>
		public string branch_name { get => _branch_name; set => _branch_name = value; }

		/// <summary>
		/// 销售系数
		/// </summary>
		public decimal? garritix_qty { get => _garritix_qty; set => _garritix_qty = value; }

		/// <summary>
		/// 预计日销量（日销*天数）
		/// </summary>
		public decimal? adv_qty { get => _adv_qty; set => _adv_qty = value; }

		/// <summary>
		/// 当前库存
		/// </summary>
		public decimal? out_stock { get => _out_stock; set => _out_stock = value; }

		/// <summary>
		/// 在途库存
		/// </summary>
		public decimal? in_stock { get => _in_stock; set => _in_stock = value; }

		/// <summary>
		/// 预计日销上限
		/// </summary>
		public decimal? max_qty { get => _max_qty; set => _max_qty = value; }

		/// <summary>
		/// 预计日销下限
		/// </summary>
		public decimal? min_qty { get => _min_qty; set => _min_qty = value; }
    }

	/// <summary>
	/// 上述可用库存
	/// </summary>
	public class AutoDeliveryOutStock
    {
		/// <summary>
		/// This class derives from nothing, unlike its neighbours, so it carries only these five
		/// members and none of the shared base fields.
		/// </summary>
		private string _out_branch_no;
		private string _item_no;
		private decimal? _out_stock;
		private decimal? _adv_sum;
		private decimal? _out_qty;

		/// <summary>
		/// 配送中心编码
		/// </summary>
		public string out_branch_no { get => _out_branch_no; set => _out_branch_no = value; }

		/// <summary>
		/// 商品代码
		/// </summary>
		public string item_no { get => _item_no; set => _item_no = value; }

		/// <summary>
		/// 可用库存
		/// </summary>
		public decimal? out_stock { get => _out_stock; set => _out_stock = value; }

		/// <summary>
		/// 总预计日销量
		/// </summary>
		public decimal? adv_sum { get => _adv_sum; set => _adv_sum = value; }

		/// <summary>
		/// 实际叫货数
		/// </summary>
		public decimal? out_qty { get => _out_qty; set => _out_qty = value; }
    }

	/// <summary>
	/// 智能叫货表头
	/// </summary>
	public class AutoDeliverySheetDTO : BaseEntityDTO
    {
		/// <summary>
		/// sheet_no is the only member this class adds to BaseEntityDTO.
		/// </summary>
		private string _sheet_no;

		/// <summary>
		/// 要货单号
		/// </summary>
		public string sheet_no { get => _sheet_no; set => _sheet_no = value; }
    }

	/// <summary>
	/// 智能叫货表身
	/// </summary>
	public class AutoDeliveryDetailDTO : BaseEntityDTO
    {
		private string _branch_no;
		private decimal? _garritix_qty;
		private string _item_no;
		private string _item_name;
		private string _unit_no;
		private string _item_barcode;
		/// <summary>
		/// Both dates go through the same converter attribute, so they share one JSON date form. A
		/// new date member needs the attribute too to match them.
		/// </summary>
		private DateTime? _produce_date;
		private DateTime? _valid_date;

		/// <summary>
		/// 门店代码
		/// </summary>
		public string branch_no { get => _branch_no; set => _branch_no = value; }

		/// <summary>
		/// 单据数量
		/// </summary>
		public decimal? garritix_qty { get => _garritix_qty; set => _garritix_qty = value; }

		/// <summary>
		/// 商品代码
		/// </summary>
		public string item_no { get => _item_no; set => _item_no = value; }

		/// <summary>
		/// 商品名称
		/// </summary>
		public string item_name { get => _item_name; set => _item_name = value; }

		/// <summary>
		/// 单位代码
		/// </summary>
		public string unit_no { get => _unit_no; set => _unit_no = value; }

		/// <summary>
		/// 商品条码
		/// </summary>
		public string item_barcode { get => _item_barcode; set => _item_barcode = value; }

		/// <summary>
		/// 生产日期
		/// </summary>
		[JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
		public DateTime? produce_date { get => _produce_date; set => _produce_date = value; }

		/// <summary>
		/// 有效日期
		/// </summary>
		[JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
		public DateTime? valid_date { get => _valid_date; set => _valid_date = value; }
    }

	/// <summary>
	/// 智能叫货单据
	/// </summary>
	public class AutoDeliveryEntityDTO : BaseEntityDTO
    {
		private DOMasterDTO _master;
		/// <summary>
		/// Neither member is initialized here, so details is null until assigned and callers must
		/// create the list before adding lines.
		/// </summary>
		private List<DODetailDTO> _details;

		/// <summary>
		/// 表头
		/// </summary>
		public DOMasterDTO master { get => _master; set => _master = value; }

		/// <summary>
		/// 表身
		/// </summary>
		public List<DODetailDTO> details { get => _details; set => _details = value; }
    }
}
