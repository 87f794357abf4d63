/*
 * Resolves one scanned code into a detail DTO for the receipt scan. If the code starts with the
 * configured fresh-item prefix, it is first parsed into a base item number and a weight or price.
 * The item is then queried for the stock location, narrowed by the caller's filter expressions and
 * by an excluded item-number type, and validated. With isCTMOpen set, the quantity of a
 * combination item is divided by its component count. The chosen item gets its price, code-name
 * and discount filled in, is converted, and receives its quantity and fresh fields. Returns 1 with
 * detailDTO set, or 0 with msg explaining the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 多业态退货服务
    /// </summary>
    /// <remarks>多业态退货的业务逻辑扩展类，提供退货的多种业务。</remarks>
    public partial class DYKTAppService
    {
        /// <summary>
        /// 回单扫描：数据库查询
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="count"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="detailDTO"></param>
        /// <param name="msg"></param>
        /// <returns>0：失败或退出，1：成功</returns>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out DYKTDetailDTO detailDTO, ref string msg)
        {
            #region 初始化
            List<InnerItemInfo> retItems;
            #endregion

            // detailDTO stays null on every early return, so callers must check the result code
            // before using it.
            detailDTO = null;
            var freshItemPrix = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);

            //目前仅是处理鲜活商品经营
            #region 获取条码信息 处理鲜活商品
            var preItemNo = "";
            var freshFlag = false;
            bool isMatchFresh = false;
            decimal fpriceOrWeight = 0;
            decimal tmpCount = 0;
            if (!string.IsNullOrEmpty(freshItemPrix) && itemNo.StartsWith(freshItemPrix))
            {
                // Parsing uses the trimmed code. On a match, itemNo becomes the base item number
                // for every later lookup, while tmpCount and fpriceOrWeight are kept for the
                // quantity steps at the end.
                FreshItemParse(freshItemPrix, itemNo.Trim(), out preItemNo, out isMatchFresh, out freshFlag, out tmpCount, out fpriceOrWeight);
                if (isMatchFresh)
                {
                    itemNo = preItemNo;
                }
            }
            #endregion

            #region 查询商品信息

            // tmpItemNo keeps the scanned or fresh-parsed number. Validation may switch to another
            // item, and the two are then compared for the combination lookup.
            var tmpItemNo = itemNo;
            var itemNos = new List<string> { itemNo };
            // Missing keys default to an empty string or false. A key present with a null value
            // also converts to an empty string or false.
            var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            var discount = dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "";
            var filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            var isCTMOpen = dicQueryParams.ContainsKey("isCTMOpen") ? Convert.ToBoolean(dicQueryParams["isCTMOpen"]) : false;

            //根据场地获取商品信息（需要考虑到场地只能输入一个）
            var results = string.IsNullOrEmpty(requirePlace) ? GetInQueryableItems(stockNo, curOperId, itemNos) : GetInQueryableItemsWithPlaces(stockNo, curOperId, itemNos);
            var whereReturnLambdas = CreateScanWhereExpr(dicQueryParams);
            if (whereReturnLambdas != null && whereReturnLambdas.Count > 0)
            {
                foreach (var item in whereReturnLambdas)
                {
                    // Each expression adds another Where, so the filters combine with AND before
                    // the single ToList runs the query.
                    results = results.Where(item);
                }
            }
            var items = results.ToList();
            // The type filter applies only when exactly one row came back. With several rows, all
            // of them go to validation unfiltered.
            if (items.Count() == 1)
            {
                #region 指定商品类型进行过滤
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    items = items.Where(i => i.item_no_type != filterItemNoType).ToList();
                    if (items.Count == 0)
                    {
                        var typeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + typeDesc + "】,不允许" + typeDesc + "发生业务！";
                        return 0;
                    }
                }
                #endregion
            }
            // The overload chosen by isCTMOpen also receives stockNo. Both fill retItems, and on
            // failure they return 0 and set msg.
            var ret = isCTMOpen
                ? ValidateItems(items, itemNo, stockNo, out retItems, ref msg)
                : ValidateItems(items, itemNo, out retItems, ref msg);
            if (ret == 0) return 0;
            #endregion

            #region 把预读信息回填到明细里
            if (isCTMOpen)
            {
                var combNum = (decimal)1;
                // The first validated item's number replaces itemNo, so the price and detail steps
                // below use that item.
                if (retItems.Count() > 0) itemNo = retItems.FirstOrDefault().item_no;
                if (!string.IsNullOrEmpty(tmpItemNo) && tmpItemNo != itemNo)
                {
                    var combInfo = from c in Repository.t_bd_item_combsplit
                                   join b in Repository.t_bd_item_info on c.comb_item_no equals b.item_no
                                   select new { c, b };
                    // Finds the split record of the scanned item whose combination item has
                    // combine_sta "4"; a null item_qty counts as 1. Example: an item_qty of 6 and
                    // a count of 12 give a count of 2. A null count stays null.
                    var combInfos = combInfo.Where(b => b.b.combine_sta == "4" && b.c.item_no == tmpItemNo).Select(c => c.c.item_qty ?? 1);
                    if (combInfos.Count() > 0) combNum = combInfos.FirstOrDefault();
                    count = count / combNum;
                }
            }
            var distinctItem = GetFirstItem(itemNo, retItems);
            // For a fresh barcode flagged by the parser, the barcode's value replaces count,
            // overriding any division above.
            if (isMatchFresh && freshFlag)
            {
                count = fpriceOrWeight;
            }
            if (distinctItem == null)
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
            CompletePriceInfo(distinctItem, stockNo, dicQueryParams, curOperId, curBranchNo);
            CompleteProCodeName(distinctItem);
            // discount is written after price completion, so it overwrites num1. A non-numeric
            // string throws a FormatException.
            if (!string.IsNullOrEmpty(discount))
            {
                distinctItem.num1 = Convert.ToDecimal(discount);
            }
            detailDTO = Convert2TDetailDTO(distinctItem);
            // real_qty is set after conversion, then FreshDeatil and RefreshScanDetailDTO adjust
            // the DTO in that order.
            detailDTO.real_qty = count;
            FreshDeatil(detailDTO, isMatchFresh, tmpCount, freshFlag);
            RefreshScanDetailDTO(detailDTO);
            return 1;
            #endregion
        }
    }
}
