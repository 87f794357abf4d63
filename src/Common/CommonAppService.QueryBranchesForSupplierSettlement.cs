/*
 * Builds the list of branches a supplier-settlement screen can choose from. It reads the login
 * context from the optional conditions dictionary. It then narrows the branch table by closed
 * status, trade type, search text, class prefix and chain-store scope. Each branch is left-joined
 * to the branch named in its apply_branch_no. Paging is applied, and total filled, only when both
 * page index and page size are given.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;


namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共服务
    /// </summary>
    public partial class CommonAppService
    {
        //供应商结算查询门店时的本库中的连锁与非连锁的sql过滤
        public List<BranchDTO> QueryBranchesForSupplierSettlement(string loginBranchNo, string branchHeaderNo, bool whetherIncludedWareroom, string clsNo, string query, int? pageIndex, int? pageSize, out int total, Dictionary<string, JToken> conditions = null)
        {
            // query and clsNo must be non-null, because both are trimmed directly without a null
            // check.
            query = query.Trim();
            conditions = conditions ?? new Dictionary<string, JToken>();
            // Missing keys fall back to defaults: empty strings, false for IsAreaLogin, and "0"
            // for chainStoreType, which sends the scope filter below to the branchHeaderNo path.
            string currentOperId = conditions.ContainsKey("CurrentOperId") ? conditions["CurrentOperId"].ToObject<string>() : "";
            string currentBranchNo = conditions.ContainsKey("CurrentBranchNo") ? conditions["CurrentBranchNo"].ToObject<string>() : "";
            bool isAreaLogin = conditions.ContainsKey("IsAreaLogin") ? conditions["IsAreaLogin"].ToObject<bool>() : false;
            string currentAreaNo = conditions.ContainsKey("CurrentAreaNo") ? conditions["CurrentAreaNo"].ToObject<string>() : "";
            string chainstoreType = conditions.ContainsKey("chainStoreType") ? conditions["chainStoreType"].ToObject<string>() : "0";
            string currentBranchTradeType = conditions.ContainsKey("CurrentBranchTradeType") ? conditions["CurrentBranchTradeType"].ToObject<string>() : ""; 
            //进销存客户端的门店显示范围【tradeType】
            string tradeType_s = conditions.ContainsKey("tradeType") ? conditions["tradeType"].ToObject<string>() : "";

            // total stays 0 whenever paging is not requested.
            total = 0;

            var list = Repository.t_bd_branch_info.AsQueryable();

            // Both paths drop closed branches and keep trade types 2, 3 and 8 plus the login
            // branch; type 5 is kept only when warerooms are included, and is excluded even for
            // the login branch otherwise.
            if (whetherIncludedWareroom)//如果需要包括仓库
            {
                list = list.Where(b => b.IsClose != "1" && (b.trade_type == "2" || b.trade_type == "3" || b.trade_type == "8" || b.trade_type == "5" || b.branch_no == loginBranchNo));
            }
            else
            {
                list = list.Where(b => b.IsClose != "1" && (b.trade_type == "2" || b.trade_type == "3" || b.trade_type == "8" || b.branch_no == loginBranchNo) && b.trade_type != "5");
            }


            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
                list = list.Where(e => e.branch_no.Contains(query) || e.branch_name.Contains(query));
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
                list = list.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));

            if (!string.IsNullOrEmpty(tradeType_s))
            {
                // tradeType holds values separated by '|'; for example "2|3" keeps only branches
                // of trade type 2 or 3.
                var tradeTypeList = tradeType_s.Split('|').ToList();
                list = list.Where(s => tradeTypeList.Contains(s.trade_type));
            }
            //以下为登录连锁总部无地区选择时的去重
            if (currentOperId != "1001")
            {
                // Scope filtering is skipped entirely for operator "1001". With chainStoreType
                // "1", a login branch of trade type 1 sees itself and the branches it heads, and
                // an area login sees branches whose class number starts with the area number.
                // Branch "0000" sees non-type-1 branches under header "0000", and any other branch
                // sees only itself. Otherwise the list is limited to branchHeaderNo.
                if (chainstoreType == "1")
                {
                    if (currentBranchTradeType == "1")
                        list = list.Where(x => x.branch_header == currentBranchNo || x.branch_no == currentBranchNo);
                    else if (isAreaLogin)
                        list = list.Where(x => x.branch_clsno.StartsWith(currentAreaNo));
                    else
                    {
                        if (currentBranchNo == "0000")
                            list = list.Where(x => x.branch_header == "0000" && x.trade_type != "1");
                        else
                            list = list.Where(x => x.branch_no == currentBranchNo);
                    }
                }
                else
                {
                    list = list.Where(b => b.branch_header == branchHeaderNo);
                }
            }

            // The left join keeps branches with no matching apply branch, leaving their apply
            // fields empty; joined rows with an empty or null branch number are never matched.
            var result = from t in list
                         join b in Repository.t_bd_branch_info
                         .Where(s => s.branch_no != "" && s.branch_no != null)
                         on t.apply_branch_no equals b.branch_no into left1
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
            if (pageIndex != null && pageSize != null)
            {
                total = result.Count();
                // The count is taken before paging, and pageIndex is 1-based: pageIndex 3 with
                // pageSize 20 skips 40 rows, ordered by branch number, and takes 20.
                result = result.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);

            }


            // The query runs against the repository only here.
            return result.ToList();
        }
    }
}
