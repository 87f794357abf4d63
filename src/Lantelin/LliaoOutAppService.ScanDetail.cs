/*
 * Resolves one scanned code into a single item detail for an outbound stock document and returns 1
 * on success or 0 with a message in msg. A code that starts with the configured freshness prefix
 * is parsed first, and any PLU number found replaces the scanned code. The item query is then
 * narrowed by caller parameters, checked by item type and validated. The first item found has its
 * price, code names and optional discount filled in before it becomes the returned DTO.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoOutAppService
    {

        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out LliaoOutDetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;
            #region 得到保鲜码信息
            // The freshness prefix comes from system settings, with "22" as the fallback value.
            string freshno = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);//默认值设置为22
            string pluno = "";
            bool hasFreshPluNo = false, bFreshWgt = false;
            decimal decFreshAmt = 0, dcWgt = 0;
            // Codes without the prefix skip parsing, so the later freshness values keep their zero
            // and false defaults.
            if (!string.IsNullOrEmpty(freshno) && itemNo.StartsWith(freshno)) {
                FreshItemParse(freshno, itemNo.Trim(), ref pluno, ref hasFreshPluNo, ref bFreshWgt, ref decFreshAmt, ref dcWgt);
                if (hasFreshPluNo) {
                    itemNo = pluno;
                }
            }
            #endregion

            List<string> listItemNo = new List<string> { itemNo };
            // Query parameters are optional, and a missing key yields an empty string.
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            string discount = dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "";
            var filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";

            IQueryable<InnerItemInfo> queryableItems;

            // A non-empty requirePlace switches to the item query that carries places.
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryableItems = GetInQueryableItems(stockNo, curOperId, listItemNo);
            }
            else
            {
                queryableItems = GetInQueryableItemsWithPlaces(stockNo, curOperId, listItemNo);
            }


            // Each expression adds its own Where, so all of them must hold.
            var scanWhereExpr = CreateScanWhereExpr(dicQueryParams);
            if (scanWhereExpr != null && scanWhereExpr.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> expr in scanWhereExpr)
                {
                    queryableItems = queryableItems.Where(expr);
                }
            }

            var validItemList = queryableItems.ToList();
            // The item-type filter runs only when exactly one item matched.
            if (validItemList.Count() == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // The type is read before filtering so the rejection message can still name
                    // it.
                    var itemNoType = ((DistinctInnerItemInfo)validItemList[0]).combine_sta;
                    // This is a substring test on a string, so a filter of "12" accepts types "1"
                    // and "2".
                    validItemList = validItemList.Where(x => filterItemNoType.Contains(x.combine_sta)).ToList();
                    if (validItemList.Count == 0)
                    {
                        string itemNoTypeDescr = GetItemNoTypeDesc(itemNoType);

                        msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDescr + "】,不允许" + itemNoTypeDescr + "发生业务！";
                        return 0;
                    }
                }
            }

            List<InnerItemInfo> itemBarcodeList = null;
            // A result of 0 ends the scan, and msg keeps whatever ValidateItems set.
            var validateResult = ValidateItems(validItemList, itemNo, out itemBarcodeList, ref msg);
            if (validateResult == 0)
            {
                return 0;
            }

            var firstItem = GetFirstItem(itemNo, itemBarcodeList, null);
            if (firstItem != null)
            {
                CompletePriceInfo((DistinctInnerItemInfo)firstItem, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName((DistinctInnerItemInfo)firstItem);
                // Convert.ToDecimal throws if discount is not numeric.
                if (!string.IsNullOrEmpty(discount))
                {
                    ((DistinctInnerItemInfo)firstItem).num1 = Convert.ToDecimal(discount);
                }

                detailDTO = Convert2TDetailDTO((DistinctInnerItemInfo)firstItem);
                // The same count, which may be null, is written to both quantities.
                detailDTO.real_qty = count;//相应修改数量
                detailDTO.large_qty = count;//相应修改数量
                // Freshness data is applied after the quantities are set, so it sees the scanned
                // count.
                FreshDeatil(detailDTO, hasFreshPluNo, decFreshAmt, bFreshWgt);
                RefreshScanDetailDTO(detailDTO);//UI可以向paramsDict中添加某些参数。例如满足什么条件出来什么样子的界面等等。

                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }
    }
}
