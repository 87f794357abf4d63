/*
 * Looks up open branches whose number contains the given id, narrows them by pipe-separated trade
 * types to keep or drop, and returns them as BranchDTO rows carrying each branch's apply branch.
 * The query is built step by step and only runs at ToList.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {

        /// <summary>
        /// 根据机构号查询机构（仅查询出当前机构）
        /// </summary>
        public List<BranchDTO> QueryBranchByIdNotlimited(string id, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo)
        {
            // An id that is empty or only whitespace gives null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;
            // Contains is a substring match, so id "01" matches "0101" and "2010" alike; rows with
            // IsClose "1" are dropped.
            var result1 = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
            if (!string.IsNullOrEmpty(tradeType))
            {
                // "1|5" becomes ["1","5"]; a branch is kept only if its trade_type equals one of
                // these exactly.
                var arr = tradeType.Split('|').ToList();
                result1 = result1.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                // Any trade_type named here is removed.
                result1 = result1.Where(s => !arr.Contains(s.trade_type));
            }
            // This is a substring test on the whole string, so "15" also enters this branch.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                // Each branch is joined to the branch whose number is its own first four
                // characters, and kept only when that branch's trade_type is not 8, 5 or 6.
                result1 = from b in result1
                          join b1 in Repository.t_bd_branch_info
                          on b.branch_no.Substring(0,4) equals b1.branch_no
                          where b1.trade_type != "8" && b1.trade_type != "5" && b1.trade_type != "6"
                          orderby b.branch_no
                          select b;
            }
            var result = from s in Repository.t_bd_branch_info
                         where s.branch_no != "" && s.branch_no != null
                         select s;
            // The left join keeps every branch even when no branch matches its apply_branch_no.
            var result2 = from p in result1
                          join left1 in result on p.apply_branch_no equals left1.branch_no into left2
                          from left in left2.DefaultIfEmpty()
                          select new BranchDTO
                          {
                              id = p.branch_no,
                              name = p.branch_name,
                              man = p.branch_man,
                              tel = p.branch_tel,
                              apply_branch_no = left.branch_no,
                              apply_branch_name = left.branch_name
                          };



            var result3 = result2.ToList();
            return result3;
        }
    }
}
