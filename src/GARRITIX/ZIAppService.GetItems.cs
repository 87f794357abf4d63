/*
 * Looks up goods for a stock branch and reports how many matched: 0 when none qualify, 1 when a
 * single item was resolved into itemDTO, or the row count when several were found and cached for a
 * selection list. The item number is first normalised (truncated, parsed as a fresh-scale code,
 * wrapped in % for non-exact search). Next the operator's branch decides isJiaMengPurchase, and
 * SQL from GetItemsByBaseWhereSQL is run with @branchno and @itemno. The exact_or_vague setting
 * may then narrow the rows or re-query without exact matching. isJiaMengPurchase, _curOperId and
 * _curBranchNo are instance fields, set on each call before the SQL is built.
 */
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService
    {
        /// <summary>
        /// 根据条件获取商品
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns>0:获取不到商品 1:检索到唯一商品 n:检索到多个商品</returns>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out ZIItemDTO itemDTO, ref string msg)
        {
            // itemDTO is an out parameter, so it is assigned before any return; it only gets a
            // value when exactly one row survives the filters.
            itemDTO = null;
            var isProCodeOpen = base.SysSettingSrv.IsProCodeOpen(); //是否开启自编码
            //供应链共享相关
            bool useMainSupply = _poSetSrv.UseMainSupply();

            //商品编号：
            string pluFreshNo = _poSetSrv.PosPluFreshNo();
            //是否精确查询参数
            bool isItemExactMatch = Convert.ToBoolean(queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false);
            //分页大小参数
            int popPageSizeSet = Convert.ToInt32(queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200);

            string itemNoPar = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            var itemNo = Convert.ToString(itemNoPar);
            // orgItemNo keeps the number as received, before truncation, fresh parsing or
            // wildcards, and is the value quoted in every message below.
            string orgItemNo = itemNo;
            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");//特殊类型品
            string requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");//提报场
            // itemNo长度大于上限时截断
            string itemNoLimit = ItemConvert(itemNo);
            if (!string.IsNullOrEmpty(itemNoLimit))//只有在超过上限的情况下返回值非空
            {
                itemNo = itemNoLimit;
            }

            // 传入的itemNo可能需要修改
            string freshNoPrefix = pluFreshNo;
            string orgNoOut = "";
            bool isFreshLoop = false;
            bool isFreshScales = false;
            decimal freshWeight = 0;
            decimal freshHasPiece = 0;
            // Only numbers starting with the configured fresh prefix are parsed; an empty prefix
            // setting skips parsing entirely.
            if (!string.IsNullOrEmpty(freshNoPrefix) && itemNo.StartsWith(freshNoPrefix))
            {
                this.FreshItemParse(freshNoPrefix, itemNo.Trim(), out orgNoOut, out isFreshLoop, out isFreshScales, out freshWeight, out freshHasPiece);
                // The number is replaced by the extracted code only when isFreshLoop is reported;
                // the weight and piece values are passed on to GetItemsEx either way.
                if (isFreshLoop)
                {
                    itemNo = orgNoOut;
                }
            }

            if (!isItemExactMatch)
            {
                // For example "123" becomes "%123%", and an empty number becomes "%%".
                itemNo = "%" + itemNo + "%";
            }
            // The parameter names must match the placeholders in the generated SQL and in the
            // ORDER BY appended below.
            var parameters = new List<SqlParameter>() { new SqlParameter("@branchno", stockNo),
                                                        new SqlParameter("@itemno",itemNo) };


            //判断当前门店是否为采购门店
            isJiaMengPurchase = false;

            _curOperId = curOperId;
            _curBranchNo = curBranchNo;

            // Takes the first branch row joined to the current operator; with no match, branch is
            // null and isJiaMengPurchase stays false.
            var branch = (from op in Repository.t_sys_operator
                          join br in Repository.t_bd_branch_info
                          on op.branch_no equals br.branch_no
                          select new { op, br })
                    .Where(s => s.op.oper_id == curOperId)
                    .Select(q => new { q.br.branch_header, q.br.trade_type })
                    .FirstOrDefault();

            if (branch != null)
            {

                // A branch counts as a purchasing franchise when trade_type is "1" or
                // branch_header is anything other than "0000" or ""; a null header also passes
                // both inequality tests.
                if (branch.trade_type == "1" || (branch.branch_header != "0000" && branch.branch_header != ""))
                {
                    isJiaMengPurchase = true;
                }
            }

            string sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

            //采购发起需要查询试销
            var skySet = _sysSrv.GetSystemValByVarId("pi_trial_warehouse", "0", true);
            bool pi_trial_warehouse = skySet.Equals("1");
            if (pi_trial_warehouse)
            {
                if (!string.IsNullOrEmpty(stockNo))
                {
                    // The stock branch's trade type, or empty when the branch is missing or has no
                    // type.
                    string tradetype = Repository.t_bd_branch_info.FirstOrDefault(a => a.branch_no == stockNo)?.trade_type ?? string.Empty;
                    if (tradetype.Equals("6"))
                    {
                        //当前门店类型为试销商店时，只取试销商品
                        sql += " and ii.try_flag='1' ";
                    }
                }
            }

            // In non-exact mode this is always true, since even an empty number became "%%"; the
            // wildcards are part of @itemno, so the equality compares item_no with the wrapped
            // text.
            if (itemNo != "")
            {
                sql += " order by case when ii.item_no = @itemno then '' else ii.item_no END ";
            }

            #region 从数据库中取数

            // Columns are mapped onto ZIItemDTO properties by name.
            var listItemDto = Repository.Database.SqlQuery<ZIItemDTO>(sql, parameters.ToArray()).ToList();
            #endregion

            #region 精确查询条件时返回多个匹配值


            var item_exact_mate = base.sysSetSrv.GetSystemValByVarId("exact_or_vague", "0", true);
            if (!string.IsNullOrEmpty(item_exact_mate) && item_exact_mate == "1")
            {
                //临时变量存放itemno
                var tempItemNo = itemNo.Replace("%", "");
                #region 模糊匹配
                var itemSQL = listItemDto.Select(t => t.item_no).ToList();
                string itemNos = string.Join("|", itemSQL.ToArray());

                //货号完全一致的商品
                var primaryData = listItemDto.Where(a => a.item_no == tempItemNo).ToList();
                // Rows whose item_no equals the searched number take priority over partial
                // matches.
                if (primaryData.Count > 0)
                {
                    listItemDto = primaryData;
                }
                else
                {
                    if (isItemExactMatch) //查询模式
                    {
                        //精确匹配不到时改用模糊查询
                        queryParams["isItemExactMatch"] = false;
                        sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
                        // In exact mode itemNo has no wildcards yet, so "123" is sent as "%123%";
                        // this rebuilt SQL has neither the try_flag filter nor the ORDER BY
                        // appended earlier.
                        var parameters2 = new List<SqlParameter> {
                            new SqlParameter("@branchno", stockNo),
                            new SqlParameter("@itemno","%"+itemNo+"%")
                        };
                        listItemDto = Repository.Database.SqlQuery<ZIItemDTO>(sql, parameters2.ToArray()).ToList();
                    }
                }
                #endregion
            }
            #endregion

            //数据返回-判断是不是返回多个搜索 多个弹窗，单个不弹窗
            if (listItemDto.Count > 1)
            {
                // The key includes any wildcards, e.g. "ZI_%123%__cls_ItemListCache".
                _cache.Add("ZI_" + itemNo + "__cls_ItemListCache", listItemDto);
                return listItemDto.Count;
            }
            else if (listItemDto.Count == 1)
            {
                // The main-supplier check applies only when shared supply is on and the branch is
                // not a purchasing franchise.
                if (useMainSupply && !isJiaMengPurchase)
                {
                    var supply_no = Convert.ToString(queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "");
                    listItemDto = listItemDto.Where(q => q.vendor_code == supply_no).ToList();
                    if (listItemDto.Count == 0)
                    {
                        msg = "该商品【" + orgItemNo + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // Rows whose item_no_type equals the filtered type are removed; if that
                    // empties the list, the item is refused.
                    listItemDto = listItemDto.Where(p => p.item_no_type != filterItemNoType).ToList();
                    if (listItemDto.Count == 0)
                    {
                        string nameType = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + orgItemNo + "】属于【" + nameType + "】,不允许" + nameType + "发生业务！";
                        return 0;
                    }
                }
                // GetItemsEx builds itemDTO from the single row, using the fresh-scale weight and
                // piece values parsed earlier.
                GetItemsEx(ref itemDTO, ref msg, isProCodeOpen, isFreshLoop, isFreshScales, freshWeight, freshHasPiece, listItemDto.First());
                return 1;
            }
            else
            {
                // ValidItemSup may set msg itself; a result of 0 returns at once with that
                // message.
                if (ValidItemSup(orgItemNo, curOperId, queryParams, ref msg) == 0)
                {
                    return 0;
                }
                if (listItemDto.Count == 0)
                {
                    // Reached when no rows were found and ValidItemSup did not return 0.
                    msg = "该商品【" + orgItemNo + "】不存在或者无效！";
                    return 0;
                }
            }
            return 0;
        }

    }
}
