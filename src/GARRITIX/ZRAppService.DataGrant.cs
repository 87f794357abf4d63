/*
 * Decides whether an operator may see an item's main supplier under data-right grants.
 * CheckDataGrant reduces the operator's rights to one right type and a quoted, comma-joined code
 * list. checkItemNo reads the price_data_grant setting, unpacks that list and matches it against
 * the active item's brand or class code, returning main_supcust on a match and an empty string
 * otherwise.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
	public partial class ZRAppService







	{
		/// <summary>
		/// Returns false only when the operator has no rights; any right of type all wins and
		/// leaves grantData empty.
		/// </summary>
		protected bool CheckDataGrant(string operId, out ESHOP5.Domain.Admin.Contract.DataRightType type, out string grantData)
		{
			// These defaults stand when no typeno or supitem right has codes, so such rights still
			// give type all and true.
			type = ESHOP5.Domain.Admin.Contract.DataRightType.all;
			grantData = string.Empty;
			var rights = _grantSrv.GetDataRights(operId);
			if (!rights.Any())
				return false;
			if (!rights.Any(e => e.dataRightType == ESHOP5.Domain.Admin.Contract.DataRightType.all))
			{
				// Later rights overwrite earlier ones, so the last typeno or supitem right with
				// codes decides type and grantData.
				foreach (var right in rights)
				{
					if (right.dataRightType == ESHOP5.Domain.Admin.Contract.DataRightType.typeno)
					{
						if (right.typeList.Count > 0)
						{
							type = ESHOP5.Domain.Admin.Contract.DataRightType.typeno;
							// Codes ["01","02"] become "'01','02'".
							var typeListStr = right.typeList.Select(e => string.Format("'{0}'", e)).ToList();
							grantData = string.Join(",", typeListStr);
						}
					}
					if (right.dataRightType == ESHOP5.Domain.Admin.Contract.DataRightType.supitem)
					{
						if (right.typeList.Count > 0)
						{
							type = ESHOP5.Domain.Admin.Contract.DataRightType.supitem;
							var typeListStr = right.typeList.Select(e => string.Format("'{0}'", e)).ToList();
							grantData = string.Join(",", typeListStr);
						}
					}
				}
			}
			return true;
		}

		private string checkItemNo(string item_no, string curOperId)
		{
			ESHOP5.Domain.Admin.Contract.DataRightType type;
			string grantData;
			// Grants are enforced only when this setting is "1"; otherwise no supplier is
			// returned.
			var openPriceGrant = _sysSetSrv.GetSystemValByVarId("price_data_grant") == "1";
			var operCheck = CheckDataGrant(curOperId, out type, out grantData);
			if (openPriceGrant)
			{
				if (operCheck)
				{
					// Undoes the quoting from CheckDataGrant: "'01','02'" gives ["01","02"].
					var grantlist = grantData.Split(',');
					for (var i = 0; i < grantlist.Length; i++)
					{
						grantlist[i] = grantlist[i].Replace("'", "");
					}
					// Only active items (status "1") count; a missing item yields an empty string
					// in every branch.
					var iteminfoObj = Repository.t_bd_item_info
						.FirstOrDefault(p => p.item_no == item_no && p.status == "1");
					if (type == ESHOP5.Domain.Admin.Contract.DataRightType.typeno)
					{
						var brandrule = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit");
						// With this setting the whole brand must equal a granted code; otherwise
						// its first two characters or first character may match, so brand "015"
						// passes on grant "01".
						if (brandrule == "1")
						{
							if (iteminfoObj == null)
								return string.Empty;
							if (Array.IndexOf(grantlist, iteminfoObj.item_brand) != -1)
								return iteminfoObj.main_supcust;
							else
								return string.Empty;
						}
						else
						{
							if (iteminfoObj == null)
								return string.Empty;
							// A one-character brand matches by its only character.
							if (!string.IsNullOrEmpty(iteminfoObj.item_brand) && (Array.IndexOf(grantlist, iteminfoObj.item_brand.Substring(0, Math.Min(2, iteminfoObj.item_brand.Length))) != -1
								|| Array.IndexOf(grantlist, iteminfoObj.item_brand.Substring(0, 1)) != -1))
								return iteminfoObj.main_supcust;
							else
								return string.Empty;
						}
					}
					else if (type == ESHOP5.Domain.Admin.Contract.DataRightType.supitem)
					{
						if (iteminfoObj == null)
							return string.Empty;
						// Class "0312" passes on grant "03" or "0".
						if (Array.IndexOf(grantlist, iteminfoObj.item_clsno.Substring(0, 2).Trim()) != -1
								|| Array.IndexOf(grantlist, iteminfoObj.item_clsno.Substring(0, 1)) != -1)
							return iteminfoObj.main_supcust;
						else
							return string.Empty;
					}
					else if (type == ESHOP5.Domain.Admin.Contract.DataRightType.all)
					{
						if (iteminfoObj == null)
							return string.Empty;
						return iteminfoObj.main_supcust;
					}
				}
				else
				{
					return string.Empty;
				}
			}
			else
			{
				return string.Empty;
			}
			// Reached only for a right type outside the three handled.
			return string.Empty;
		}
	}
}
