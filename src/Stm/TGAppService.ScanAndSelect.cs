/*
 * Turns a scanned code into one item detail for a stock location, and loads item lists by class,
 * brand or supplier for item selection. GetScanDetail parses an optional fresh-item prefix, builds
 * a queryable of items, narrows it with expressions built from the query parameters, validates the
 * rows, then fills in price and promotion data before converting to a DTO. LoadSelectItems picks a
 * SQL text by type, turns the search text into a LIKE pattern, runs it with bound parameters, then
 * sorts, filters and converts the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using System.Data;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Net.Http;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// TG为存储TG->Grid TG->Sheet缩写
    /// 注意：资源先取Grid的，再取Sheet的
    /// </summary>
    public partial class TGAppService

    {
        #region Scan

        #region  Scan Item
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out TGDetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;

            #region 先解析生鲜码
            // The prefix comes from system setting pos_plu_freshno, with "22" as the default. Only
            // codes that start with it are passed to FreshItemParse, and the parsed place number
            // replaces itemNo only when the parse flags a fresh item.
            string freshFlag = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22",true);
            string placeNo = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            if (!string.IsNullOrEmpty(freshFlag) && itemNo.StartsWith(freshFlag))
            {
                FreshItemParse(freshFlag, itemNo.Trim(), out placeNo, out bFreshItem, out bFreshWgt, out decFreshAmt, out decFreshQty);
                if (bFreshItem)
                {
                    itemNo = placeNo;
                }
            }
            #endregion

            List<string> lstItemNo = new List<string>();
            lstItemNo.Add(itemNo);

            // Any non-empty requirePlace value switches to the place-aware query. The value itself
            // is not used.
            string inQueryWithPlaces = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");
            string discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "");

            HqParams hqParams = new HqParams();
            hqParams.filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "");

            IQueryable<InnerItemInfo> queItems = null;

            if (string.IsNullOrEmpty(inQueryWithPlaces))
            {
                queItems = GetInQueryableItems(stockNo, curOperId, lstItemNo);
            }
            else
            {
                queItems = GetInQueryableItemsWithPlaces(stockNo, curOperId, lstItemNo);
            }
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> exprList = CreateScanWhereExpr(dicQueryParams);

            #region 查询条件

            // Each expression is appended with Where while the query is still an IQueryable. All
            // filters are therefore composed before the single execution at ToList below.
            if (exprList != null && exprList.Count > 0)
            {
                foreach (var expr in exprList)
                {
                    queItems = queItems.Where(expr);
                }
            }
            #endregion

            List<InnerItemInfo> lstItem = queItems.ToList<InnerItemInfo>();

            #region 销售确认时存在相同Item的上下架商品，则去掉下架商品
            // The type filter runs only when exactly one row came back. If that row's combine_sta
            // equals filterItemNoType, the list becomes empty and the scan ends with a message
            // naming the type. With two or more rows, nothing is removed here.
            if (lstItem.Count() == 1)
            {
                if (!string.IsNullOrEmpty(hqParams.filterItemNoType))
                {
                    lstItem = lstItem.Where(x => x.combine_sta != hqParams.filterItemNoType).ToList();
                    if (lstItem.Count == 0)
                    {
                        string itemType = GetItemNoTypeDesc(hqParams.filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + itemType + "】,不允许" + itemType + "发生业务！";
                        return (int)BaseAppResult.Error;
                    }
                }
            }
            #endregion

            List<InnerItemInfo> lstUsefulItem = null;
            // ValidateItems decides which rows are usable and may set msg. On Error, that code and
            // message are returned unchanged.
            int ret = ValidateItems(lstItem, itemNo, out lstUsefulItem, ref msg);
            if (ret == (int)BaseAppResult.Error)
            {
                return ret;
            }
            InnerItemInfo itemInfo = GetFirstItem(itemNo, lstUsefulItem, null);

            if (itemInfo != null)
            {
                // Price and promotion names are filled in on itemInfo before the discount override
                // and the DTO conversion, so the DTO carries them.
                CompletePriceInfo(itemInfo, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(itemInfo);
                #region  赋值到折扣字段
                if (!string.IsNullOrEmpty(discount))
                {
                    // The discount text is parsed with Convert.ToDecimal, so a non-numeric value
                    // throws instead of returning Error.
                    itemInfo.num1 = Convert.ToDecimal(discount);
                }
                #endregion
                detailDTO = Convert2TDetailDTO(itemInfo);
                // The caller's count, which may be null, is set before FreshDeatil, which gets the
                // parsed fresh amount and weight flag.
                detailDTO.real_qty = count;
                FreshDeatil(detailDTO, bFreshItem, decFreshAmt, bFreshWgt);
                RefreshScanDetailDTO(detailDTO);
                return (int)BaseAppResult.Success;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return (int)BaseAppResult.Error;
            }
        }

        #endregion

        #endregion

        #region Load Select Item
        public override List<TGItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<TGItemDTO> lstRet = new List<TGItemDTO>();
            total = 0;

            string sqlQuery = string.Empty;

            #region 查询分类商品SQL

            // Any type other than cls, brand or supply leaves sqlQuery as an empty string.
            switch (type)
            {
                case "cls":
                    sqlQuery = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    sqlQuery = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    sqlQuery = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default: break;
            }
            #endregion

            #region 获取查询条件

            string itemNoOrName = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");
            bool isItemExactMatch = Convert.ToBoolean(dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false);

            // A non-empty, non-Chinese code that is 13 characters long after trimming is kept as
            // typed, for an exact match. In every other case, unless isItemExactMatch is set, a
            // non-Chinese value of 10 or more trimmed characters becomes a prefix pattern, for
            // example 1234567890 becomes 1234567890%. Anything else is wrapped on both sides, so
            // ABC becomes %ABC% and an empty value becomes %%.
            if (!string.IsNullOrEmpty(itemNoOrName) && !itemNoOrName.IsHasChinese() && itemNoOrName.Trim().Length == 13)
            { }
            else
            {
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNoOrName) && itemNoOrName.Trim().Length >= 10 && !itemNoOrName.IsHasChinese())
                    {
                        itemNoOrName = itemNoOrName + "%";
                    }
                    else
                    {
                        itemNoOrName = "%" + itemNoOrName + "%";
                    }
                }
            }
            #endregion

            List<TGItemDTO> lstItem = null;
            // The SQL text must use @branchno, bound to stockNo, and @itemno, bound to the pattern
            // built above.
            List<SqlParameter> paras = new List<SqlParameter>() { 
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", itemNoOrName)
                    };
            lstItem = this.Repository.Database.SqlQuery<TGItemDTO>(sqlQuery, paras.ToArray()).ToList();
            lstItem = SortList(lstItem, dicQueryParams);
            // Rows with combine_sta "8" are dropped after sorting and before conversion.
            lstItem = lstItem.FindAll(x => x.combine_sta != "8");
            lstItem = Convert2ItemDTO_New(lstItem);
            // total is the count of the whole filtered list, not a count of any page.
            if (lstItem != null && lstItem.Count > 0)
            {
                total = lstItem.Count;
                lstRet.AddRange(lstItem);
            }
            return lstRet;
        }
        #endregion
    }
}
