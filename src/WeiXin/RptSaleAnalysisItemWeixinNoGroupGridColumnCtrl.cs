/*
 * Adds the money columns of this report's grid, but only for operators whose price rights include
 * 全部 or 零售价. For any other operator the column list is left as it is. Both rights add the same six
 * columns in the same order. Their field names match the aliases built by
 * RptSaleAnalysisItemWeixinNoGroupAppService.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
	public class RptSaleAnalysisItemWeixinNoGroupGridColumnCtrl : IGridColumnCtrl
	{

		/// <summary>
		/// Adds columns to the caller's list in place; nothing is returned. Every setting carries
		/// the report's flag and an empty operId. Its orderIndex, from 17 to 31, fixes where it
		/// sits among the other columns.
		/// </summary>
		public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
		{
			// sale_branch_price is the per-branch retail price that the report query reads from
			// the branch price table.
			var sale_price = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisItemWeixinNoGroup",
				field = "sale_branch_price",
				title = "零售价",
				width = 80,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 17,
				operId = ""
			};
			var sale_amt = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisItemWeixinNoGroup",
				field = "sale_amt",
				title = "销售金额",
				width = 100,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 22,
				operId = ""
			};
			var ret_amt = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisItemWeixinNoGroup",
				field = "ret_amt",
				title = "退货金额",
				width = 100,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 24,
				operId = ""
			};
			var sum_amt = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisItemWeixinNoGroup",
				field = "sum_amt",
				title = "金额小计",
				width = 80,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 28,
				operId = ""
			};

			// not_tax_amt is the sale amount with the item's sale_tax rate removed. For example,
			// 113 at a rate of 0.13 gives 100.
			var nottaxamt = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisItemWeixinNoGroup",
				field = "not_tax_amt",
				title = "不含税金额",
				width = 80,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 30,
				operId = ""
			};
			// tax_amt is the difference between the sale amount and not_tax_amt. With the same
			// example, 113 − 100 gives 13.
			var taxamt = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisItemWeixinNoGroup",
				field = "tax_amt",
				title = "税额",
				width = 80,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 31,
				operId = ""
			};

			
			OperGrantService service = new OperGrantService();
			// The price rights are looked up per operator on each call.
			var priceGrantList = service.GetPriceRights(operId);
			if (priceGrantList.Contains(PriceGrantType.全部))
			{
				cols.Add(sale_amt);
				cols.Add(ret_amt);
				cols.Add(sum_amt);
				cols.Add(sale_price);
				cols.Add(nottaxamt);
				cols.Add(taxamt);
			}
			else if (priceGrantList.Contains(PriceGrantType.零售价))
			{
				cols.Add(sale_amt);
				cols.Add(ret_amt);
				cols.Add(sum_amt);
				cols.Add(sale_price);
				cols.Add(nottaxamt);
				cols.Add(taxamt);
			}
		}

	}
}
