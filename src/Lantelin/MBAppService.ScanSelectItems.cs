/*
 * Two overrides of the partial MBAppService look up items for a mobile client. GetScanDetail
 * resolves a scanned code to one item: if it starts with the configured fresh-food prefix, it is
 * parsed for an embedded item number, weight flag and amount. It then queries and filters,
 * validates, takes the first match and builds a detail DTO with price, promotion and fresh-food
 * data. LoadSelectItems runs a raw SQL list query chosen by category, brand or supplier, with an
 * item-number LIKE pattern, then sorts, filters and converts the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MBAppService
    {

        //鲜食
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out MBDetailDTO detailDTO, ref string msg)
        {
            // The out value stays null on every failure return (0); callers should read detailDTO
            // only when 1 is returned.
            detailDTO = null;
            //**************鲜食条码解析 Start ************
            //对鲜食商品前缀进行解析
            var freshprefix = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            var fresh_itemno = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decPrice = 0;
            // Only codes starting with the configured prefix are parsed; if parsing does not mark
            // the code as a fresh item, the original scanned code is used unchanged.
            if (!String.IsNullOrEmpty(freshprefix) && itemNo.StartsWith(freshprefix))
            {
                FreshItemParse(freshprefix, itemNo.Trim(), ref fresh_itemno, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decPrice);
                if (bFreshItem)
                {
                    itemNo = fresh_itemno;
                }
            }
            //**************鲜食条码解析 End ************
            var queryItemNoList = new List<string>() { itemNo };
            // Missing keys yield an empty string, so an absent requirePlace selects the query
            // without places and an absent discount leaves num1 untouched.
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");
            string discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "");
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "");

            IQueryable<InnerItemInfo> items;
            if (string.IsNullOrEmpty(requirePlace))
            {
                items = GetInQueryableItems(stockNo, curOperId, queryItemNoList);
            }
            else
            {
                items = GetInQueryableItemsWithPlaces(stockNo, curOperId, queryItemNoList);
            }
            List<Expression<Func<InnerItemInfo, bool>>> filterExps = CreateScanWhereExpr(dicQueryParams);
            if (filterExps != null && filterExps.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> filterExp in filterExps)
                {
                    // Each expression is added with Where, so all of them must hold (logical AND)
                    // before the single ToList executes the query.
                    items = items.Where(filterExp);
                }
            }
            var tempItems = items.ToList();
            // With exactly one hit and an item-number type filter, the hit must match the scanned
            // code exactly after trimming; a row found only through another code is rejected with
            // a message naming the type.
            if (tempItems.Count() == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                tempItems = tempItems.Where(x => x.item_no.Trim() == itemNo).ToList();
                if (tempItems.Count == 0)
                {
                    string itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                    return 0;
                }
            }
            List<InnerItemInfo> validItems = null;
            int isValidRtn = ValidateItems(tempItems, itemNo, out validItems, ref msg);
            if (isValidRtn == 0)//不可用 
            {
                return 0;
            }
            // The cast needs GetFirstItem to return a DistinctInnerItemInfo or null; any other
            // runtime type throws InvalidCastException.
            var firstItem = (DistinctInnerItemInfo)GetFirstItem(itemNo, validItems, null);
            if (firstItem != null)//找到商品编号
            {
                CompletePriceInfo(firstItem, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(firstItem);
                if (!String.IsNullOrEmpty(discount))
                {
                    // Convert.ToDecimal throws on a non-numeric discount string.
                    firstItem.num1 = Convert.ToDecimal(discount);
                }
                detailDTO = Convert2TDetailDTO(firstItem);
                // The scanned count is set before FreshDeatil, which receives the parsed fresh
                // amount and weight flag; RefreshScanDetailDTO runs last on the finished DTO.
                detailDTO.real_qty = count;
                FreshDeatil(detailDTO, bFreshItem, decFreshAmt, bFreshWgt);
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }



        public override List<MBItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<MBItemDTO> result = new List<MBItemDTO>();
            total = 0;

            string strSqlCmd = string.Empty;
            // An unmatched type leaves strSqlCmd empty.
            switch (type)
            {
                case "cls":
                    strSqlCmd = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    strSqlCmd = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    strSqlCmd = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");
            //商品编号精确匹配查询标识
            bool isItemExactMatch = Convert.ToBoolean(dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false);
            // A non-Chinese code of 13 trimmed characters is sent as-is for an equality-style
            // match; other codes get wildcards unless exact matching is requested.
            if (!String.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {

            }
            else
            {
                if (!isItemExactMatch)
                {
                    // Example: "1234567890" becomes "1234567890%" (prefix match), while "abc" or
                    // an empty code becomes "%abc%" or "%%" (contains or match-all).
                    if (!String.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo += "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }

            List<MBItemDTO> tempItems = null;

            // The generated SQL must use the @branchno and @itemno parameter names; stockNo is
            // bound to @branchno.
            List<SqlParameter> sqlParams = new List<SqlParameter>() { new SqlParameter("@branchno", stockNo), new SqlParameter("@itemno", itemNo) };
            tempItems = this.Repository.Database.SqlQuery<MBItemDTO>(strSqlCmd, sqlParams.ToArray()).ToList();
            tempItems = SortList(tempItems, dicQueryParams);
            // Rows with combine_sta "8" are dropped after sorting and before conversion.
            tempItems = tempItems.FindAll(x => x.combine_sta != "8");
            tempItems = Convert2ItemDTO_New(tempItems);
            if (tempItems != null && tempItems.Count > 0)
            {
                // total is the count of the full filtered list, not of a page.
                total = tempItems.Count;
                result.AddRange(tempItems);
            }

            return result;
        }

    }
}
