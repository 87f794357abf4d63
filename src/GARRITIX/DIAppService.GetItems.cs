/*
 * Looks up one item for a stock document by code and returns it with its prices and category names
 * filled in. GetItems reads its options from queryParams and may split a fresh-produce barcode
 * into a key code plus quantity or amount. It then turns the code into a SQL LIKE pattern and runs
 * the base query with @branchno and @itemno bound. Several rows are cached and only their count is
 * returned. A single row goes through GetItemsEx, which fills prices, copies fields into a new
 * DTO, then applies the fresh-barcode quantity and refresh steps. No rows, or a row removed by the
 * stock-type filter, returns 0 with msg set.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Application.Common;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DIAppService
    {
        /// <summary>
        /// The return value is the row count. It is 0 with msg set when nothing usable is found,
        /// and 1 with itemDTO filled for a single match. For more than one row it is the count,
        /// with itemDTO left null and the list cached.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out DIItemDTO itemDTO, ref string msg)
        {
            var itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? (object)Convert.ToString(queryParams["itemNo"]) : "");
            // The raw input is kept for the messages, because itemNo may be replaced by the fresh
            // key code and wrapped in % below.
            var itemNoShow = itemNo;
            var filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? (object)Convert.ToString(queryParams["filterItemNoType"]) : "");
            var requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? (object)Convert.ToString(queryParams["requirePlace"]) : "");
            var discount = Convert.ToString(queryParams.ContainsKey("discount") ? (object)Convert.ToString(queryParams["discount"]) : "");
            var isItemExactMatch = (bool)(queryParams.ContainsKey("isItemExactMatch") ? (object)SIConverter.TryBool(queryParams["isItemExactMatch"]) : false);
            var popPageSizeSet = (int)(queryParams.ContainsKey("popPageSizeSet") ? (object)SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200);
            itemDTO = null;
            // When this setting is non-empty and the input starts with it, the input is treated as
            // a fresh barcode.
            var freshNoPreXXinSysVars = this.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            var keyValue = "";
            var bFreshItem = false;
            var bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            if (!string.IsNullOrEmpty(freshNoPreXXinSysVars))
            {
                if (itemNo.StartsWith(freshNoPreXXinSysVars))
                {
                    // FreshItemParse fills keyValue, the flags and the decimals through ref.
                    // itemNo is swapped for the key only when bFreshItem comes back true, and the
                    // same flags and values are later passed to GetItemsEx.
                    this.FreshItemParse(freshNoPreXXinSysVars, itemNo.Trim(), ref keyValue, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                    if (bFreshItem == true)
                    {
                        itemNo = keyValue;
                    }
                }
            }
            // A non-empty, non-Chinese 13-character code is used as is. Otherwise, unless an exact
            // match is requested, codes of 10 or more characters become a prefix pattern
            // ("1234567890" becomes "1234567890%"). Anything else becomes a contains pattern
            // ("69012" becomes "%69012%", and empty becomes "%%").
            if (!(!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13))
            {
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }
            // stockNo is bound as @branchno and the possibly wrapped pattern as @itemno.
            var parameters = new List<SqlParameter>
             {
                 new SqlParameter("@branchno", stockNo),
                 new SqlParameter("@itemno", itemNo),
             };
            var sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            var result = Repository.Database.SqlQuery<DIItemDTO>(sql, parameters.ToArray()).ToList();
            if (result.Count > 1)
            {
                // The key is built from the wrapped pattern. For example, "6901%" gives
                // "DO_6901%__cls_ItemListCache", so any reader of this list must rebuild the key
                // from the same pattern.
                _cache.Add("DO_" + itemNo + "__cls_" + "ItemListCache", result);
                return result.Count;
            }
            else if (result.Count == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // This drops the row when its stock_type equals the filter value. Since only
                    // one row is present, an empty result means the item itself is of the excluded
                    // type.
                    result = result.Where(c => c.stock_type != filterItemNoType).ToList();
                    if (result.Count == 0)
                    {
                        var strMsg = GetItemNoTypeDesc(filterItemNoType);

                        msg = "该商品【" + itemNoShow + "】属于【" + strMsg + "】,不允许" + strMsg + "发生业务！";
                        return 0;
                    }
                }
            }
            else if (result.Count == 0)
            {
                msg = "该商品【" + itemNoShow + "】不存在或者无效！";
                return 0;
            }
            //检索出完整的字段信息
            var itemOld = result.First();
            // Only a single row reaches this point: the multi-row and empty cases have already
            // returned.
            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemOld, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
            return 1;
        }

        /// <summary>
        /// Prices and category names are filled on the queried row before Convert2ItemDTO_New, so
        /// they carry over into the copy. real_qty is set after the copy because the copy does not
        /// carry it.
        /// </summary>
        private DIItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, DIItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName_new(itemDTO);
            //DTO赋值
            itemDTO = Convert2ItemDTO_New(itemDTO);
            if (bFreshItem && bFreshWgt)
            { 
                // Only a weighed fresh barcode sets the quantity from the barcode. FreshItem then
                // gets the amount and flags for its own adjustment.
                itemDTO.real_qty = decFreshQty;
            }
            //修改数量、 针对生鲜条码的特殊处理
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            //刷新DTO添加的项目
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        /// <summary>
        /// 进销调转换（返回商品类）
        /// </summary>
        private DIItemDTO Convert2ItemDTO_New(DIItemDTO item)
        {

            // This is a fixed subset of fields with some renames: purchase_spec becomes spec,
            // purchase_tax becomes tax, and avg_cost becomes cost_price. Any field not listed,
            // such as real_qty, starts at its default.
            var newDto = new DIItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                item_clsname = item.item_clsname,
                item_brandname = item.item_brandname,
                box_conn_qty = item.box_conn_qty
            };
            return newDto;
        }

        /// <summary>
        ///  完整价格信息(采购方式)
        /// </summary>
        private void CompletePriceInfo_new(DIItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The branch for the purchase-price lookup defaults to the current branch, and is
            // replaced by the first four characters of dBranchNo only in the cases below.
            string branchno = string.Empty;
            string dBranchno = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? (object)Convert.ToString(queryParams["dBranchNo"]) : "");
            string cBranchno = Convert.ToString(queryParams.ContainsKey("branchNo") ? (object)Convert.ToString(queryParams["branchNo"]) : "");
            //进销调并且单据营业点是0000
            branchno = curBranchNo;
            // Substring(0, 4) needs at least four characters after Trim, otherwise it throws
            // ArgumentOutOfRangeException. The same applies to dBranchNo and branchNo below.
            if (GarritixInOut == true && branchno.Trim().Substring(0, 4) == "0000")
            {
                // For example, with the current branch "0000" and dBranchNo "0102…", "0102"
                // differs from "0000", so both branches' trade types are fetched.
                if (dBranchno.Trim().Substring(0, 4) != branchno.Trim().Substring(0, 4))
                {
                    var dBranchInfo = this.GetBranchInfo(dBranchno.Trim().Substring(0, 4));
                    var cBranchInfo = this.GetBranchInfo(cBranchno.Trim().Substring(0, 4));
                    // && binds tighter than ||, so this means both are type 2, or both are type 3.
                    if (dBranchInfo.trade_type == "2" && cBranchInfo.trade_type == "2" || dBranchInfo.trade_type == "3" && cBranchInfo.trade_type == "3")
                    {
                        branchno = dBranchno.Trim().Substring(0, 4);
                    }
                    // This switches when the branch from branchNo is type 0 and the dBranchNo
                    // branch is type 3 or 8.
                    if (cBranchInfo.trade_type == "0" && (dBranchInfo.trade_type == "3" || dBranchInfo.trade_type == "8"))
                    {
                        branchno = dBranchno.Trim().Substring(0, 4);
                    }
                    // This switches when one side is type 3 and the other type 8, in either order.
                    if (dBranchInfo.trade_type == "3" && cBranchInfo.trade_type == "8" || dBranchInfo.trade_type == "8" && cBranchInfo.trade_type == "3")
                    {
                        branchno = dBranchno.Trim().Substring(0, 4);
                    }
                }
            }
            //采购方式的进价
            List<PriceDTO> listPrice = GetSchemePrice(new List<string> { item.item_no }, cBranchno, dBranchno, branchno);

            //销售价
            List<PriceDTO> listPriceS = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            // Only the first entry of each price list is used. An empty list leaves the price the
            // query returned unchanged.
            if (listPrice.Any())
            {
                item.price = listPrice.First().price;
            }
            if (listPriceS.Any())
            {
                item.sale_price = listPriceS.First().price;
            }
        }


    }
}
