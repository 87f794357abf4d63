/*
 * Resolves an entered item code for a stock branch into one item DTO, a cached list of candidates,
 * or an error message. The code is normalized by ItemConvert and, when it starts with the
 * configured fresh-product prefix, by FreshItemParse, which also yields a weight and an amount.
 * Unless exact matching is requested, the code becomes a LIKE pattern. The operator's branch sets
 * the isJiaMengPurchase field, then the SQL from GetItemsByBaseWhereSQL runs with @branchno and
 * @itemno. The result is the hit count when several items match, 1 after GetItemsEx fills itemDTO,
 * or 0 with msg set.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService
    {
        /// <summary>
        /// itemDTO stays null unless 1 is returned; callers must read msg on a 0 result.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId,string curBranchNo, out ZOItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            bool isProCodeOpen = base.SysSettingSrv.IsProCodeOpen();
            bool useMainSupply = _poSetSrv.UseMainSupply();
            string pluFreshNo = _poSetSrv.PosPluFreshNo();
            bool isExactMatch = queryParams.ContainsKey("isItemExactMatch") ? queryParams["isItemExactMatch"].TryBool() : false;
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? queryParams["popPageSizeSet"].TryInt() : 200;
            var itemNoIn = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // itemNoIn keeps the raw input so every error message shows what the user typed, not
            // the converted or wildcarded code.
            var itemNo = itemNoIn;
            var filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            var requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            string itemConvertResult = ItemConvert(itemNo);
            if (!string.IsNullOrEmpty(itemConvertResult))
                itemNo = itemConvertResult;
            string freshCode = pluFreshNo;
            string itemNoTemp = "";
            bool isFreshCodeInput = false;
            bool isFreshPartCode = false;
            decimal weightTemp=0;
            decimal moneyTemp = 0;
            // Fresh parsing needs a non-empty prefix setting; the code is only replaced when
            // FreshItemParse reports a fresh code, and the weight and amount it returns go on to
            // GetItemsEx.
            if (!string.IsNullOrEmpty(freshCode) && itemNo.StartsWith(freshCode))
            {
                FreshItemParse(freshCode, itemNo.Trim(), ref itemNoTemp, ref isFreshCodeInput, ref isFreshPartCode, ref weightTemp, ref moneyTemp);
                if (isFreshCodeInput)
                    itemNo = itemNoTemp;
            }
            // For example, "123" becomes "%123%" so the query can match any code containing it.
            if (!isExactMatch)
                itemNo = "%" + itemNo + "%";
            List<SqlParameter> parames = new List<SqlParameter>() { 
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", itemNo) 
            };
            // This is an instance field, so it is reset here on every call before the operator's
            // branch decides it again.
            isJiaMengPurchase = false;
            _curOperId = curOperId;
            _curBranchNo = curBranchNo;
            var dataSupp = Repository.t_sys_operator.Join(Repository.t_bd_branch_info, op => op.branch_no, br => br.branch_no, (op, br) => new { op, br }).Where(z => z.op.oper_id == curOperId).Select(b => new
            {
                branch_header = b.br.branch_header,
                trade_type = b.br.trade_type
            }).FirstOrDefault();
            if (dataSupp != null)
            {
                // Trade type "1" or a branch header other than "0000" and empty marks the purchase
                // as isJiaMengPurchase, which later skips the main-supplier check.
                if (dataSupp.trade_type == "1" || ((dataSupp.branch_header != "0000") && (dataSupp.branch_header != "")))
                {
                    isJiaMengPurchase = true;
                }
            }
            string strSql = this.GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId,curBranchNo);
            List<ZOItemDTO> itemswithfilter = this.Repository.Database.SqlQuery<ZOItemDTO>(strSql,parames.ToArray()).ToList();
            if (itemswithfilter.Count > 1)
            {
                // The key includes the pattern, e.g. "ZO_%123%__cls_ItemListCache", and itemDTO is
                // left null for the caller to pick from the list.
                _cache.Add("ZO_" + itemNo + "__cls_ItemListCache", itemswithfilter);
                return itemswithfilter.Count;
            }
            if (itemswithfilter.Count == 1)
            {
                // With main-supplier mode on, the single item must belong to the supplyNo given in
                // queryParams; a missing supplyNo compares against "".
                if (useMainSupply && !isJiaMengPurchase)
                {
                    var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                    itemswithfilter = itemswithfilter.Where(z => z.supply_no == supplyNo).ToList();
                    if (itemswithfilter.Count == 0)
                    {
                        msg = "该商品【" + itemNoIn + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // checkItemNoType decides whether the item's code fits the requested type; a
                    // non-fitting item is rejected with that type's description.
                    itemswithfilter = itemswithfilter.Where(z => checkItemNoType(z.item_no, filterItemNoType)).ToList();
                    if (itemswithfilter.Count == 0)
                    {
                        var typeName = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNoIn + "】属于【" + typeName + "】,不允许" + typeName + "发生业务！";
                        return 0;
                    }
                }
            }
            else
            {
                // The list is empty here; ValidItemSup may set its own msg, and otherwise the
                // generic not-found message is returned.
                if (ValidItemSup(itemNoIn, curOperId, queryParams, ref msg) == 0)
                {
                    return 0;
                }

                if (itemswithfilter.Count == 0)
                {
                    msg = "该商品【" + itemNoIn + "】不存在或者无效！";
                    return 0;
                }
            }
            // Only one item can remain at this point, and GetItemsEx builds itemDTO from it,
            // passing the fresh-code weight and amount along.
            ZOItemDTO item = itemswithfilter.First();
            GetItemsEx(ref itemDTO,ref msg, isProCodeOpen, isFreshCodeInput, isFreshPartCode, weightTemp, moneyTemp, item);
            return 1;
        }
    }
}
