/*
 * Turns a scanned or typed item code into one item record for the purchase document, and adds the
 * supplier name to scanned detail lines. GetItems reads its options from the query dictionary. It
 * splits fresh-produce barcodes into an item code plus price and weight data, then builds a base
 * query and narrows it with extra filters. After capping, validating and deduplicating the
 * results, it passes a single match to getItemsEx. GetScanDetailAfter runs the base handling
 * first, then fills in the supplier number and name from the supplier table.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 进货（单）
    /// </summary>
    public partial class JOAppService
    {
        /// <summary>
        /// 重写获取项信息的方法
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out JOItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            // Missing keys fall back to defaults: no exact match and at most 200 rows.
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;


            string itemNo = (queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            string filterItemNoType = (queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");
            string requirePlace = (queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");
            string discount = (queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "");

            #region 生鲜商品码定义
            // The fresh barcode prefix comes from the pos_plu_freshno system setting, with "22" as
            // the default.
            string fresh = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string sitemNo = "";
            bool freshItem = false;
            bool bFreshWgt = false; //指示生鲜条码是否按重量
            decimal decFreshAmt = 0;        //生鲜条码价格
            decimal decFreshQty = 0;
            // The empty-prefix check matters because StartsWith("") is true for every code.
            if (!string.IsNullOrEmpty(fresh) && itemNo.StartsWith(fresh))
            {
                FreshItemParse(fresh, itemNo.Trim(), ref sitemNo, ref freshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);

                if (freshItem)
                {
                    // From here on, the query and any error message use the inner item code, not
                    // the full barcode.
                    itemNo = sitemNo;
                }
            }
            #endregion

            IQueryable<InnerItemInfo> source;
            // The value of requirePlace only picks which base query is used; it is not read
            // anywhere else in this method.
            if (string.IsNullOrEmpty(requirePlace))
            {
                source = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
            }
            else
            {
                source = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, isItemExactMatch);
            }

            IQueryable<InnerItemInfo> source2 = source;

            List<Expression<Func<InnerItemInfo, bool>>> whereExpressionList = CreateOnItemEnterWhereExpr(queryParams);
            if (whereExpressionList != null && whereExpressionList.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> expression in whereExpressionList)
                {
                    // Each Where call adds a condition that must also hold, so all filters must
                    // match; a null or empty list leaves the query unchanged.
                    source2 = source2.Where(expression);
                }
            }
            // Take runs before ToList, so at most popPageSizeSet rows are fetched from the source.
            List<InnerItemInfo> list = source2.Take(popPageSizeSet).ToList();
            // The type filter runs only when exactly one row was found. It is a substring test on
            // a string, so a filterItemNoType of "12" rejects an item whose combine_sta is "2".
            if (list.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                list = (from p in list
                        where !filterItemNoType.Contains(p.combine_sta)
                        select p).ToList();
                if (list.Count == 0)
                {
                    string itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                    // Returning 0 with msg set tells the caller there is no usable item.
                    return 0;
                }
            }
            List<InnerItemInfo> lst_inner_item_info = default(List<InnerItemInfo>);
            int res = ValidateItems(list, itemNo, out lst_inner_item_info, ref msg);
            if (res == 0)
            {
                return 0;
            }
            List<DistinctInnerItemInfo> list2 = DistinctQueryableItems(lst_inner_item_info);
            // With several distinct rows, one whose rn value trims to "0" is picked if it is the
            // only such row. Otherwise the count is returned and itemDTO stays null; an empty list
            // returns 0.
            if (list2.Count != 1)
            {
                List<DistinctInnerItemInfo> list3 = list2.FindAll((DistinctInnerItemInfo p) => rn(p).Trim() == "0");
                if (list3.Count == 1)
                {
                    DistinctInnerItemInfo item = list3[0];
                    itemDTO = this.getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, freshItem, bFreshWgt, decFreshAmt, item);
                    return 1;
                }
                return list2.Count;
            }
            DistinctInnerItemInfo item2 = list2.First();
            itemDTO = this.getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, freshItem, bFreshWgt, decFreshAmt, item2);
            return 1;
        }

        private JOItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, JOItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            // Price and product code name are filled on the item before it is converted, so the
            // DTO picks them up.
            this.CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            this.CompleteProCodeName(item);
            itemDTO = this.Convert2ItemDTO(item);
            if (!string.IsNullOrEmpty(discount))
            {
                item.num1 = new decimal?(Convert.ToDecimal(discount));
            }
            this.FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            RefreshItemDTO(itemDTO);

            return itemDTO;
        }


        protected override bool GetScanDetailAfter(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, JODetailDTO inDto, out JODetailDTO outDto, out string msg)
        {
            // The supplier lookup runs only when the base step succeeded, and then it works on the
            // base step's outDto.
            bool ret = base.GetScanDetailAfter(dicQueryParams,curOperId, curBranchNo, inDto, out outDto, out msg);

            if (ret)
            {
                var supcust_no = outDto.sup_no;
                if (!string.IsNullOrWhiteSpace(supcust_no))
                {
                    // Only supplier rows (flag "S") with the exact number match; if none are
                    // found, outDto keeps the values the base step set.
                    var lstSupcustInfo = Repository.t_bd_supcust_info.Where(r => r.supcust_flag == "S" && supcust_no == r.supcust_no).ToList();
                    if (lstSupcustInfo != null && lstSupcustInfo.Count > 0)
                    {
                        var source = lstSupcustInfo.First();
                        outDto.sup_no = source.supcust_no;
                        outDto.sup_name = source.sup_name;
                    }
                }
            }

            return ret;
        }
    }
}
