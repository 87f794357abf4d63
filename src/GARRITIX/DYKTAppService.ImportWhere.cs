/*
 * Builds the filters applied to items during import. When the TradeVersions setting is "A", it
 * excludes every component item of combination items whose combine_sta is "4"; otherwise it
 * returns the empty list from CreateBaseWhereExpr.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Transactions;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
	public partial class DYKTAppService
	{
		protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
		{
			string versionA = sysSetSrv.GetSystemValByVarId("TradeVersions", null, true);
			if (versionA == "A")
			{
				List<Expression<Func<InnerItemInfo, bool>>> whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();
				// The component numbers are loaded with ToList before the lambda captures them, so
				// Contains tests against this fixed in-memory list.
				var itemList = (from i in this.Repository.t_bd_item_info
					join c in this.Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
					where i.combine_sta == "4"
					select c.item_no).ToList();
				whereExprs.Add(t => !itemList.Contains(t.item_no));
				return whereExprs;
			}
			else
			{
				return CreateBaseWhereExpr(dicQueryParams);
			}
		}
		/// <summary>
		/// dicQueryParams is not read; the list stays empty.
		/// </summary>
		private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
		{
			List<Expression<Func<InnerItemInfo, bool>>> whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();
			return whereExprs;
		}
		









	}
}
