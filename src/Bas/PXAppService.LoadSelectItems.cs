/*
 * Builds a list of item DTOs for a selection by picking a base query by class, brand or supplier
 * number, de-duplicating it with DistinctQueryableItemsPX and counting the result into total. It
 * then either pages the query or caps it by a system setting, and converts the rows with
 * Convert2ItemDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService
    {
        public List<PXItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, bool isAreaLogin, string areaNo, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<PXItemDTO>();
            total = 0;
            IQueryable<InnerItemInfo> qInnerInfo = null;
            // Only "cls", "brand" and "supply" assign a query, and each helper gets the same id,
            // stock, filter, operator and branch arguments.
            switch (type)
            {
                case "cls":
                    qInnerInfo = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    qInnerInfo = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    qInnerInfo = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            // The cap is applied before de-duplication and counting, so total is at most the
            // configured number when no page is given.
            if (!(pageIndex.HasValue && pageSize.HasValue))
            {
                //没有指定页参数时，只取前200笔返回前台
                string varvalue = _sysSetSrv.GetSystemValByVarId("pop_pagesize_set", "200", true);
                // A setting of zero or less turns the cap off and keeps all rows.
                if (Convert.ToInt32(varvalue) > 0)
                {
                    qInnerInfo = qInnerInfo.OrderBy(p => p.item_no).Take(Convert.ToInt32(varvalue));
                } 
            }

            var qDistinctItems = DistinctQueryableItemsPX(qInnerInfo);
            total = qDistinctItems.Count();

            var qPageData = qDistinctItems;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based, so pageIndex 3 with pageSize 20 skips 40 rows and takes
                // rows 41 to 60 by item_no.
                qPageData = qDistinctItems.OrderBy(i => i.item_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }


            var items = Convert2ItemDTO(qPageData).ToList();
            if (items != null && items.Count > 0)
            {
                result.AddRange(items);
            }

            return result;

        }
    }
}
