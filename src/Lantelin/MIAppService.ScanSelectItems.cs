/*
 * Handles item scanning and item-picker queries for this partial application service.
 * GetScanDetail turns one scanned code into a single detail DTO, first resolving codes that start
 * with the configured fresh-goods prefix to their PLU, then filtering, validating, pricing and
 * post-processing the matched item. It reports failure by returning 0 and setting msg.
 * LoadSelectItems builds raw SQL by category, brand or supplier, turns the item-number filter into
 * an exact, prefix or contains pattern, then sorts, filters and converts the rows.
 * GetExtraWhereSQL supplies a SQL fragment for queries that alias the item table as ii.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MIAppService
    {
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out MIDetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;
            // The prefix comes from the system setting, with "22" as the default passed in; an
            // empty setting turns off fresh-code parsing.
            string freshno = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string plu = "";
            bool bFreshWgt = false;
            bool benf = false;
            decimal decFreshPrice = 0;
            decimal decFreshAmt = 0;
            if (!string.IsNullOrEmpty(freshno) && itemNo.StartsWith(freshno))
            {

                // The parse fills the PLU, the weighed and other flags, and price and amount
                // values by ref. Only a weighed result swaps itemNo for the PLU, so later lookups
                // and messages use the PLU.
                FreshItemParse(freshno, itemNo.Trim(), ref plu, ref bFreshWgt, ref benf, ref decFreshPrice, ref decFreshAmt);
                if (bFreshWgt)
                {
                    itemNo = plu;
                }
            }
            var plus = new List<string>() { itemNo };
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace")?dicQueryParams["requirePlace"]:"");
            string discount = Convert.ToString(dicQueryParams.ContainsKey("discount")?dicQueryParams["discount"]:"");

            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType")?dicQueryParams["filterItemNoType"]:"");
            IQueryable<InnerItemInfo> queryableItems;
            // A non-empty requirePlace chooses the query variant that includes place data.
            if (String.IsNullOrEmpty(requirePlace))
            {
                queryableItems = GetInQueryableItems(stockNo, curOperId, plus);
            }
            else
            {
                queryableItems = GetInQueryableItemsWithPlaces(stockNo, curOperId, plus);
            }

            var whereExprs = CreateScanWhereExpr(dicQueryParams);

            // Each expression is added with its own Where call, so together they act as AND
            // conditions before the query runs at ToList.
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var whereExpr in whereExprs)
                {
                    queryableItems = queryableItems.Where(whereExpr);
                }
            }

            List<InnerItemInfo> items = queryableItems.ToList();

            // The item-number-type filter applies only when exactly one row matched; with several
            // matches it is skipped and left to ValidateItems.
            if (items.Count() == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    items = items.Where(x => x.item_no_type != filterItemNoType).ToList();

                    if (items.Count == 0)
                    {
                        string typeName = GetItemNoTypeDesc(filterItemNoType);
                        msg = $"该商品【{itemNo}】属于【{typeName}】,不允许{typeName}发生业务！";
                        return 0;
                    }
                }
            }


            List<InnerItemInfo> queryedItems = null;
            // A return of 0 means validation already set msg. Otherwise queryedItems holds the
            // rows GetFirstItem chooses from.
            int ret = ValidateItems(items, itemNo, out queryedItems, ref msg);

            if (ret == 0)
            {
                return 0;
            }

            var item = GetFirstItem(itemNo, queryedItems);

            if (item != null)
            {
                CompletePriceInfo(item, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(item);

                if (!string.IsNullOrEmpty(discount))
                {
                    // A discount parameter overrides num1 after the pricing step, so it wins over
                    // any value CompletePriceInfo set. Convert.ToDecimal throws on non-numeric
                    // text.
                    item.num1 = Convert.ToDecimal(discount);
                }


                detailDTO = Convert2TDetailDTO(item);
                // The scanned count is copied as given, including null.
                detailDTO.real_qty = count;

                // Fresh pricing runs on the DTO before the final refresh so the refresh sees the
                // fresh price.
                FreshDeatil(detailDTO, bFreshWgt, decFreshPrice, benf);

                RefreshScanDetailDTO(detailDTO);
            }
            else
            {
                detailDTO = null;
                //不存在该商品
                msg = $"商品【{itemNo}】不存在！";
                return 0;
            }
            return 1;
        }


        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // The fragment starts with "and", so it must be appended after an existing WHERE
            // clause that defines alias ii.
            string extraWhereSQL = "  and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1')  ";

            // Excludes any item listed as a component (c.item_no) of a combination item whose
            // combine_sta is '4'.
            extraWhereSQL += "  and NOT exists"
              + "(SELECT TOP 1 1 from t_bd_item_info i left join t_bd_item_combsplit c on c.comb_item_no = i.item_no"
              + " WHERE c.item_no = ii.item_no and i.combine_sta = '4'  )    ";

            return extraWhereSQL;
        }

        public override List<MIItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<MIItemDTO> resultList = new List<MIItemDTO>();

            total = 0;

            string selectFields = string.Empty;
            // 查询指定机构的商品
            switch (type)
            {
                case "cls":
                    selectFields = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    selectFields =GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    selectFields = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default:
                    break;
            }
            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            // A 13-character code with no Chinese characters is kept unchanged for a full match,
            // even when isItemExactMatch is false.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {
                //传奇码系统内部码  完整查询
            }
            else
            {
                if (!isItemExactMatch)
                {
                    // Example: "6901234567" (10 characters, no Chinese) becomes "6901234567%".
                    // "milk" becomes "%milk%", and an empty value becomes "%%". Only the length
                    // check trims; the pattern is built from the untrimmed text.
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo += "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }
            List<MIItemDTO> itemCollection = null;

            List<SqlParameter> sqlParamList = new List<SqlParameter>()
                                              {     new SqlParameter("@branchno", stockNo),
                                                    new SqlParameter("@itemno", itemNo)
                                              };
            // The SQL from the type builder is run with @branchno bound to stockNo and @itemno
            // bound to the pattern.
            itemCollection =Repository.Database.SqlQuery<MIItemDTO>(
                          selectFields, sqlParamList.ToArray()).ToList();


            itemCollection = SortList(itemCollection, dicQueryParams);
            //去组合子商品

            itemCollection = itemCollection.FindAll(x => x.combine_sta != "8");

            // total is the row count after sorting, removing combine_sta "8" rows and converting.
            // It is 0 when conversion yields null or no rows.
            itemCollection = Convert2ItemDTO_New(itemCollection);

            if (itemCollection != null && itemCollection.Count > 0)
            {
                total = itemCollection.Count;
                resultList.AddRange(itemCollection);
            }

            return resultList;
        }

    }
}
