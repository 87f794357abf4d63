/*
 * Looks up purchase-order item candidates for a store from a typed-in code and reports the outcome
 * as a count. The code is first normalised through ItemConvert and fresh-code parsing. Unless
 * exact matching is requested, it is then widened into a LIKE pattern and bound as @itemno to the
 * SQL built by GetItemsByBaseWhereSQL. Before querying, it sets isJiaMengPurchase, _curOperId and
 * _curBranchNo, which other members of the class can read. Multiple hits are cached for a later
 * pick. A single hit passes supplier, nature, open-order and ValidItemSup checks before GetItemsEx
 * fills itemDTO.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService

    {
        
        #region 自定义方法
        /// <summary>
        /// Returns the hit count when there is more than one match, 1 when itemDTO was filled, and
        /// 0 on rejection. On the success path msg can still carry the open-order question set
        /// below.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo,
            out POItemDTO itemDTO, ref string msg)
        {
            // oitemNo keeps the raw input for messages, the open-order lookup and ValidItemSup,
            // while itemNo becomes the search pattern.
            var oitemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            var filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            var requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";

            // Only the single-match path overwrites this, so every other return leaves itemDTO
            // null.
            itemDTO = null; 
            //是否启用单据审核才允许订货
            var sysValue = _sysSetSrv.GetSystemValByVarId("check_aprove_goods", "0", true);
            var needSheetAprove = sysValue.Equals("1");
            //是否商品编码+供应商 唯一
            var isProviderCode = base.SysSettingSrv.IsProCodeOpen();
            //是否启用使用主供应商控制
            var useMainSupply = _poSetSrv.UseMainSupply();
            //商品先精确查询
            var backMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            var pageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;// 查询长度暂定为200
            //判断是否生鲜
            var freshItemNo = _poSetSrv.PosPluFreshNo();
            // The converted code replaces the input only when non-empty, so an empty conversion
            // falls back to the raw text.
            var itemNoStr = ItemConvert(oitemNo);
            var itemNo = oitemNo;
            if (!string.IsNullOrEmpty(itemNoStr))
            {
                itemNo = itemNoStr;
            }
            var freshFlag = freshItemNo;
            var oItemNo = "";
            var firstItemFlag = false;
            var oitemNoIsFirst = false;
            decimal originalPrice = 0;
            decimal sellPrice = 0;
            // When the code starts with the configured fresh prefix, FreshItemParse extracts an
            // item code and prices. itemNo switches to the parsed code only if firstItemFlag comes
            // back true. The prices and flags go on to GetItemsEx.
            if (!string.IsNullOrEmpty(freshFlag) && itemNo.StartsWith(freshFlag))
            {
                FreshItemParse(freshFlag, itemNo.Trim(), ref oItemNo, ref firstItemFlag, ref oitemNoIsFirst, ref originalPrice,
                    ref sellPrice);
                if (firstItemFlag)
                {
                    itemNo = oItemNo;
                }
            }
            // A 13-character code with no Chinese is searched unchanged, and so is any code when
            // backMatch is true. Otherwise, "6901234567" (10 chars) becomes "6901234567%" as a
            // prefix match, while "6901234" or empty input becomes "%6901234%" or "%%".
            if (!string.IsNullOrEmpty(itemNo) && !itemNo.Trim().IsHasChinese() && (itemNo.Trim().Length == 13))
            {
                //13位国标码按原码精确检索
            }
            else if (!backMatch)
            {
                if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !itemNo.Trim().IsHasChinese())
                {
                    itemNo = itemNo + "%";
                }
                else
                {
                    itemNo = "%" + itemNo + "%";
                }
            }

            // The branch parameter is the stock number, not curBranchNo.
            List<SqlParameter> sqlParams = new List<SqlParameter>() { new SqlParameter("@branchno", stockNo), new SqlParameter("@itemno", itemNo) };

            
            //验证当前操作员所属门店是否佳盟门店
            isJiaMengPurchase = false;
            _curOperId = curOperId;
            _curBranchNo = curBranchNo;
            // Reads the operator's branch header and trade type. If no operator row matches,
            // isJiaMengPurchase stays false.
            var jmResult = from op in Repository.t_sys_operator
                           join br in Repository.t_bd_branch_info
                           on op.branch_no equals br.branch_no
                           select new
                           {
                               op,
                               br
                           };
            jmResult = jmResult.Where(o => o.op.oper_id == curOperId);
            var jmModel = jmResult.Select(o => new
            {
                o.br.branch_header,
                o.br.trade_type
            }).FirstOrDefault();

            if (jmModel != null)
            {
                // Either trade_type "1" or a header other than "0000" and empty marks the
                // purchase, which later skips the main-supplier check.
                if (jmModel.trade_type == "1" || (jmModel.branch_header != "0000" && jmModel.branch_header != ""))
                {
                    isJiaMengPurchase = true;
                }
            }


            var searchSql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            List<POItemDTO> itemList = Repository.Database.SqlQuery<POItemDTO>(searchSql, sqlParams.ToArray()).ToList();
            if (itemList.Count > 1)
            {
                //找到多条商品，缓存供选择
                _cache.Add("PO_" + itemNo + "__cls_ItemListCache", itemList);
                return itemList.Count;
            }
            else
            {
                if (itemList.Count == 1)
                {
                    //如果启用了使用主供应商控制，先判读是否多个供应商的商品
                    if (useMainSupply && !isJiaMengPurchase)
                    {
                        // A missing supplyNo becomes "", which only keeps rows whose supply_no is
                        // "".
                        var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                        itemList = itemList
                            .Where(e => e.supply_no == supplyNo).ToList();
                        if (itemList.Count == 0)
                        {
                            msg = "该商品【" + oitemNo + "】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }

                    //过滤物模商品
                    if (!string.IsNullOrEmpty(filterItemNoType))
                    {
                        // Keeps the row only if item_nature equals the requested type exactly;
                        // otherwise the type's description goes into the message.
                        itemList = itemList.Where(e => e.item_nature.Equals(filterItemNoType)).ToList();
                        if (itemList.Count == 0)
                        {
                            var itemNoTypeName = GetItemNoTypeDesc(filterItemNoType);
                            msg = "该商品【" + oitemNo + "】属于【" + itemNoTypeName + "】,不允许" + itemNoTypeName + "发生业务！";
                            return 0;
                        }
                    }


                    if (needSheetAprove)
                    {
                        var valieTime = DateTime.Now;

                        // Finds detail lines for the raw input code whose master is approved, has
                        // order_status "0", is in this branch and has valid_date not yet past. A
                        // hit only sets a question in msg and does not stop the flow.
                        IQueryable<string> sheetNoList = from a in Repository.t_pm_sheet_detail
                                                         where a.item_no == oitemNo && Repository.t_pm_sheet_master.Where(b =>
                                                                                                                b.sheet_no ==
                                                                                                                a.sheet_no &&
                                                                                                                b.approve_flag =="1"&& b.order_status=="0"
                                                                                                                && b.branch_no ==
                                                                                                                stockNo
                                                                                                                && b.valid_date >= valieTime).Count() >
                                                                                                            0
                                                         select a.sheet_no;
                        if (sheetNoList.Count() > 0)
                        {
                            string sheetNos = string.Join(",", sheetNoList);
                            msg = "商品编码为[" + oitemNo + "]检测到有已审核未处理的采购订单,是否允许重复？";
                        }
                    }

                    // ValidItemSup gets the matched item_no here but the raw input on the
                    // zero-match path. There it runs before the not-found check, so its own msg
                    // wins.
                    if (ValidItemSup(itemList[0].item_no, curOperId, queryParams, ref msg) == 0)
                    {
                        return 0;
                    }

                }
                else
                {
                    if (ValidItemSup(oitemNo, curOperId, queryParams, ref msg) == 0)
                    {
                        return 0;
                    }

                    if (itemList.Count == 0)
                    {
                        msg = "该商品【" + oitemNo + "】不存在或者无效！";
                        return 0;
                    }
                }

                // Exactly one row remains here, since every other count has already returned.
                POItemDTO itemDetail = itemList.First();
                GetItemsEx(ref itemDTO, ref msg,
                     isProviderCode, firstItemFlag, oitemNoIsFirst, originalPrice, sellPrice, itemDetail
                    );
                return 1;
            }
           
        }
        #endregion
    }

}
