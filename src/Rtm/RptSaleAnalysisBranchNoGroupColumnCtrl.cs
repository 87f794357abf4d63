/*
 * Adds six sortable amount columns, flagged RptSaleAnalysisBranchNoGroup, to the grid column list
 * given for an operator, editing that list in place. The column definitions are built first, with
 * fixed widths, right alignment and the amount formatter. OperGrantService is then queried twice:
 * supplier rights decide whether the sup_name column stays, and price rights decide whether the
 * amount columns are added at all. GrantPriceAll is tested before GrantPriceNoCost, but both give
 * the same columns, and any other set of rights leaves the amounts out.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	/// <summary>
	/// 品类品牌销售分析(不按门店) 报表
	/// </summary>
	public class RptSaleAnalysisBranchNoGroupColumnCtrl:IGridColumnCtrl
	{
		/// <summary>
		/// 根据控制表t_sys_grid_column_setting列设置,
		/// 再根据用户操作权限grant_oper_ref_object, 输出用户能够查看的货品列及其属性
		/// </summary>
		/// <param name="operId"></param>
		/// <param name="cols"></param>
		public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
		{
			// sortable "1" lets users sort by these amounts, and orderIndex places each column
			// among those already in cols.
			var sale_amtColSetting = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisBranchNoGroup",//窗体菜单名称找出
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
				orderIndex = 7,
				operId = "",
			};
			var ret_amtColSetting = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisBranchNoGroup",//窗体菜单名称找出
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
				orderIndex = 9,
				operId = "",
			};
			var giv_amtColSetting = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisBranchNoGroup",//窗体菜单名称找出
				field = "giv_amt",
				title = "赠送金额",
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
				orderIndex = 11,
				operId = "",
			};
			var sum_amtColSetting = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisBranchNoGroup",//窗体菜单名称找出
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
				orderIndex = 15,
				operId = "",
			};

            var not_tax_amtColSetting = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisBranchNoGroup",//窗体菜单名称找出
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
                orderIndex = 16,
                operId = "",
            };
            var tax_amtColSetting = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisBranchNoGroup",//窗体菜单名称找出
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
                orderIndex = 17,
                operId = "",
            };

			// A new OperGrantService is created on each call, and both rights checks below use the
			// given operId.
			OperGrantService grantSrv = new OperGrantService();
			if (!grantSrv.SupGrantFlag(operId))
			{
				// Starting from an object outside the list makes Remove a no-op when no sup_name
				// column is found; with duplicates, the last match is the one taken.
				var temp = new t_sys_grid_column_setting();
				foreach (var item in cols)
				{
					if (item.field == "sup_name")
					{
						temp = item;
					}
				}
				cols.Remove(temp);
			}
			List<PriceGrantType> grantType = grantSrv.GetPriceRights(operId);

			// GrantPriceAll and GrantPriceNoCost add the same columns, tax and untaxed amounts
			// included. Without either right, cols keeps only what the caller passed in, minus
			// sup_name if it was removed.
			if (grantType.Contains(PriceGrantType.GrantPriceAll))
			{
				cols.Add(sale_amtColSetting);
				cols.Add(ret_amtColSetting);
				cols.Add(giv_amtColSetting);			
				cols.Add(sum_amtColSetting);
                cols.Add(not_tax_amtColSetting);
                cols.Add(tax_amtColSetting);
            }
			else if (grantType.Contains(PriceGrantType.GrantPriceNoCost))
			{
				cols.Add(sale_amtColSetting);
				cols.Add(ret_amtColSetting);
				cols.Add(giv_amtColSetting);				
				cols.Add(sum_amtColSetting);
                cols.Add(not_tax_amtColSetting);
                cols.Add(tax_amtColSetting);
            }
		}
	}
}
