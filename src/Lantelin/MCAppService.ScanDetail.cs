/*
 * Resolves a scanned barcode into one detail DTO for the given stock and operator, and supplies
 * the extra SQL filter used when items are queried. The scanned code is first checked against the
 * configured fresh-item prefix. Matching items are then looked up (with storage places when
 * requirePlace is given), narrowed by filter expressions and an item-type rule, and validated. The
 * first remaining item gets its price and code names completed and is converted to a DTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;


namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MCAppService
    {
        #region 扫码处理
        /// <summary>
        /// Returns 1 with detailDTO filled, or 0 with msg set; on every 0 path detailDTO stays
        /// null.
        /// </summary>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count,
            Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo, out MCDetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;
            string freshWeightNoTypeVal = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string parseItemNo = "";
            bool bFreshWgt = false;
            bool bFreshAmt = false;
            decimal decFreshWgt = 0;
            decimal decFreshAmt = 0;
            // The item number is replaced by the parsed one only in the weight case, so an
            // amount-type code is looked up as scanned.
            if (!string.IsNullOrEmpty(freshWeightNoTypeVal) && itemNo.StartsWith(freshWeightNoTypeVal))
            {
                FreshItemParse(freshWeightNoTypeVal, itemNo.Trim(),
                    out parseItemNo, out bFreshWgt, out bFreshAmt, out decFreshWgt, out decFreshAmt);
                if (bFreshWgt)
                {
                    itemNo = parseItemNo;
                }
            }

            List<string> barcodes = new List<string> { itemNo };
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            string discount = dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "";
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            // 盘点是否使用了货位  如果使用货位则引用带货位的  
            var items = string.IsNullOrEmpty(requirePlace) ? GetInQueryableItems(stockNo, curOperId, barcodes) : GetInQueryableItemsWithPlaces(stockNo, curOperId, barcodes);

            // Every expression is chained with Where, so an item must satisfy all of them.
            var exprList = CreateScanWhereExpr(dicQueryParams);
            if (exprList != null && exprList.Count > 0)
            {
                foreach (var expr in exprList)
                {
                    items = items.Where(expr);
                }
            }

            List<InnerItemInfo> itemInfos = items.ToList();
            // The item-type filter applies only when exactly one item matched; if that item has
            // the excluded type, the scan fails with a message.
            if (itemInfos.Count() == 1)//仅限维护一条商品数据时，盘点使用
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    itemInfos = itemInfos.Where(s => s.item_no_type != filterItemNoType).ToList();
                    if (itemInfos.Count == 0)
                    {
                        string filterItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + filterItemNoTypeDesc + "】,不允许" + filterItemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }
            List<InnerItemInfo> retItems;
            // Validation may narrow or reorder the list into retItems; a result of 0 returns at
            // once with the message it set.
            int validateRes = ValidateItems(itemInfos, itemNo, out retItems, ref msg);
            if (validateRes == 0)
            {
                return validateRes;
            }

            InnerItemInfo item = GetFirstItem(itemNo, retItems);
            if (item != null)
            {
                CompletePriceInfo(item, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(item);
                if (!string.IsNullOrEmpty(discount))
                {
                    // The discount parameter overrides num1 and must parse as a decimal, or
                    // Convert.ToDecimal throws.
                    item.num1 = Convert.ToDecimal(discount);
                }
                detailDTO = Convert2TDetailDTO(item);
                // The scanned count is set after conversion, before fresh weight data and the
                // final refresh are applied.
                detailDTO.real_qty = count;

                FreshDeatil(detailDTO, bFreshWgt, decFreshWgt, bFreshAmt);
                RefreshScanDetailDTO(detailDTO);

                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }


        #region SQL
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // Keeps items whose sale_flag is not '2' and whose item_stock or combine_sta is '1'.
            // It also drops any item listed in a combsplit row whose combined item has combine_sta
            // '4'.
            string extraWhereSql = "  and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1')  ";
            //排除拆零商品
            extraWhereSql += "  and NOT exists(SELECT TOP 1 1 from t_bd_item_info i left join t_bd_item_combsplit c on c.comb_item_no = i.item_no WHERE c.item_no = ii.item_no and i.combine_sta = '4'  )    ";
            return extraWhereSql;
        }

        #endregion
        #endregion
    }

}
