/*
 * Returns the main supplier of an active item only when the price_data_grant setting is "1" and
 * the operator's data right covers that item, and returns an empty string otherwise.
 * CheckDataGrant supplies the right type and a comma-separated scope list. The item is then
 * matched against that list by brand or by class-number prefix.
 */
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
	public partial class ReturnGuideAppService
	{
		private string checkItemNo(string item_no, string curOperId)
		{
			DataRightType dataRightType;
			string text;
			bool flag;
			bool flag2;
			string[] array;
			int num;
			t_bd_item_info t_bd_item_info;
			string text3;
			flag = (_sysSetSrv.GetSystemValByVarId("price_data_grant", null, true) == "1");
			flag2 = CheckDataGrant(curOperId, out dataRightType, out text);
			if (flag)
			{
				if (flag2)
				{
					array = text.Split(',');
					num = 0;
					while (num < array.Length)
					{
						// Quotes are stripped so an entry such as '01' compares equal to 01.
						array[num] = array[num].Replace("'", "");
						num++;
					}
					// Only items with status "1" are found, and a missing item yields an empty
					// string in every branch below.
					t_bd_item_info = Repository.t_bd_item_info.FirstOrDefault((t_bd_item_info p) => p.item_no == item_no && p.status == "1");
					if (dataRightType == DataRightType.DepartmentalAudit)
					{
						// When this setting is "1", the whole brand must appear in the list.
						// Otherwise its first two or first one characters are enough: brand "0123"
						// matches entry "01" or "0".
						text3 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
						if (text3 == "1")
						{
							if (t_bd_item_info == null)
							{
								return string.Empty;
							}
							if (Array.IndexOf(array, t_bd_item_info.item_brand) != -1)
							{
								return t_bd_item_info.main_supcust;
							}
							return string.Empty;
						}
						else
						{
							if (t_bd_item_info == null)
							{
								return string.Empty;
							}
							if (!string.IsNullOrEmpty(t_bd_item_info.item_brand) && (Array.IndexOf(array, t_bd_item_info.item_brand.Substring(0, Math.Min(2, t_bd_item_info.item_brand.Length))) != -1 || Array.IndexOf(array, t_bd_item_info.item_brand.Substring(0, 1)) != -1))
							{
								return t_bd_item_info.main_supcust;
							}
							return string.Empty;
						}
					}
					else
					{
						if (dataRightType == DataRightType.ClassifiedAudit)
						{
							if (t_bd_item_info == null)
							{
								return string.Empty;
							}
							// The trimmed first two characters or the first character of the class
							// number must be listed: "0305" matches "03" or "0".
							if (Array.IndexOf(array, t_bd_item_info.item_clsno.Substring(0, 2).Trim()) != -1 || Array.IndexOf(array, t_bd_item_info.item_clsno.Substring(0, 1)) != -1)
							{
								return t_bd_item_info.main_supcust;
							}
							return string.Empty;
						}
						else
						{
							// An unlimited right returns the supplier of any active item.
							if (dataRightType == DataRightType.UnlimitedAudit)
							{
								if (t_bd_item_info == null)
								{
									return string.Empty;
								}
								return t_bd_item_info.main_supcust;
							}
							else
							{
								// Any other right type gets nothing.
								return string.Empty;
							}
						}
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
		}
	}
}
