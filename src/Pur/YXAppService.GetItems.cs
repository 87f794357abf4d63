/*
 * Resolves typed input, an item number or barcode, into one item DTO or a count of candidates for
 * a stock. The input is normalised by temporary-barcode conversion and fresh-barcode parsing. An
 * item query is then narrowed by the operator's branch item list, the main-supplier price table
 * and caller-supplied where expressions. At most popPageSize rows are loaded, checked against
 * supplier and item-type rules, validated and de-duplicated. It returns 0 with msg set on
 * rejection, 1 with itemDTO filled on a unique match, or otherwise the candidate count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class YXAppService






    {      
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams,
            string curOperId,string curBranchNo, out YXItemDTO itemDTO, ref string msg)
        {                                                      
            // itemDTO stays null on every path that does not return 1.
            itemDTO = null;

            #region 杂项
            var isProCodeOpen = SysSettingSrv.IsProCodeOpen();//鲜食处理判断是否要开启        
            var useMainSupply = _yxSetSrv.UseMainSupply();//是否启用商品主供应商控制
            var freshNo = _yxSetSrv.PosPluFreshNo();//鲜食编码开头
            // Absent query parameters fall back to defaults: exact match off, a page size of 200
            // and empty text filters.
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool((dynamic)queryParams["isItemExactMatch"]) : false;
            int popPageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt((dynamic)queryParams["popPageSizeSet"]) : 200;
            var itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            var filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            var requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            #endregion                      
            #region 过滤临时条码
            //过滤临时条码
            var iteCode = ItemConvert(itemNo);
            // ItemConvert yields a replacement code for a temporary barcode; an empty result keeps
            // the typed itemNo.
            if (!string.IsNullOrEmpty(iteCode))
                itemNo = iteCode;
            #endregion
            #region 鲜食处理
            var isFreshItemNo = false;//是否满足鲜食商品规则          
            var isFreshWeight = false;//是否解析了鲜食编码
            var weight = (decimal)0;
            var price = (decimal)0;
            var freash_item_no = "";
            // Fresh parsing runs only when a prefix is configured and the input starts with it;
            // its weight and price go to getItemsEx and otherwise stay 0.
            if (!string.IsNullOrEmpty(freshNo))
            {
                if (itemNo.StartsWith(freshNo))
                {
                    FreshItemParse(freshNo, itemNo.Trim(), out freash_item_no, out isFreshItemNo, out isFreshWeight, out weight, out price);

                    // Only a successful parse replaces itemNo, so later queries, barcode
                    // comparisons and messages use the extracted item number rather than the
                    // scanned code.
                    if (isFreshItemNo)
                        itemNo = freash_item_no;
                }
            }
            #endregion
            #region 处理门店商品
            var supself = false;
            // A requirePlace parameter switches to the query variant that also matches by item
            // name and place.
            var _queryable_item = string.IsNullOrEmpty(requirePlace)
                ? GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch)
                : GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, isItemExactMatch);
            //判断门店是否使用商品主单
            var _br = (from op in Repository.t_sys_operator
                       join br in Repository.t_bd_branch_info
                       on op.branch_no equals br.branch_no
                       where op.oper_id == curOperId
                       select new { br.branch_header, br.trade_type })
                       .FirstOrDefault();
            // An operator with no matching branch row leaves the query unrestricted and supself
            // false.
            if (_br != null)
            {
                if (_br.trade_type == "1" || (_br.branch_header != "0000" && _br.branch_header != ""))
                {
                    #region 处理商品主单
                    supself = true;

                    // Trade type "1" takes its item list from curBranchNo; otherwise the header
                    // branch's list is used.
                    var branchNo = _br.trade_type == "1" ? curBranchNo : _br.branch_header;
                    #region 门店商品
                    //筛选门店商品表 
                    var supItemLst = Repository.t_bd_item_self
                        .Where(its => its.branch_no == branchNo && its.status == "1")
                        .Select(its => its.item_no)
                        .ToList();
                    // Active self-item numbers are loaded into memory first, so this filter checks
                    // membership in a fixed list.
                    _queryable_item = _queryable_item.Where(i => supItemLst.Contains(i.item_no));
                    #endregion
                    #region 主供应商处理
                    if (useMainSupply)
                    {
                        var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                        #region 判断商品使用门店进还是主供应商进
                        //判断商品使用门店进还是主供应商进
                        var pcBranchs = Repository.t_pc_branch_price
                            .Where(x => x.branch_no == branchNo && x.supcust_no == supplyNo);
                        // pcBranchs is still an unexecuted query, so this keeps only items having
                        // a price row for that branch and the selected supplier.
                        _queryable_item = _queryable_item.Where(i => pcBranchs.Where(pc => pc.item_no == i.item_no).Select(pc => pc.item_no).Any());
                        #endregion                    
                    }
                    #endregion
                    #endregion
                }
            }
            #endregion
            #region 进销存筛选       
            // Each returned expression is applied as its own Where, so all must hold; a null or
            // empty result adds no filter.
            var onItemEnterWhere = CreateOnItemEnterWhereExpr(queryParams);
            if (onItemEnterWhere != null
                && onItemEnterWhere.Count > 0)
            {
                foreach (var where in onItemEnterWhere)
                    _queryable_item = _queryable_item.Where(where);
            }
            #endregion
            #region 区分是否完全匹配条码
            // Take caps the loaded candidates, so the count tested below never exceeds
            // popPageSize.
            var iLst = _queryable_item
                .Take(popPageSize)
                .ToList();
            if (iLst.Count == 1)
            {
                #region  匹配条件  
                // The supplier check runs here only outside branch control, because
                // branch-controlled items were already filtered through the branch price table
                // when main-supplier control is on.
                if (useMainSupply && !supself)
                {
                    #region 判断商品主供应商
                    var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                    iLst = iLst
                        .Where(i => i.SupplyNo == supplyNo)
                        .ToList();
                    if (iLst.Count == 0)
                    {
                        msg = "该商品【" + itemNo + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                    #endregion
                }
                #region 主项目业务禁止过滤
                // A requested item-number type must match, otherwise the lookup is rejected with a
                // message naming the type's description.
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    iLst = iLst
                        .Where(i => i.ItemNoType == filterItemNoType)
                        .ToList();
                    if (iLst.Count == 0)
                    {
                        var desc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + desc + "】,不允许" + desc + "发生业务！";
                        return 0;
                    }
                }
                #endregion
                #endregion
            }
            else
            {
                #region 校验商品主供应商 
                // With zero or several hits, the single-item checks are skipped and the main
                // supplier is validated by item number through ValidItemSup.
                if (ValidItemSup(itemNo, curOperId, queryParams, ref msg) == 0) //验证主供应商
                    return 0;
                #endregion
            }
            #endregion
            #region 校验商品数据            
            List<InnerItemInfo> item_lst;
            // ValidateItems can reject by returning 0 with msg set; otherwise item_lst feeds the
            // de-duplication.
            var inLstCount = ValidateItems(iLst, itemNo, out item_lst, ref msg);
            if (inLstCount == 0) return 0;
            var queryable = DistinctQueryableItems(item_lst);
            #endregion
            #region 返回结果
            if (queryable.Count == 1)
            {
                getItemsEx(ref itemDTO, ref msg, isProCodeOpen, isFreshItemNo, isFreshWeight, weight, price, queryable.First());
                return 1;
            }
            else
            {
                //前端应返回未完全匹配的数据信息，以便弹出matchlist
                var itms = queryable.FindAll(i => i.BarCode == itemNo);
                // Several candidates can still count as a unique match: if three remain and
                // exactly one has a barcode equal to itemNo, that one fills itemDTO and 1 is
                // returned.
                if (itms.Count == 1)
                {
                    getItemsEx(ref itemDTO, ref msg, isProCodeOpen, isFreshItemNo, isFreshWeight, weight, price, itms[0]);
                    return 1;
                }
                // Otherwise the candidate count is returned with itemDTO still null, leaving the
                // caller to offer a choice.
                return queryable.Count;
            }
            #endregion
        }
    }
}
