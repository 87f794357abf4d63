/*
 * Builds deferred item queries for the goods-division guide, all starting from
 * GetAllQueryableItems for a stock and operator. GetItemsByBaseWhere adds the optional "itemNo"
 * keyword filter and keeps only items whose item_stock is "1". The brand and supplier methods
 * narrow that base query further by an id. Every step returns an IQueryable, so the filters
 * combine into one query that runs only when the caller enumerates it.
 */
using System;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 分货指引查询
    /// </summary>
    public partial class DivisionOfGoodsGuideAppService
    {
        protected IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo,Dictionary<string, object> dicQueryParams,string curOperId,string curBranchNo)
        {
            var lst = GetItemsByBaseWhere(stockNo,dicQueryParams,curOperId,curBranchNo);
            // A blank or whitespace id leaves the base query unfiltered.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The "brand_one_level_6bit" setting, defaulting to "0", decides the match mode:
                // "1" means an exact brand match, anything else a prefix match, so id "12" matches
                // brand "1234".
                var param = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(param))
                {
                    lst = lst.Where(i => i.item_brand == id);
                }
                else
                {
                    lst = lst.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }
            }
            return lst;
        }

        protected IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams,string curOperId,string curBranchNo)
        {
            var lst = GetItemsByBaseWhere(stockNo,dicQueryParams,curOperId, curBranchNo);
            // A blank id returns every stocked item for any supplier.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                lst = lst.Where(i => i.main_supcust == id);
            }
            return lst;
        }

        protected IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams,string curOperId,string curBranchNo)
		{
			// When the dictionary has no "itemNo" key, an empty keyword is passed, so no keyword
			// filter is applied.
			var lst = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, Convert.ToString(dicQueryParams.ContainsKey("itemNo")?dicQueryParams["itemNo"]:""));
			lst = lst.Where(i => i.item_stock == "1");
			return lst;
		}

        protected IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            var lst = GetAllQueryableItems(stockNo, curOperId);
            string queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrEmpty(itemNo.Trim()) ? itemNo.Trim() : "";
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrEmpty(queryText.Trim()))
            {
                return lst;
            }
            // The keyword matches as a substring of the number, sub-number, supplier, remark,
            // barcode or name. The nullable columns are null-checked first. For example, "69"
            // matches barcode "6901234".
            lst = lst.Where(i => i.item_no.Contains(queryText) || i.item_subno.Contains(queryText) || i.item_supcust != null && i.item_supcust.Contains(queryText) || i.item_rem != null && i.item_rem.Contains(queryText) || i.item_barcode != null && i.item_barcode.Contains(queryText) || i.item_name != null && i.item_name.Contains(queryText));
            return lst;
        }

    }
}
