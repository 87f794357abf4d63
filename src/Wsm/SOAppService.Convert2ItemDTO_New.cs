/*
 * Turns an incoming SOItemDTO that describes a product into a new order-line SOItemDTO. It copies
 * the product fields, looks up the category and brand names, and derives the valid price and
 * package ratio. A freshly created EvmetorRepository serves the category and brand lookups, while
 * the class's Repository member supplies package_ratio.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ISHOP4.BLL;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.AutoMapper;

namespace EVMETOR.ESHOP5.Application.Wsm
{
	public partial class SOAppService

	{
		#region 添加一行订单
		/// <summary>
		/// 从商品信息转化为SOItemDTO
		/// </summary>
		private SOItemDTO Convert2ItemDTO_New(SOItemDTO item)
		{

			var EvmetorRepository = new EvmetorRepository();
			// A missing category row leaves item_clsname as an empty string instead of null, and
			// the brand lookup below behaves the same way.
			var item_cls = EvmetorRepository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
			var item_clsname = item_cls == null ? "" : item_cls.item_clsname;
			var item_brand = EvmetorRepository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
			var item_brandname = item_brand == null ? "" : item_brand.item_brandname;
			// Some fields are renamed: spec comes from purchase_spec, tax from sale_tax and
			// cost_price from avg_cost. A null stock_qty or avg_cost becomes 0, and cost_amt
			// always starts at 0. valid_price is base_price scaled by num1 when num1 is set, so
			// base_price 2.5 with num1 4 gives 10; with no num1 it is base_price itself.
			var ret = new SOItemDTO
						{
							item_no = item.item_no,
							item_name = item.item_name,
							item_subno = item.item_subno,
							item_rem = item.item_rem,
							unit_no = item.unit_no,
							item_size = item.item_size,
							spec = item.purchase_spec,
							base_price = item.base_price,
							tax = item.sale_tax,
							sale_price = item.sale_price, //销售单价
							pro_code1 = item.pro_code1, //扩展属性
							pro_code2 = item.pro_code2, //扩展属性
							pro_code3 = item.pro_code3, //扩展属性
							pro_code4 = item.pro_code4, //扩展属性
							pro_code5 = item.pro_code5, //扩展属性
							pro_code6 = item.pro_code6, //扩展属性
							pro_code7 = item.pro_code7, //扩展属性
							pro_code8 = item.pro_code8, //扩展属性
							pro_code9 = item.pro_code9, //扩展属性
							stock_type = item.stock_type,
							stock_qty = item.stock_qty ?? 0,
							item_clsno = item.item_clsno,
							item_clsname = item_clsname,
							item_brand = item.item_brand,
							item_brandname = item_brandname,
							cost_price = item.avg_cost ?? 0,
							item_supcust = item.item_supcust,
							cost_amt = 0m,
							main_supcust = item.main_supcust,
							product_area = item.product_area,
							valid_days = item.valid_days,
							not_sale_days = item.not_sale_days,
							place_no = item.place_no,
							place_name = item.place_name,
							valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,
							vip_price = item.vip_price,
							box_conn_qty = item.box_conn_qty
						};
			// Read from the t_bd_item_info row with this item_no, null without one: the ratio
			// comes from the stored product record, not from the incoming item.
			ret.package_ratio = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == ret.item_no)?.package_ratio;

			// The caller gets a new object, and the input item is not modified here.
			return ret;
		}
		#endregion
	}
}
