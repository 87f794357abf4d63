/*
 * Lists branches and looks up items for the requisition service, filtering items by the
 * destination branch's sale flags. QueryBranches builds a filtered branch query, left-joins each
 * branch to its apply branch, counts it and optionally pages it. GetItems and LoadSelectItems
 * first choose a base lookup by the system value "enterQueryItem_alpha". They then reject items
 * whose t_pc_branch_price row for the "dBranchNo" query parameter carries a blocking sale_flag.
 * All data comes through Repository, and _sysSetSrv supplies the setting.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService

    {
        public List<BranchDTO> QueryBranches(bool isArea, string areaNo, Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            var  branchQueryWhere = CreateBranchWhereExpression(isArea, areaNo, queryParams);
            var branches = Repository.Query<t_bd_branch_info, string>(branchQueryWhere, e => e.branch_clsno, true);
            var applyBranches = from s in Repository.t_bd_branch_info
                where s.branch_no != "" && s.branch_no != null
                select s;
            // The left join keeps a branch even when no branch matches its apply_branch_no, so
            // apply_branch_no and apply_branch_name come back empty instead of the branch being
            // dropped.
            var queryList = from t in branches
                join b in applyBranches on t.apply_branch_no equals b.branch_no into left1
                from l1 in left1.DefaultIfEmpty()
                select new BranchDTO
                {
                    id = t.branch_no,
                    name = t.branch_name,
                    man = t.branch_man,
                    tel = t.branch_tel,
                    apply_branch_no = l1.branch_no,
                    apply_branch_name = l1.branch_name
                };
            // The total is counted before paging, so it reports every matching branch rather than
            // the size of the returned page.
            total = queryList.Count();
            if (pageIndex != null && pageSize != null)
            {
                // Pages are 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                // Paging happens only when both values are given; otherwise every row is returned.
                queryList = queryList.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return queryList.ToList();
        }

        public override int GetItems(string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo, out YDItemDTO itemDTO, ref string msg)
        {
            int result = 0;

            // A setting of "1" selects GetItems_beta; any other value, including the default "0",
            // selects GetItemsByParent.
            if (_sysSetSrv.GetSystemValByVarId("enterQueryItem_alpha", "0", true) == "1")
                result = base.GetItems_beta(stockNo, queryParams, curOperId, curBranchNo, out itemDTO, ref msg);
            else
                result = GetItemsByParent(stockNo, queryParams, curOperId, curBranchNo, out itemDTO, ref msg);

            // An item flagged out of stock at the destination branch is replaced by an empty DTO,
            // and result becomes 0 with a message naming the item.
            if (itemDTO != null && result == 1)
            {
                
                string dbranchNo = queryParams.ToList().Find(u => u.Key == "dBranchNo").Value;
                if(IsOutOfGoods(itemDTO.item_no,dbranchNo))
                {
                    msg = "该商品【" + itemDTO.item_no + "】已经淘汰,不允许发生业务！";
                    result = 0;
                    itemDTO = new YDItemDTO();
                }
            }
            // Because result was reset above, this stop-purchase check runs only for items that
            // passed the previous check.
            if (itemDTO != null && result == 1)
            {
                string dbranchNo = queryParams.ToList().Find(u => u.Key == "dBranchNo").Value;
                if (IsNoBuyOfGoods(itemDTO.item_no, dbranchNo))
                {
                    msg = "该商品【" + itemDTO.item_no + "】已经停购,禁止门店要货！";
                    result = 0;
                    itemDTO = new YDItemDTO();
                }
            }
            return result;
        }

        public override List<YDItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex,
            int? pageSize,
            out int total)
        {
            List<YDItemDTO> itemList = null;
            total = 0;

            if (_sysSetSrv.GetSystemValByVarId("enterQueryItem_alpha", "0", true) == "1")
            itemList = base.LoadSelectItems_alpha(type, id, stockNo, dicQueryParams, currentOperId, currentBranchNo, pageIndex, pageSize,
                out total);

            // The base LoadSelectItems runs whenever the alpha path is off or returned null.
            if (itemList == null)
                itemList = base.LoadSelectItems(type, id, stockNo, dicQueryParams, currentOperId, currentBranchNo, pageIndex, pageSize,
                    out total);

            string dbranchNo = string.Empty;
            if (dicQueryParams != null && dicQueryParams.ContainsKey("dBranchNo"))
                dbranchNo = SIConverter.TryStr(dicQueryParams["dBranchNo"]);
            // Without a destination branch, the list is returned unfiltered.
            if (string.IsNullOrEmpty(dbranchNo))    return itemList;

            // Sale flags "2" and "3" both exclude an item from the list, while IsOutOfGoods treats
            // only "2" as blocking.
            List<string> invalidItemNos = Repository.t_pc_branch_price.Where(i => (i.sale_flag == "2" || i.sale_flag == "3") && i.branch_no == dbranchNo).Select(i=>i.item_no).ToList();
            if (invalidItemNos == null || invalidItemNos.Count == 0) return itemList;
           
            var queryList =from s in itemList
                where !invalidItemNos.Contains(s.item_no)
                select s;
            return queryList.ToList();

        }
        /// <summary>
        /// Returns true only when a price row exists for this branch and item and its sale_flag is
        /// "2"; a missing row counts as not out of stock.
        /// </summary>
        public bool IsOutOfGoods(string itemNo, string branchNo)
    {
        var item = Repository.t_pc_branch_price.FirstOrDefault(u => u.branch_no == branchNo && u.item_no==itemNo);
        return item != null && item.sale_flag == "2";
    }
    
    }
}
