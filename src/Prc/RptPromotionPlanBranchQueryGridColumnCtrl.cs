/*
 * Adds price columns to the promotion plan branch query grid on top of what the base column
 * handling leaves in the list. Purchase price and cost price columns are appended only when the
 * operator's price rights allow them, and a special purchase price column is appended when a
 * system setting is switched on. Columns go onto the caller's list in that order, after the base
 * call has run.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Prc
{
	public class RptPromotionPlanBranchQueryGridColumnCtrl : BaseGridColumnCtrl
	{
		public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
		{
			// The base handling runs first, so the price columns are appended after whatever
			// columns it keeps.
			base.DealColumnsWithOperRights(operId, cols);
			OperGrantService operGrantService = new OperGrantService();
			// All three columns share orderIndex 10 and differ only in field and title.
			t_sys_grid_column_setting priceColumn = new t_sys_grid_column_setting
			{
				flag = "RptPromotionPlanBranchQuery",
				field = "price",
				title = "进价",
				width = new int?(90),
				align = "right",
				halign = "center",
				formatter = "price",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = new int?(10),
				operId = ""
			};
			t_sys_grid_column_setting costPriceColumn = new t_sys_grid_column_setting
			{
				flag = "RptPromotionPlanBranchQuery",
				field = "cost_price",
				title = "成本价",
				width = new int?(90),
				align = "right",
				halign = "center",
				formatter = "price",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = new int?(10),
				operId = ""
			};
			t_sys_grid_column_setting speInPriceColumn = new t_sys_grid_column_setting
			{
				flag = "RptPromotionPlanBranchQuery",
				field = "spe_in_price",
				title = "特进价",
				width = new int?(90),
				align = "right",
				halign = "center",
				formatter = "price",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = new int?(10),
				operId = ""
			};
			List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
			SysSettingService sysSettingService = new SysSettingService();
			// Only the exact value "1" shows the special purchase price column; any other value
			// hides it.
			bool showSpeInPrice = sysSettingService.GetSystemValByVarId("itemcx_speinprice", "0", false) == "1";
			// The All right grants both the purchase and cost price columns, so an operator
			// holding All gets both without the specific rights.
			if (priceRights.Contains(PriceGrantType.All) || priceRights.Contains(PriceGrantType.PurchasePrice))
			{
				cols.Add(priceColumn);
			}
			if (priceRights.Contains(PriceGrantType.All) || priceRights.Contains(PriceGrantType.CostPrice))
			{
				cols.Add(costPriceColumn);
			}
			// This column depends only on the system setting, not on the operator's price rights.
			if (showSpeInPrice)
			{
				cols.Add(speInPriceColumn);
			}
		}
	}
}
