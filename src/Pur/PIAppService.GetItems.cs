/*
 * Looks up purchase-entry items for a scanned or typed item code within a stock branch, and
 * returns how many are usable. First the code is normalized: it goes through ItemConvert, then a
 * fresh-item barcode parse, then is turned into a LIKE pattern. The base SQL from
 * GetItemsByBaseWhereSQL, with optional extra filters and ordering, is then run with @branchno and
 * @itemno. If more than one row comes back, the list is cached. If exactly one comes back, it is
 * filtered by supplier and item type, validated, and expanded into itemDTO. If none come back, msg
 * is set. Along the way the method writes the instance fields isJiaMengPurchase, _curOperId and
 * _curBranchNo.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService
    {
        #region Override Method

        /// <summary>
        /// Returns the number of candidate rows when there are several, 1 when itemDTO was filled,
        /// and 0 on any failure, with msg set by this method or by ValidItemSup.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out PIItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            var isOpenProCode = base.SysSettingSrv.IsProCodeOpen();



            var useMainSupply = this._poSetSrv.UseMainSupply();// 采购参数设置 - 是否启用总部统一供应商

            var configFreshNo = _poSetSrv.PosPluFreshNo();  //采购参数设置中配置的果蔬店本部门编号前缀



            var isItemExactMatch = queryParams.ContainsKey("isItemExactMatch")
                   ? SIConverter.TryBool(queryParams["isItemExactMatch"])
                   : false;
            var popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;

            var itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";

            var scanItemNo = itemNo; //原扫描商品

            var filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";

            var requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";

            // A non-empty result from ItemConvert replaces the code, while scanItemNo keeps the
            // original text for the user messages below.
            var convertItemNo = ItemConvert(itemNo);
            if (!string.IsNullOrEmpty(convertItemNo)) itemNo = convertItemNo;

            var fresh_det_NO = configFreshNo;
            var fresh_price_type = "";
            var fresh_is_price = false;//增加是否要找价
            var fresh_is_weight = false;
            decimal fresh_price = 0;
            decimal fresh_weight = 0;
            // The fresh parse runs only when a prefix is configured and the code starts with it.
            // When it asks for a price lookup, the search uses fresh_price_type instead, and the
            // parsed price and weight are handed to GetItemsEx.
            if (!string.IsNullOrEmpty(fresh_det_NO) && itemNo.StartsWith(fresh_det_NO))
            {
                FreshItemParse(fresh_det_NO, itemNo.Trim(), ref fresh_price_type, ref fresh_is_price,
                    ref fresh_is_weight, ref fresh_price, ref fresh_weight);
                if (fresh_is_price)
                {

                    itemNo = fresh_price_type;
                }
            }


            // A 13-character code without Chinese is searched as-is. Otherwise, unless exact
            // matching is requested, the code becomes a pattern: "1234567890" becomes
            // "1234567890%" (prefix match), and "abc" becomes "%abc%". An empty code becomes "%%",
            // so it matches everything.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13/* 扫描条码。取完整值 */)
            {
            }
            else if (!isItemExactMatch)
            {
                if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                {
                    itemNo += "%";
                }
                else
                {
                    itemNo = "%" + itemNo + "%";
                }
            }

            List<SqlParameter> paraList = new List<SqlParameter>() 
            {
                new SqlParameter("@branchno",stockNo),
                new SqlParameter("@itemno",itemNo),
            };
            isJiaMengPurchase = false;

            this._curOperId = curOperId;
            _curBranchNo = curBranchNo;
            // Reads the branch header and trade type of the operator's own branch. If the operator
            // is not found, isJiaMengPurchase stays false.
            var b2 = (from op in Repository.t_sys_operator
                      join br in Repository.t_bd_branch_info
                      on op.branch_no equals br.branch_no
                      where op.oper_id == curOperId
                       select new { op, br }
                      ).Select(a => new
                      {
                          branch_header = a.br.branch_header,
                          trade_type = a.br.trade_type,
                      }).FirstOrDefault();
            //判断是否是加盟总部采购的门店。即使被统采但是采的还是加盟总部的商品。也按照加盟采购处理
            if (b2 != null)
            {
                // A trade_type of "1", or any branch_header other than "0000" or empty, counts as
                // franchise purchasing. A null header also passes this test.
                if (b2.trade_type == "1" || (b2.branch_header != "0000" && b2.branch_header != ""))
                {
                    isJiaMengPurchase = true;
                }
            }

            var sql = this.GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            //试算采购选择的是本部门的话，那么只搜索需要试算采购的商品
            var trialPoFlag = this._sysSrv.GetSystemValByVarId("pi_trial_warehouse", "0", true).Equals("1");
            // The try_flag filter is added only when the system value pi_trial_warehouse is "1"
            // and the stock branch's trade_type is "6". An unknown or empty stockNo adds nothing.
            if (trialPoFlag)
            {
                if (!string.IsNullOrEmpty(stockNo))
                {
                    var trade_type = base.Repository.t_bd_branch_info.FirstOrDefault(a => a.branch_no == stockNo)?.trade_type ?? string.Empty;
                    if (trade_type.Equals("6"))
                    {
                        sql += " and ii.try_flag='1' ";
                    }
                }
            }

            if (itemNo != "")
            {
                // A row whose item_no equals the parameter gets the sort key '', which puts it
                // ahead of every other item number.
                sql += " order by case when ii.item_no = @itemno then '' else ii.item_no END ";
            }
            var items = (from item in Repository.Database.SqlQuery<PIItemDTO>(sql, paraList.ToArray()) select item).ToList();

            /*精确匹配还是模糊匹配：1为精确匹配，0为模糊匹配*/
            var exact_or_vague = base.sysSetSrv.GetSystemValByVarId("exact_or_vague", "0", true);
            // With exact_or_vague set to "1", an item whose code equals the unpatterned search
            // text wins alone. Otherwise, an exact-match request falls back to one fuzzy query.
            if (!string.IsNullOrEmpty(exact_or_vague) && exact_or_vague == "1")
            {
                /* matchItems 匹配的商品编码（多个商编号编号，通过“|”符号连接）*/
                var tempItemNo = itemNo.Replace("%", "");
                var ItemNos = items.Select(t => t.item_no).ToList();
                string matchItems = string.Join("|", ItemNos.ToArray());

                /* 判断商编是否有完全匹配的商品，有则只取这一个匹配的商品，没有则继续 */
                var carItems = items.Where(t => t.item_no == tempItemNo).ToList();
                if (carItems.Count > 0)
                {
                    items = carItems;
                }
                else
                {
                    /* 当扫描精准匹配的值比如商品编码等于13位时，搜索不到，可进行模糊搜索 */
                    if (isItemExactMatch)
                    {
                        // This writes false back into the caller's queryParams dictionary, so the
                        // rebuilt SQL and any later reader see fuzzy mode.
                        queryParams["isItemExactMatch"] = false;

                        sql = this.GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

                        paraList = new List<SqlParameter>() 
                        {
                            new SqlParameter("@branchno",stockNo),
                            new SqlParameter("@itemno","%" + itemNo + "%"),
                        };

                        items = (from item in Repository.Database.SqlQuery<PIItemDTO>(sql, paraList.ToArray()) select item).ToList();
                    }
                }
            }

            // The cache key uses the patterned code, for example "PI_%abc%__cls_ItemListCache",
            // and the caller only gets the count back.
            if (items.Count > 1)
            {
                //设置缓存
                _cache.Add("PI_" + itemNo + "__cls_ItemListCache", items);
                return items.Count;
            }
            else if (items.Count == 1)
            {
                #region 根据总部统供参数和是否加盟采购处理

                // With a headquarters supplier enabled and no franchise purchasing, the single
                // item is kept only if supply_flag is 1 or its supply_no equals the supplyNo query
                // parameter.
                if (useMainSupply && !isJiaMengPurchase)//启用总部统一供应商，而且不是加盟采购
                {
                    var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                    items = items.Where(t => t.supply_flag == 1 || t.supply_no == supplyNo).ToList();
                    if (items.Count == 0)
                    {
                        msg = "该商品【" + scanItemNo + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }

                //过滤是否属于加工品等
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // filterItemNoType names the item type the caller requires. If the single item
                    // has a different item_type_code, it is rejected, and GetItemNoTypeDesc
                    // supplies the wording for the message.
                    var buf = items;
                    items = buf.Where(a => a.item_type_code == filterItemNoType).ToList();
                    if (items.Count == 0)
                    {
                        var itemNoType = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + scanItemNo + "】属于【" + itemNoType + "】,不允许" + itemNoType + "发生业务！";
                        return 0;
                    }
                }
                #endregion

                // Validation uses the matched item_no rather than the scanned text, which may
                // differ after conversion or fresh parsing.
                if (ValidItemSup(items[0].item_no, curOperId, queryParams, ref msg) == 0)//验证商品供应商不为空
                {
                    return 0;
                }

                _curBranchNo = curBranchNo;
                // items.First() is the one row left after the filters above, so it is always
                // present here.
                GetItemsEx(ref itemDTO, ref msg, isOpenProCode, fresh_is_price, fresh_is_weight, fresh_price, fresh_weight,
                    items.First());
                return 1;
            }
            else
            {
                // With no rows found, the supplier check on the original scanned code runs first,
                // so its message takes precedence over the "does not exist" message.
                if (ValidItemSup(scanItemNo, curOperId, queryParams, ref msg) == 0)//验证商品供应商不为空
                {
                    return 0;
                }
                if (items.Count == 0)
                {
                    msg = "该商品【" + scanItemNo + "】不存在或者无效！";
                    return 0;
                }
            }

            return 0;
        }


        #endregion
    }
}
