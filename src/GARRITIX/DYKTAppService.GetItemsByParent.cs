/*
 * Resolves an entered item code into one item DTO for a stock location, reading its options from
 * the query dictionary. A code that starts with the fresh-item prefix from system settings may be
 * rewritten, and its parsed quantity and amount are passed on to getItemsEx. Candidates are
 * queried, narrowed by extra expressions, capped, validated and deduplicated. The method returns 0
 * when nothing usable is found, 1 when itemDTO is filled, and otherwise the number of distinct
 * candidates for the caller to choose from. getItemsEx completes price and promotion data, then
 * converts and adjusts the DTO.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Web;
using Gma.QrCodeNet.Encoding;
using System.Drawing.Imaging;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService
    {

        #region 调用时不校验用户控铺权限代码
        public int GetItemsByParent(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out DYKTItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            // When a key is missing, the defaults are non-exact matching, a 200-row cap, empty
            // strings and no direct opening.
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? queryParams["isItemExactMatch"].TryBool() : false; //是否严格精确匹配商品编号
            int iMaxPopPageSize = queryParams.ContainsKey("popPageSizeSet") ? queryParams["popPageSizeSet"].TryInt() : 200;   //超过最大行数时弹出选择框
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : "");
            string requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? queryParams["requirePlace"] : "");
            string discount = Convert.ToString(queryParams.ContainsKey("discount") ? queryParams["discount"] : "");
            bool isCTMOpen = queryParams.ContainsKey("isCTMOpen") ? Convert.ToBoolean(queryParams["isCTMOpen"]) : false; //输入商品编号后是否直接打开商品信息界面
            //鲜果换取商品
            String pos_plu_freshno = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string item_no = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0.00m;
            decimal decFreshQty = 0.00m;

            // Only codes starting with the configured prefix are parsed. If parsing flags a fresh
            // item, the decoded item number replaces the entered code for every later lookup.
            if (!string.IsNullOrEmpty(pos_plu_freshno) && itemNo.StartsWith(pos_plu_freshno))
            {
                FreshItemParse(pos_plu_freshno, itemNo.Trim(), out item_no, out bFreshItem, out bFreshWgt, out decFreshAmt, out decFreshQty);
                if (bFreshItem)
                {
                    itemNo = item_no;
                }
            }
            IQueryable<InnerItemInfo> items;
            // A non-empty requirePlace switches to the query that also searches by item name and
            // place.
            if (string.IsNullOrEmpty(requirePlace))
            {
                items = this.GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
            }
            else
            {
                items = this.GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo,isItemExactMatch);
            }
            // Each returned expression is applied with its own Where call, so all conditions must
            // hold together.
            var lstExprs = this.CreateOnItemEnterWhereExpr(queryParams);
            if (lstExprs != null && lstExprs.Count > 0)
            {
                foreach (var expr in lstExprs)
                {
                    items = items.Where(expr);
                }
            }
            // Take limits how many rows are loaded, for example at most 200 by default.
            var itemsList = items.Take(iMaxPopPageSize).ToList();
            if (itemsList.Count == 1)
            {
                // The item-type filter runs only when exactly one row came back. If that row's
                // item_no_type equals filterItemNoType, the list empties, msg names the type and 0
                // is returned.
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    itemsList = itemsList.Where(l => l.item_no_type != filterItemNoType).ToList();
                    if (itemsList.Count() == 0)
                    {
                        var itemNoTypeDesc = this.GetItemNoTypeDesc(filterItemNoType);
                        msg = $"该商品【{itemNo}】属于【{itemNoTypeDesc}】,不允许{itemNoTypeDesc}发生业务！";
                        return 0;
                    }
                }
            }
            // When isCTMOpen is set, the overload that also takes stockNo is used. Either overload
            // fills queryableItems and may set msg.
            int queryItemsCount = !isCTMOpen ? ValidateItems(itemsList, itemNo, out List<InnerItemInfo> queryableItems, ref msg)
                : ValidateItems(itemsList, itemNo, stockNo, out queryableItems, ref msg);
            if (queryItemsCount == 0) return 0;
            var lstDistinctItems = DistinctQueryableItems(queryableItems);
            // With several distinct items, one whose item_no exactly equals the entered code is
            // preferred. For example, entering "100" when "100" and "1001" both match returns 1
            // for "100". Otherwise the count is returned and itemDTO stays null.
            if (lstDistinctItems.Count != 1)
            {
                var distincItemsOfCurSheetRow = lstDistinctItems.FindAll(idi => idi.item_no == itemNo);
                if (distincItemsOfCurSheetRow.Count == 1)
                {
#region getItemsEx
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount,
        bFreshItem, bFreshWgt, decFreshAmt, decFreshQty, distincItemsOfCurSheetRow[0]);
                    return 1;
                    #endregion
                }
                return lstDistinctItems.Count;
            }
                // Exactly one distinct item remains here.
                var distinctItem = lstDistinctItems.First();
#region getItemsEx
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount,
        bFreshItem, bFreshWgt, decFreshAmt, decFreshQty, distinctItem);
                return 1;
            #endregion
        }
        private DYKTItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId=null, string curBranchNo= null, DYKTItemDTO itemDTO = null, string discount=null,
            bool bFreshItem = false,
            bool bFreshWgt = false,
            decimal decFreshAmt = 0,
            decimal decFreshQty = 0, DistinctInnerItemInfo item = null)
        {
            // Price and promotion data are completed on the item before conversion. A non-empty
            // discount overrides num1 before conversion, so that value reaches the DTO.
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);
            if (!string.IsNullOrEmpty(discount))
            {
                item.num1 = Convert.ToDecimal(discount);
            }
            itemDTO = Convert2ItemDTO(item);
            //鲜果换取商品，针对称重商品
            if (bFreshItem && bFreshWgt)
            {
                // For weighed fresh items, the parsed quantity becomes real_qty before FreshItem
                // adjusts it by the exchanged amount.
                itemDTO.real_qty = decFreshQty;
            }
            //根据换取的金额对数量进行修正
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            // RefreshItemDTO runs last, after all quantity adjustments.
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }

    }

    #endregion
}
