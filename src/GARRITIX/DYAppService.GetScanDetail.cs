/*
 * Turns a scanned code into one filled document-line DTO, returning 1 on success or 0 with msg
 * set. Codes that start with the fresh-produce prefix from system settings are parsed first, which
 * can swap in another item number and supply a weight and price. The item query can include
 * pick-up places, and the caller's extra conditions are added to it. It is then narrowed by item
 * number type and validated. With counter management on, the quantity is converted between the
 * scanned component and its combination item before pricing and DTO conversion.
 */
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class DYAppService
    {
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out DYDetailDTO detailDTO, ref string msg)
        {
            #region 初始化
            detailDTO = null;
            List<InnerItemInfo> iinfo = null;
            var freshno = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);//生鲜前缀码
            var newitemNo = ""; //商品编号
            bool flag = false;
            bool hasCheckWeight = false;
            decimal weight = 0;
            decimal price = 0;
            // Parsing runs only for codes with the prefix, and the code is replaced only when flag
            // reports that parsing succeeded.
            if (!string.IsNullOrEmpty(freshno) && itemNo.StartsWith(freshno))  //生鲜条码解析
            {
                FreshItemParse(freshno, itemNo.Trim(), ref newitemNo, ref flag, ref hasCheckWeight, ref price, ref weight);
                if (flag)
                {
                    itemNo = newitemNo;
                }
            }
            // Keeps the code as it was after fresh parsing, so it can be compared with the item
            // number that validation returns.
            string tmpItemNo = itemNo;

            var itemNos = new List<string>() {itemNo};

            // A missing key yields an empty string, and an empty requirePlace selects the query
            // without pick-up places.
            var requirePlaceStr = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");
            var discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "");
            var filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "");

            var isCTMOpen = dicQueryParams.ContainsKey("isCTMOpen") ? Convert.ToBoolean(dicQueryParams["isCTMOpen"]) : false;  //是否启用柜台管理
            #endregion

            IQueryable<InnerItemInfo> queryItems = null;
            if (string.IsNullOrEmpty(requirePlaceStr))//未启用商品取货地点功能
            {
                queryItems = GetInQueryableItems(stockNo, curOperId, itemNos);
            }
            else//启用商品取货地点功能
            {
                queryItems = GetInQueryableItemsWithPlaces(stockNo, curOperId, itemNos);
            }

            //追加自定义查询条件
            var expressions = CreateScanWhereExpr(dicQueryParams);
            // Each expression is chained with Where, so all of them must hold together.
            if (expressions != null && expressions.Count > 0)
            {
                foreach (var expr in expressions)
                {
                    queryItems = queryItems.Where(expr);
                }
            }

            var items = queryItems.ToList();
            // The item-number-type filter runs only when exactly one item matched; with several
            // matches it is skipped and ValidateItems decides.
            if (items.Count() == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    items = items.Where(p => p.item_no_type != filterItemNoType).ToList();
                    if (items.Count == 0)
                    {
                        var itemTypeStr = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + itemTypeStr + "】,不允许" + itemTypeStr + "发生业务！";
                        return 0;
                    }
                }
            }
            // A zero result is returned straight away, and msg keeps whatever ValidateItems wrote.
            var result = isCTMOpen ? ValidateItems(items, itemNo, stockNo, out iinfo, ref msg) : ValidateItems(items, itemNo, out iinfo, ref msg);

            if (result == 0)
            {
                return 0;
            }
            if (isCTMOpen)//对于启用柜台管理，前提支持单品不支持组合商品
            {
                decimal count1 = 1;
                if (iinfo.Count() > 0)
                    itemNo = iinfo.Select(p => p.item_no).FirstOrDefault();
                // A differing item number means validation resolved the scanned code to another
                // item, so the quantity must be converted.
                if (!string.IsNullOrEmpty(tmpItemNo) && tmpItemNo != itemNo)//扫的是单品
                {
                    var q4 = Repository.t_bd_item_combsplit.Join(Repository.t_bd_item_info, c => c.comb_item_no, b => b.item_no, (c, b) => new { c, b })
                                .Where(x => x.b.combine_sta == "4" && x.c.item_no == tmpItemNo)
                                .Select(p => p.c.item_qty ?? 1);

                    if (q4.Count() > 0)
                        count1 = q4.FirstOrDefault();
                    // A null item_qty counts as 1, and with no matching status "4" combination row
                    // count1 stays 1. If item_qty is 6, a count of 12 becomes 2. A null count
                    // stays null.
                    count = count / count1;
                }
            }
    
            var itemInfo = GetFirstItem(itemNo, iinfo, null);

            // For weighed fresh codes the parsed weight replaces count, overriding any counter
            // conversion above.
            if (hasCheckWeight && flag)
            {
                count = weight;
            }
            if (itemInfo != null)
            {
                // Pricing is completed before the discount overwrites num1 and before conversion,
                // so the DTO carries both.
                CompletePriceInfo(itemInfo, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(itemInfo);
                if (!string.IsNullOrEmpty(discount))
                {
                    itemInfo.num1 = Convert.ToDecimal(discount);
                }
                detailDTO = Convert2TDetailDTO(itemInfo);
                // real_qty is set after conversion so the computed count wins over any quantity
                // the conversion copied.
                detailDTO.real_qty = count;
                FreshDeatil(detailDTO, flag, price, hasCheckWeight);
                RefreshScanDetailDTO(detailDTO);
                return 1;//说明只查询到一条数据，要将这条数据填充到单据明细DTO中，下一步用作新增单据明细操作
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }
    }
}
