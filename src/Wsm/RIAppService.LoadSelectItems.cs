/*
 * Loads the items a user can pick for a request. It first chooses a SQL query by type and turns
 * the item number into a LIKE pattern. The list comes from a cache entry keyed on that pattern, id
 * and type, or else from running the query with @branchno and @itemno. It then drops combined and
 * seasonal rows, sorts and converts the list, and may fill batch dates. Finally total is set to
 * the count of returned items.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Quartz;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Infrastructure.Cache;

namespace EVMETOR.ESHOP5.Application.Wsm
{

	public partial class RIAppService
	{
		public override List<RIItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
		{
			var result = new List<RIItemDTO>();
			total = 0;
			string strWhere;
			// Any type other than "cls", "brand" or "supply" leaves the SQL text empty.
			switch (type)
			{
				case "cls":
					strWhere = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
					break;
				case "brand":
					strWhere = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
					break;
				case "supply":
					strWhere = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
					break;
				default:
					strWhere = "";
					break;
			}
			//如果是其他条件查询商品一定要求精确
			var itemno = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
			var boolItemExack = false;
			if (dicQueryParams.ContainsKey("isItemExactMatch")) { boolItemExack = SIConverter.TryBool(dicQueryParams["isItemExactMatch"]); }
			//扫描枪扫描时 只有13位数字才是条码
			if (!string.IsNullOrEmpty(itemno) && !SIConverter.IsHasChinese(itemno) && itemno.Trim().Length == 13) { }
			else
			{
				// With exact match requested, itemno is used as typed; the 13-character barcode
				// case is never wrapped either. Otherwise "1234567890" (10 characters, no Chinese)
				// becomes "1234567890%", while "abc" becomes "%abc%" and an empty value "%%".
				if (!boolItemExack)
				{
					if (!string.IsNullOrEmpty(itemno) && itemno.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemno))
					{
						//10位及以上只做尾部模糊匹配
						itemno = itemno + "%";
					}
					else
					{
						itemno = "%" + itemno + "%";
					}
				}
			}

			var sqlParams = new List<SqlParameter>() { new SqlParameter("@branchno", stockNo), new SqlParameter("@itemno", itemno) };


			List<RIItemDTO> list = null;
			// The key uses the pattern, not the raw input, so exact and fuzzy searches for the
			// same number use different entries.
			if (this._cache.Get("RI_"+ itemno+ "_"+ id + "_"+ type+ "_ItemListCache") != null)
			{
				list = this._cache.Get("RI_" + itemno + "_" + id + "_" + type + "_ItemListCache") as List<RIItemDTO>;
			}
			if (list == null)
			{
				list = Repository.Database.SqlQuery<RIItemDTO>(strWhere, sqlParams.ToArray()).ToList();
			}
			else
			{
				// A cache hit is used once: the entry is removed, so the next identical call
				// queries the database.
				this._cache.Remove("RI_" + itemno + "_" + id + "_" + type + "_ItemListCache");
			}

			// Keeps only rows whose combine_sta is not "8" and whose SeasonalGoods is "0".
			list = list.FindAll(x => x.combine_sta != "8");
			list = list.FindAll(x => x.SeasonalGoods == "0");

			list = SortList(list, dicQueryParams);
			list = Convert2ItemDTO_New(list);

			//获取批次日期与商品相关联
			var t = new
			{
				itemNos = list.Select(x => x.item_no).ToList(),
				currentBranchNo = currentBranchNo
			};
			// Batch rows match when the first four characters of branch_no equal currentBranchNo;
			// they are loaded once for all items, even when the setting below is off.
			var sBranchList = this.Repository.t_im_barcode_stock.Where(y => y.branch_no.Substring(0, 4) == currentBranchNo && t.itemNos.Contains(y.item_no)).ToList();
			if (sysSetSrv.GetSystemValByVarId("item_batch_date", "0") == "1")//0否 1是
			{
				foreach (var item in list)
				{
					if (item.stock_type == "P")
					{
						// Sorting by valid_date descending puts the batch with the latest expiry
						// at index 0.
						var batListTemp = sBranchList.Where(b => b.item_no == item.item_no).OrderByDescending(b => b.valid_date).ToList();
						if (batListTemp.Count > 0)
						{
							item.item_barcode = batListTemp[0].item_barcode;
							item.produce_date = Convert.ToDateTime(batListTemp[0].produce_date).ToString("yyyy-MM-dd");
							item.valid_date = Convert.ToDateTime(batListTemp[0].valid_date).ToString("yyyy-MM-dd");
						}
					}
				}
			}
			
			// When no items remain, total stays 0 and an empty list is returned.
			if (list != null && list.Count > 0)
			{
				total = list.Count;
				result.AddRange(list);
			}
			return result;
		}

	}
}
