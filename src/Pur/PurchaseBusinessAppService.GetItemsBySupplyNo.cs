/*
 * Narrows the shared base item query to the goods of one supplier. The base query comes from
 * GetItemsBySupplyNo's base filter, and the result stays an IQueryable, so the supplier filter is
 * added before anything is run. If TradeType is "1" or BranchHeader is not "0000", an item
 * qualifies when the chosen branch has it active and priced for this supplier. Otherwise an item
 * qualifies when its main supplier matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>





    {

        /// <summary>
        /// 取得指定供应商的基础数据查询信息
        /// </summary>
        /// <param name="id">供应商编号</param>
        /// <param name="stockNo">库存编号</param>
        /// <param name="dicQueryParams">查询信息参数</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前部门</param>
        /// <returns>查询的IQueryable对象信息</returns>
        protected override IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> result = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            // A blank or whitespace-only supplier number leaves the base query unfiltered.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Missing keys fall back to defaults: TradeType "0", BranchHeader "0000". With
                // both defaults the code takes the main-supplier path.
                string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
                bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
                var branch1 = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
                // Example: TradeType "1" with branch_no "0002" filters by branch "0002". TradeType
                // "0" with BranchHeader "0003" filters by branch "0003".
                if (tradeType == "1" || branch1 != "0000")
                {
                    var branchNo = dicQueryParams.ContainsKey("branch_no") ? SIConverter.TryStr(dicQueryParams["branch_no"]) : "";

                    // 表示是从部门调拨单进行来的，这时，供应商以调出总店为准
                    var branch = tradeType == "1" ? branchNo : branch1;

                    #region 对应部门调出

                    IQueryable<t_bd_item_self> itemsQuery = Repository.t_bd_item_self;
                    IQueryable<t_pc_branch_price> supQuery = Repository.t_pc_branch_price;
                    string branchNobranch = branch;
                    // 部门的供应商信息
                    var supItem = from its in itemsQuery
                                  join ibs in supQuery on new { branch_no = its.branch_no, item_no = its.item_no } equals new { branch_no = ibs.branch_no, item_no = ibs.item_no }
                                  where its.branch_no == branchNobranch && its.status == "1" && ibs.supcust_no == id
                                  select its.item_no;
                    var supItemLst = supItem.AsQueryable();

                    // The subquery is composed into the same expression rather than loaded into
                    // memory, so the database evaluates it as an existence check per item.
                    result = result.Where(i => supItemLst.Where(x => x == i.item_no).Any());

                    #endregion
                }
                else // 表示是从采购单进行来的
                {
                    // Compares against the item's main supplier only, with no branch price lookup.
                    result = result.Where(i => i.main_supcust == id);
                }

            }

            return result;
        }
    }
}
