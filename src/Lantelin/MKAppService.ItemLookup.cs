/*
 * Looks up goods by a scanned or typed code at a stock location and, when exactly one row matches,
 * fills that row with prices and further details. GetItems reads the query parameters and turns a
 * fresh-goods barcode into its item code. It widens the code into a LIKE pattern unless exact
 * matching is requested, then runs the base query. A single hit goes through GetItemsEx, which
 * fills prices before converting the row.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MKAppService






    {


        /// <summary>
        /// Returns the match count when there are several, 1 with itemDTO set for a single accepted
        /// item, or 0 with msg set; itemDTO is null except in the 1 case. Each key read below must
        /// be present, because the dictionary indexer throws on a missing key.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams,
             string curOperId, string curBranchNo, out MKItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            string itemNoWithFilter = Convert.ToString(queryParams["itemNo"]);
            string itemNo = itemNoWithFilter;
            string filterItemNoType = Convert.ToString(queryParams["filterItemNoType"]);
            string requirePlace = Convert.ToString(queryParams["requirePlace"]);
            string discount = Convert.ToString(queryParams["discount"]);
            bool isItemExactMatch = SIConverter.TryBool(queryParams["isItemExactMatch"]);
            int popPageSizeSet = SIConverter.TryInt(queryParams["popPageSizeSet"]);

            #region 联营生鲜

            // When the prefix setting comes back empty, fresh barcode parsing is skipped and the
            // code is used as typed.
            string freshItemCode = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string itemNoRaw = "";
            bool isFreshItem = false;
            bool isFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;

            if (!String.IsNullOrEmpty(freshItemCode))
            {
                if (itemNoWithFilter.StartsWith(freshItemCode))//扫描的条码开头是22
                {
                    // The looked-up code is replaced only when the parse marks the barcode as
                    // fresh, but messages still quote the scanned code.
                    FreshItemParse(freshItemCode, itemNoWithFilter.Trim(), ref itemNoRaw,
                        ref isFreshItem, ref isFreshWgt, ref decFreshAmt, ref decFreshQty);

                    if (isFreshItem)
                    {
                        itemNo = itemNoRaw;
                    }
                }
            }

            #endregion

            //先判断是否是13位条码
            if (!String.IsNullOrEmpty(itemNo) &&
                !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {
                //13位条码按原值精确匹配
            }
            else
            {
                // Example: a non-exact search for 1234567890 becomes 1234567890% (prefix match),
                // while ABC, or any code containing Chinese, becomes %ABC% (contains match).
                if (!isItemExactMatch)
                {
                    if (!String.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";

                    }
                }
            }

            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@branchno",stockNo),
                new SqlParameter("@itemno",itemNo)
            };

            var sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            List<MKItemDTO> list = Repository.Database.SqlQuery<MKItemDTO>(sql, parameters.ToArray()).ToList();

            // With several rows only the count is returned, itemDTO stays null, and the type
            // filter is not applied.
            if (list.Count > 1)
            {
                return list.Count;
            }
            else if (list.Count == 1)
            {
                // 商品类型过滤
                if (!String.IsNullOrEmpty(filterItemNoType))
                {
                    // Drops the single row when its stock_type equals filterItemNoType, which
                    // leads to the refusal message.
                    list = list.Where(item => item.stock_type != filterItemNoType).ToList();

                    if (list.Count == 0)
                    {
                        var itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNoWithFilter + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }
            else if (list.Count == 0)
            {
                itemDTO = null;
                msg = "该商品【" + itemNoWithFilter + "】不存在或者无效！";
                return 0;
            }

            MKItemDTO item = list.First();

            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, item, discount,
                isFreshItem, isFreshWgt, decFreshAmt, decFreshQty);
            return 1;
        }

        /// <summary>
        /// Prices and the code name are filled on the raw row; the converted result then replaces
        /// itemDTO, and the fresh and refresh steps work on that object.
        /// </summary>
        private MKItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams,
         string curOperId, string curBranchNo, MKItemDTO itemDTO, string discount,
            bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName_new(itemDTO);

            #region  商品基本信息

            itemDTO = Convert2ItemDTO_New(itemDTO);

            #endregion

            #region 冷鲜生鲜

            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            #endregion

            #region ItemDTO

            RefreshItemDTO(itemDTO);

            #endregion

            return itemDTO;
        }

        #region 代替方法



        /// <summary>
        /// price takes the first type "3" entry, and sale_price takes the first type "2" entry only
        /// when a "3" entry exists. With no "3" entry, both fields keep their queried values.
        /// </summary>
        private void CompletePriceInfo_new(MKItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            //填充信息
            List<PriceDTO> priceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                var salePrice = salePriceLst.FirstOrDefault();
                if (salePrice != null)
                {
                    item.sale_price = salePrice.price;
                }
            }
        }
        #endregion
    }
}
