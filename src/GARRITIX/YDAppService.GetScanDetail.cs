/*
 * Resolves a scanned code into a single detail line for the given stock, returning 1 with
 * detailDTO filled or 0 with msg set. A fresh-goods prefix may first swap the code for the parsed
 * item number and supply a quantity. The item query is then built, narrowed by the filters from
 * CreateScanWhereExpr and run once. A single match is checked against the disallowed item type,
 * and the rows are validated. With three-way matching on, the quantity is converted through the
 * combine/split table before prices, discount and fresh values are applied.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 要货单application service实现
    /// </summary>
    public partial class YDAppService
    {
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out YDDetailDTO detailDTO, ref string msg)
        {
            //通过扫描条码查询细单
            detailDTO = null;

            // Filled only through the out parameter of ValidateItems; it is the list GetFirstItem
            // picks from.
            List<InnerItemInfo> scanedItems = null;

            string isFreshNOScale = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);      //生鲜变价标识
            string freshItemNo = "";
            bool isFreshItem = false;
            bool isFreshUseMoney = false;
            decimal money = 0;
            decimal count2 = 0;
            // itemNo must be non-null here, since StartsWith is called on it whenever the prefix
            // setting is non-empty.
            if (!string.IsNullOrEmpty(isFreshNOScale) && itemNo.StartsWith(isFreshNOScale))
            {
                FreshItemParse(isFreshNOScale, itemNo.Trim(), ref freshItemNo, ref isFreshItem, ref isFreshUseMoney, ref money, ref count2);
                if (isFreshItem)
                {
                    itemNo = freshItemNo;
                }
            }

            // Keeps the code as scanned (after fresh parsing), because validation may later
            // replace itemNo; the two are compared in the three-way-match branch.
            string tmpItemNo = itemNo;

            var tmpItemNos = new List<string> { itemNo };
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");   //按上次实际交易价
            string discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : ""); //商品折扣率
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : ""); //门店不允许的商品状态
            bool isCTMOpen = dicQueryParams.ContainsKey("isCTMOpen") ? Convert.ToBoolean(dicQueryParams["isCTMOpen"]) : false; //是否启用三单匹配

            IQueryable<InnerItemInfo> invQueryable;
            // A non-empty requirePlace selects the place-aware query; both variants receive the
            // same single-code list.
            if (string.IsNullOrEmpty(requirePlace))
            {
                invQueryable = this.GetInQueryableItems(stockNo, curOperId, tmpItemNos);
            }
            else
            {
                invQueryable = this.GetInQueryableItemsWithPlaces(stockNo, curOperId, tmpItemNos);
            }
            var whereFuncLst = this.CreateScanWhereExpr(dicQueryParams);
            if (whereFuncLst != null && whereFuncLst.Count > 0)
            {
                foreach (var whereFunc in whereFuncLst)
                {
                    // Each filter is appended to the deferred query; nothing reaches the database
                    // until ToList below.
                    invQueryable = invQueryable.Where(whereFunc);
                }
            }
            List<InnerItemInfo> tmpInnerItems = invQueryable.ToList();
            // The item-type filter runs only when exactly one row matched; with zero or several
            // rows it is skipped and validation decides.
            if (tmpInnerItems.Count() == 1)//商品品牌类型过滤
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    tmpInnerItems = tmpInnerItems.Where(t => t.item_no_type != filterItemNoType).ToList();
                    if (tmpInnerItems.Count == 0)
                    {
                        string typeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + typeDesc + "】,不允许" + typeDesc + "发生业务！";
                        return 0;
                    }
                }
            }

            //验证商品是否可用
            int rstValidate = !isCTMOpen ? this.ValidateItems(tmpInnerItems, itemNo, out scanedItems, ref msg) : this.ValidateItems(tmpInnerItems, itemNo, stockNo, out scanedItems, ref msg);
            // ValidateItems has already written the reason into msg, so it is returned unchanged.
            if (rstValidate == 0)
            {
                return 0;//未找到商品
            }

            if (isCTMOpen)
            {
                decimal prdNum = 1;
                if (scanedItems.Count() > 0)
                {
                    // Takes the item number of the first validated row, which may differ from the
                    // scanned code.
                    itemNo = ((DistinctInnerItemInfo)scanedItems.FirstOrDefault()).item_no;
                }

                // When the scanned code resolved to another item, the quantity is divided by the
                // item_qty of a split row whose combined item has combine_sta "4"; e.g. count 12
                // with item_qty 6 gives 2, and a null count stays null.
                if (!string.IsNullOrEmpty(tmpItemNo) && tmpItemNo != itemNo)
                {
                    var prdNums = from c in this.Repository.t_bd_item_combsplit
                                  join b in this.Repository.t_bd_item_info on c.comb_item_no equals b.item_no
                                  where b.combine_sta == "4" && c.item_no == tmpItemNo
                                  select c.item_qty ?? 1;
                    if (prdNums.Count() > 0)
                    {
                        prdNum = prdNums.FirstOrDefault();
                    }
                    count = count / prdNum;
                }
            }

            //把商品转换成详细品位
            DistinctInnerItemInfo item = (DistinctInnerItemInfo)GetFirstItem(itemNo, scanedItems, null);

            //优先使用生鲜金额计算数量
            if (isFreshItem && isFreshUseMoney)
            {
                // A quantity derived from the fresh amount overrides the passed count, including
                // any split conversion above.
                count = count2;
            }
            if (item != null)
            {
                //读取标准售价包括会员价
                CompletePriceInfo(item, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(item);

                if (!string.IsNullOrEmpty(discount))
                {
                    // A non-empty discount parameter replaces num1 after the price lookup and must
                    // parse as a decimal.
                    item.num1 = Convert.ToDecimal(discount);
                }

                detailDTO = Convert2TDetailDTO(item);
                // real_qty is set before FreshDeatil so the fresh handling sees the final quantity
                // together with money.
                detailDTO.real_qty = count;

                FreshDeatil(detailDTO, isFreshItem, money, isFreshUseMoney);
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            else
            {
                // Reached when validation succeeded but GetFirstItem found no row for itemNo.
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }
    }
}
