/*
 * Adds the report's six amount columns to a caller's grid column list according to an operator's
 * rights, changing the list in place. Each column is built with fixed display settings, sortable
 * "0" and flag RptSaleAnalysisBranch. The supplier name column is dropped for operators without
 * supplier rights. The amount columns are appended only when price rights include GrantPriceAll or
 * GrantPriceNoCost; with neither right the list gets no amount columns.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	/// <summary>
	/// 品类品牌销售分析(按门店) 报表
	/// </summary>
	public class RptSaleAnalysisBranchColumnCtrl:IGridColumnCtrl
	{
		/// <summary>
		/// 根据控制表t_sys_grid_column_setting列设置,
		/// 再根据用户操作权限grant_oper_ref_object, 输出用户能够查看的货品列及其属性
		/// </summary>
		/// <param name="operId"></param>
		/// <param name="cols"></param>
		public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
		{
			// orderIndex sets each added column's place among the columns already in cols; the
			// amount columns use 7, 9, 11 and 15 to 17.
			var sale_amtColSetting = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisBranch",//窗体菜单名称找出
				field = "sale_amt",
				title = "销售金额",
				width = 100,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "0",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 7,
				operId = "",
			};
			var ret_amtColSetting = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisBranch",//窗体菜单名称找出
				field = "ret_amt",
				title = "退货金额",
				width = 100,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "0",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 9,
				operId = "",
			};
			var giv_amtColSetting = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisBranch",//窗体菜单名称找出
				field = "giv_amt",
				title = "赠送金额",
				width = 100,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "0",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 11,
				operId = "",
			};
			var sum_amtColSetting = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisBranch",//窗体菜单名称找出
				field = "sum_amt",
				title = "金额小计",
				width = 80,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "0",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 15,
				operId = "",
			};

			var not_tax_amtColSetting = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisBranch",//窗体菜单名称找出
				field = "not_tax_amt",
				title = "不含税金额",
				width = 80,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "0",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 16,
				operId = "",
			};
			var tax_amtColSetting = new t_sys_grid_column_setting
			{
				flag = "RptSaleAnalysisBranch",//窗体菜单名称找出
				field = "tax_amt",
				title = "税额",
				width = 80,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "0",
				hidden = "0",
				checkbox = "0",
				isPrint = "1",
				styler = "",
				orderIndex = 17,
				operId = "",
			};

			// SupGrantFlag returning false means the operator may not see supplier data, so the
			// sup_name column is removed.
			OperGrantService grantSrv = new OperGrantService();
			if (!grantSrv.SupGrantFlag(operId))
			{
				// temp starts as a new object that is not in the list, so Remove changes nothing
				// when no sup_name column exists. If several exist, only the last one found is
				// removed.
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
			// Both rights add the same six columns, so an operator with either one sees every
			// amount column, tax included.
			List<PriceGrantType> grantType = grantSrv.GetPriceRights(operId);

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
