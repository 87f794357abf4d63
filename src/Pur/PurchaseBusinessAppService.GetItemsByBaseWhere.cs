/*
 * Builds the purchase item-selection query. It starts from a name match, or a name-and-place match
 * when requirePlace is given. For operators other than "1001" it limits the query to items active
 * in t_bd_item_self for one branch. It then drops items by combine_sta, applies
 * GetValidQueryableItems, and adds each condition from CreateSelectItemWhereExpr. Only the
 * operator-branch lookup runs here; the returned query stays deferred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购业务相关应用服务抽象父类
    /// </summary>
    /// <typeparam name="TMaster">数据模型业务方法(主表)</typeparam>
    /// <typeparam name="TDetail">数据模型业务方法(明细表)</typeparam>
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>





    {
        protected override IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, System.Collections.Generic.Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // A missing key becomes an empty string, and so does a null value, because
            // Convert.ToString turns a null object into an empty string.
            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");

            IQueryable<InnerItemInfo> queryableItemList;
            if (string.IsNullOrEmpty(requirePlace))
                queryableItemList = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo);
            else
                queryableItemList = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, false);

            // Operator "1001" skips the branch restriction entirely.
            if (curOperId != "1001")
            {
                var opBranchInfoQuery = from op in Repository.t_sys_operator
                                         join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                                         where op.oper_id == curOperId
                                         select new
                                         {
                                             br.branch_header,
                                             br.trade_type
                                         };

                // This lookup runs at once; if the operator or branch is not found, no branch
                // filter is added.
                var opBranchInfo = opBranchInfoQuery.FirstOrDefault();

                if (opBranchInfo != null)
                {

                    if ((opBranchInfo.trade_type == "1") // 购销
                        ||
                        (opBranchInfo.branch_header != "0000" && opBranchInfo.branch_header != "")) // 不为 0000
                    {
                        // Example: with trade_type "2" and branch_header "0100", only items active
                        // under branch "0100" remain.
                        string branchNo = (opBranchInfo.trade_type == "1") ? curBranchNo : opBranchInfo.branch_header;

                        var supItemQuery = Repository.t_bd_item_self.Where(its => its.branch_no == branchNo && its.status == "1").Select(its => its.item_no);
                        // supItemLst stays a query, so Contains becomes a subquery instead of
                        // loading the item numbers into memory.
                        var supItemLst = supItemQuery.AsQueryable();
                        queryableItemList = queryableItemList.Where(i => supItemLst.Contains(i.item_no));
                    }
                }
            }

            if (!string.IsNullOrEmpty(filterItemNoType))
                queryableItemList = queryableItemList.Where(i => !(filterItemNoType.Contains(i.combine_sta)));

            var itemList = GetValidQueryableItems(queryableItemList);  //返回可用商品列表
            var whereExpList = CreateSelectItemWhereExpr(dicQueryParams); //输入将参数列表进行转换成过滤条件
            if (whereExpList != null && whereExpList.Count > 0)
            {
                // Each expression is ANDed onto the query; a null or empty list leaves itemList
                // unchanged.
                foreach (var whereItem in whereExpList)
                {
                    itemList = itemList.Where(whereItem);
                }
            }

            return itemList;
        }
    }
}
