// file:	EVMETOR.ESHOP5.Application.Stm\IOAppService.cs
// summary:	Implements the io application service class
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>   An io application service. </summary>
    public partial class IOAppService

    {
        #region 辅助函数

        /// <summary>   扫描条码. </summary>
        ///
        /// <param name="stockNo">  The stock no. </param>
        /// <param name="itemNo">   The item no. </param>
        /// <param name="count">    Number of. </param>
        /// <param name="dicQueryParams">   The query parameters. </param>
        /// <param name="curOperId">    The current operator id. </param>
        /// <param name="curBranchNo">  The current branch no. </param>
        /// <param name="detailDTO">[out] The detail dto. </param>
        /// <param name="msg">      [in,out] The message. </param>
        ///
        /// <returns>   An int. </returns>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out IODetailDTO detailDTO, ref string msg)
        {
            //初始化
            detailDTO = null;

            // The prefix comes from the system setting pos_plu_freshno, with "22" passed as the
            // second argument. The barcode is parsed only when that prefix is non-empty and the
            // scanned code starts with it; itemNo must not be null here, because StartsWith is
            // called on it.
            string parm = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string newItemNo = "";
            bool isWeight = false;
            bool isMoney = false;
            decimal wCount = 0;
            decimal mCount = 0;
            if (!string.IsNullOrEmpty(parm) && itemNo.StartsWith(parm))
            {                
                // itemNo is replaced only when the parse reports weight. The isMoney and wCount
                // results are still kept, because FreshDeatil uses them after the DTO is built.
                this.FreshItemParse(parm, itemNo.Trim(), out newItemNo, out isWeight, out isMoney, out  wCount, out  mCount);
                if (isWeight)
                {
                    itemNo = newItemNo;
                }
            }

            var fixItemNos = new List<string>() { itemNo };            
            // A missing key gives an empty string. requirePlace is only tested for emptiness, so
            // any non-empty value selects the place-aware query.
            var requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");

            // A non-empty discount is later converted with Convert.ToDecimal, which throws
            // FormatException on text that is not numeric.
            var discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "");
            var filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "");
            
            IQueryable<InnerItemInfo> queryTempItems;

            if (string.IsNullOrEmpty(requirePlace))
            {
                queryTempItems = GetInQueryableItems(stockNo, curOperId, fixItemNos);                
            }
            else
            {
                queryTempItems = GetInQueryableItemsWithPlaces(stockNo, curOperId, fixItemNos);
            }
            

            //构造查询条件
            var wheres = this.CreateScanWhereExpr(dicQueryParams);
            // Each expression is appended with its own Where, so all of them must hold. Nothing
            // runs until ToList materializes the query.
            if(wheres != null && wheres.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>>  where in wheres)
                {
                    queryTempItems = queryTempItems.Where(where);
                }
            }         

            // 执行查询
            var tempItems = queryTempItems.ToList();

            // The type filter runs only when exactly one row came back. For example, if that one
            // row's item_no_type equals filterItemNoType, the list becomes empty and the method
            // returns 0 with a message. With several rows, no filter is applied here.
            if (tempItems.Count == 1)
            {                
                bool isRestrictedItemToAdd = false;
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // A null item_no_type is compared as "". An item of the filtered type is
                    // rejected.
                    tempItems = tempItems.Where(item => (item.item_no_type==null ? "" : item.item_no_type) != filterItemNoType).ToList();
                    isRestrictedItemToAdd = tempItems.Count == 0;                    
                }
                if(isRestrictedItemToAdd)
                {
                    string restrictedItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + restrictedItemNoTypeDesc + "】,不允许" + restrictedItemNoTypeDesc + "发生业务！";
                    return 0;
                }
                
            }            

            List<InnerItemInfo> barItems;


            // A zero result ends the scan with 0 and leaves detailDTO null. From here on the
            // method works with barItems, not tempItems.
            int validateRet = ValidateItems(tempItems, itemNo, out barItems, ref msg);
            if (validateRet == 0)
            {
                return 0;
            }
                        
            // A direct cast throws InvalidCastException if GetFirstItem returns a non-null object
            // of another type. A null result falls through to the not-found message.
            var firstItem = (DistinctInnerItemInfo)base.GetFirstItem(itemNo, barItems, null);

            if (firstItem != null)
            {
                //purpose:  完成价格信息
                CompletePriceInfo(firstItem, stockNo, dicQueryParams, curOperId, curBranchNo);

                //purpose:  完成商品促销代码的名称
                CompleteProCodeName(firstItem);

                if (!string.IsNullOrEmpty(discount))
                {
                    // A non-empty discount query parameter overwrites whatever num1 the price step
                    // produced.
                    firstItem.num1 = Convert.ToDecimal(discount);
                }

                detailDTO = Convert2TDetailDTO(firstItem);
                // count is copied as given, so it can be null.
                detailDTO.real_qty = count;

                //条码包含重量信息
                FreshDeatil(detailDTO, isWeight, wCount, isMoney);

                // The order matters here: weight and money data from the barcode are applied to
                // the DTO before this final refresh.
                RefreshScanDetailDTO(detailDTO);

                // 1 means detailDTO is filled. 0 always means detailDTO stays null and msg
                // explains why.
                return 1;
            }
            msg = "商品【" + itemNo + "】不存在！";
            return 0;
        }

        #endregion

        /// <summary>   获取物品列表. </summary>
        ///
        /// <param name="stockNo">  The stock no. </param>
        /// <param name="queryParams">  The query parameters. </param>
        /// <param name="curOperId">    The current operator id. </param>
        /// <param name="curBranchNo">  The current branch no. </param>
        /// <param name="itemDTO">  [out] The item dto. </param>
        /// <param name="msg">  [in,out] The message. </param>
        ///
        /// <returns>   The items. </returns>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out IOItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;

            // When the keys are missing, matching defaults to false and the page size defaults to
            // 200.
            bool isItemExactMatch = SIConverter.TryBool(queryParams.ContainsKey("isItemExactMatch") ? queryParams["isItemExactMatch"] : false);
            //选择商品列表的单页记录数
            int popPageSizeSet = SIConverter.TryInt(queryParams.ContainsKey("popPageSizeSet") ? queryParams["popPageSizeSet"] : 200);

            // A missing itemNo becomes "". Because "" never starts with a non-empty prefix, the
            // barcode parse below is then skipped.
            var itemNo = Convert.ToString((queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : ""));            

            var filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");
            var requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");

            var discount = Convert.ToString(queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "");


            #region 处理预售商品前缀【条码含重量信息】
            string parm = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string newItemNo = "";
            bool isWeight = false;
            bool isMoney = false;
            decimal wCount = 0;
            decimal mCount = 0;
            // This is the same barcode handling as in GetScanDetail. isWeight, isMoney and wCount
            // are passed to getItemsEx later.
            if (!string.IsNullOrEmpty(parm) && itemNo.StartsWith(parm))
            {
                this.FreshItemParse(parm, itemNo.Trim(), out newItemNo, out isWeight, out isMoney, out  wCount, out  mCount);
                if (isWeight)
                {
                    itemNo = newItemNo;
                }
            }

            #endregion
            IQueryable<InnerItemInfo> queryTempItems;

            if (string.IsNullOrEmpty(requirePlace))
            {
                // Unlike the scan path, this lookup takes a single item number plus the
                // isItemExactMatch flag instead of a list of codes.
                queryTempItems = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
            }
            else
            {
                queryTempItems = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, isItemExactMatch);
            }
            
            //构造查询条件
            var wheres = CreateOnItemEnterWhereExpr(queryParams);
            if(wheres != null && wheres.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>>  where in wheres)
                {
                    queryTempItems = queryTempItems.Where(where);
                }
            }

            // Take caps the rows fetched before materializing. With the default of 200, at most
            // 200 rows are loaded even if more match.
            var tempItems = queryTempItems.Take(popPageSizeSet).ToList();
            
            // As in GetScanDetail, the type filter only rejects the result when the whole query
            // produced a single row of the filtered type.
            if (tempItems.Count == 1)
            {
                
                bool isRestrictedItemToAdd = false;
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    tempItems = tempItems.Where(item => (item.item_no_type == null ? "" : item.item_no_type) != filterItemNoType).ToList();
                    isRestrictedItemToAdd = tempItems.Count == 0;
                }

                if(isRestrictedItemToAdd)
                {
                    string restrictedItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + restrictedItemNoTypeDesc + "】,不允许" + restrictedItemNoTypeDesc + "发生业务！";
                    return 0;
                }
                
            }
            
            List<InnerItemInfo> barItems;
                        
            int validateRet =  ValidateItems(tempItems, itemNo, out barItems, ref msg);
            if(validateRet == 0)
            {
                return 0;
            }                    

            // Later counts use the deduplicated list, so several rows that collapse into one
            // distinct item count as one.
            var uniqueItems = DistinctQueryableItems(barItems);

            // When the distinct count is not 1, an exact plu_no match can still select a single
            // item. For example, with 3 distinct items of which exactly one has plu_no equal to
            // itemNo, that item is loaded and 1 is returned. Otherwise the count itself is
            // returned (0, or 3 in the example) and itemDTO stays null.
            if (uniqueItems.Count != 1)
            {
                var exactQueryItems = uniqueItems.FindAll(p => p.plu_no == itemNo);
                if (exactQueryItems.Count == 1)
                {
                    
                    // itemDTO is still null here and is passed only to receive the value that
                    // getItemsEx returns.
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, isWeight, isMoney, wCount, exactQueryItems[0]);
                    return 1;
                    
                }
                return uniqueItems.Count;
            }

            // Exactly one distinct item remains, so it is loaded the same way as an exact plu_no
            // match.
            var firstItem = uniqueItems.First();
            itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, isWeight, isMoney, wCount, firstItem);


            // Returning 1 signals that itemDTO holds the single selected item.
            return 1;

        }        
    }
  
}
