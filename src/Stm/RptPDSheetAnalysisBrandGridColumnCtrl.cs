/*
 * Adds up to four amount columns to a report grid after the base column handling, based on the
 * operator's price rights. The full right adds all four columns. Otherwise the cost pair and the
 * sale-price pair are each added only under their own right, and with none of these rights no
 * column is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
	public class RptPDSheetAnalysisBrandGridColumnCtrl : BaseGridColumnCtrl
	{
		/// <summary>
		/// The base runs first, then columns are appended to cols; entries already in the list are
		/// not replaced or reordered.
		/// </summary>
		public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
		{
			base.DealColumnsWithOperRights(operId, cols);

			var OperGrantService_ = new OperGrantService();

			// The orderIndex values 5, 7, 11 and 12 set where these columns sit among the others,
			// whatever order they are appended in below.
			var check_amt = new t_sys_grid_column_setting()
			{
				flag = "RptPDSheetAnalysisBrand",
				field = "check_amt",
				title = "盘点金额(成本价)",
				width = 150,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "",
				isPrint = "1",
				styler = "",
				orderIndex = 5,
				operId = ""
			};

			var check_sale_amt = new t_sys_grid_column_setting()
			{
				flag = "RptPDSheetAnalysisBrand",
				field = "check_sale_amt",
				title = "盘点金额(售价)",
				width = 130,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "",
				isPrint = "1",
				styler = "",
				orderIndex = 7,
				operId = ""
			};

			var balance_amt = new t_sys_grid_column_setting()
			{
				flag = "RptPDSheetAnalysisBrand",
				field = "balance_amt",
				title = "盈亏金额(成本价)",
				width = 150,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "",
				isPrint = "1",
				styler = "",
				orderIndex = 11,
				operId = ""
			};

			var balance_sale_amt = new t_sys_grid_column_setting()
			{
				flag = "RptPDSheetAnalysisBrand",
				field = "balance_sale_amt",
				title = "盈亏金额(售价)",
				width = 130,
				align = "right",
				halign = "center",
				formatter = "amount",
				editor = "",
				sortable = "1",
				hidden = "0",
				checkbox = "",
				isPrint = "1",
				styler = "",
				orderIndex = 12,
				operId = ""
			};

			var priceGrantTypes = OperGrantService_.GetPriceRights(operId);
			// The combined right adds everything at once. The else branch can also add all four
			// when both narrower rights are held, in the order check_amt, balance_amt,
			// check_sale_amt, balance_sale_amt.
			if (priceGrantTypes.Contains(PriceGrantType.AmtAndPurAndSaleAmt))
			{
				cols.Add(check_amt);
				cols.Add(check_sale_amt);
				cols.Add(balance_amt);
				cols.Add(balance_sale_amt);
			}
			else
			{
				if (priceGrantTypes.Contains(PriceGrantType.AmtAndPurAmt))
				{
					cols.Add(check_amt);
					cols.Add(balance_amt);
				}
				if (priceGrantTypes.Contains(PriceGrantType.AmtAndSaleAmt))
				{
					cols.Add(check_sale_amt);
					cols.Add(balance_sale_amt);
				}
			}
		}
	}
}
