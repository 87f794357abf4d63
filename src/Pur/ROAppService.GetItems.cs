/*
 * Looks up items for a purchase-order line in a stock branch from a typed item code and query
 * parameters. It returns the number of matches and, when there is exactly one, fills itemDTO. The
 * code is first rewritten by ItemConvert, then parsed as a weighed fresh-item barcode when it
 * starts with the configured prefix, then turned into a LIKE-style pattern unless an exact match
 * is requested. Before GetItemsByBaseWhereSQL builds the query, the method sets isJiaMengPurchase,
 * _curOperId and _curBranchNo from the operator's branch. Several matches are cached for a later
 * pick. A single match must pass the supplier, item-type and ValidItemSup checks before GetItemsEx
 * fills the DTO.
 */
using Quartz.Simpl;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out ROItemDTO itemDTO, ref string msg)
        {
            var isProCodeOpen = base.SysSettingSrv.IsProCodeOpen();
            var useMainSupply = _poSetSrv.UseMainSupply();
            var posFresh = _poSetSrv.PosPluFreshNo();
            itemDTO = null;
            var isItemExactMatch = Convert.ToBoolean(queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false);
            var popPageSize = Convert.ToInt32(queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200);
            // queryItemNoWhere keeps the code as typed for user messages, while itemNo is
            // rewritten below.
            var queryItemNoWhere = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            var itemNo = queryItemNoWhere;
            var filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");
            var requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");
            // The converted code replaces the typed one only when ItemConvert returns a non-empty
            // value.
            var itemNoEx = ItemConvert(itemNo);
            if (!string.IsNullOrEmpty(itemNoEx))
            {
                itemNo = itemNoEx;//取货码要求自动转换
            }
            //计量商品
            var freshPosNo = posFresh;
            var newFreshItemNo = "";
            var isFreshItem = false;
            var isTareEx = false;//是否皮重
            decimal tare = 0;
            decimal unitPrice = 0;
            // FreshItemParse receives the trimmed code and returns its results by ref. itemNo is
            // swapped only when the code parses as a fresh item; tare and unitPrice are passed on
            // to GetItemsEx.
            if (!string.IsNullOrEmpty(freshPosNo) && itemNo.StartsWith(freshPosNo))
            {
                FreshItemParse(freshPosNo, itemNo.Trim(), ref newFreshItemNo, ref isFreshItem, ref isTareEx, ref tare, ref unitPrice);
                if (isFreshItem)
                    itemNo = newFreshItemNo;
            }
            //商品码大于10位的弹窗精确查找
            if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length == 13 && !SIConverter.IsHasChinese(itemNo))
            {

            }
            else
            {
                // A 13-character code without Chinese characters is kept unchanged. Otherwise,
                // outside exact-match mode, a code of 10 or more characters gets a trailing
                // wildcard ("6901234567" becomes "6901234567%"), and anything else is wrapped
                // ("abc" becomes "%abc%").
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = string.Format("%{0}%", itemNo);
                    }
                }
            }
            // These parameters are bound to the SQL text returned by GetItemsByBaseWhereSQL, so
            // the names must match that text.
            var sqlParams = new List<SqlParameter> {
                new SqlParameter("@branchno",stockNo),
                new SqlParameter("@itemno",itemNo),     
            };
            isJiaMengPurchase = false;
            _curOperId = curOperId;
            _curBranchNo = curBranchNo;
            // Finds the branch of the current operator. If no operator row exists,
            // isJiaMengPurchase stays false.
            var r = from op in Repository.t_sys_operator
                    join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                    where op.oper_id == curOperId
                    select new { branch_header = br.branch_header, trade_type = br.trade_type };
            var d = r.FirstOrDefault();
            if (d != null)
            {
                // A branch counts as franchise when trade_type is "1" or it has a header other
                // than "0000" or empty.
                if (d.trade_type == "1" || (d.branch_header != "0000" && d.branch_header != ""))
                {
                    isJiaMengPurchase = true;
                }
            }
            var sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            var itemList = Repository.Database.SqlQuery<ROItemDTO>(sql, sqlParams.ToArray()).ToList();
            var itemCount = itemList.Count();
            //保存商品列表到缓存
            if (itemCount > 1)
            {
                // The key uses the rewritten itemNo, wildcards included (e.g.
                // "%abc%_ItemListCache"). itemDTO stays null here.
                _cache.Add(itemNo + "_ItemListCache", itemList);
                return itemCount;
            }
            if (itemCount == 1)
            {
                // The main-supplier check is skipped for franchise purchases. A missing supplyNo
                // becomes "", which rejects any item that has a supplier.
                if (useMainSupply && !isJiaMengPurchase)
                {
                    //获取主供应商商品
                    var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "");
                    itemList = itemList.Where(t => t.supply_no == supplyNo).ToList();
                    if (itemList.Count == 0)
                    {
                        msg = "该商品【" + queryItemNoWhere + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }
                //库中库过滤项
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // Keeps the item only if its type equals the requested filter. The error
                    // message uses the type's description.
                    itemList = itemList.Where(t => t.type == filterItemNoType).ToList();
                    if (itemList.Count == 0)
                    {
                        var type = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + queryItemNoWhere + "】属于【" + type + "】,不允许" + type + "发生业务！";
                        return 0;
                    }
                }
                //第三方供应商验证
                if (ValidItemSup(queryItemNoWhere, curOperId, queryParams, ref msg) == 0)
                {
                    return 0;
                }
                _curBranchNo = curBranchNo;
                var item = itemList.First();
                GetItemsEx(ref itemDTO, ref msg, isProCodeOpen, isFreshItem, isTareEx, tare, unitPrice, item);
                return itemCount;
            }
            else
            {
                //第三方供应商验证
                if (ValidItemSup(queryItemNoWhere, curOperId, queryParams, ref msg) == 0)
                {
                    return 0;
                }
                else if (itemCount == 0)
                {
                    msg = "该商品【" + queryItemNoWhere + "】不存在或者无效！";
                    return 0;
                }
                return 0;
            }
        }
    }
}
