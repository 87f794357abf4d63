/*
 * Returns the open branches whose branch number contains a given fragment, for a rebate plan
 * lookup. One query is narrowed in stages: by area or by the caller's own branch prefix, then by
 * included and excluded trade types, then optionally by a rejoin that drops two more types.
 * Finally each branch is left-joined to its apply branch to fill the DTO. The query runs only at
 * the final ToList, except for the chain-store number lists, which are loaded when built.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 返利方案
    /// </summary>
    public partial class RebatePlanAppService
    {
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            // Read before the id check; it matters only when the login branch is not "0000" and
            // the login trade type is "1".
            var _sysVal = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);
            // A null id throws on Trim, and a blank id returns null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            else
            {
                // Contains is a substring match, so "01" matches both "0001" and "1001".
                var queryable1 = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    //地市优惠券的查询
                    queryable1 = queryable1.Where(b => b.branch_clsno == areaNo.Trim());
                    // Branch numbers of trade type "1", loaded into memory and compared with the
                    // first four characters of each candidate's number.
                    var _chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                    switch (chainStoreType)
                    {
                        // Any chainStoreType other than "1" or "0" leaves the query without this
                        // filter.
                        case "1":
                            queryable1 = queryable1.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !_chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                        case "0":
                            queryable1 = queryable1.Where(e => e.branch_header == "0000" || _chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                    }
                }
                else
                {
                    //判断门店是否为总部
                    if (branchNo.Trim() != "0000")
                    {
                        //登录门店为常规店时，不能查看总部
                        if (loginTradeType == "1" && _sysVal == "1")
                        {
                            // With branchNo "0101", this keeps numbers starting "0101" plus
                            // branches whose header is "0101".
                            queryable1 = queryable1.Where(b => (b.branch_no.Substring(0, 4) == branchNo.Trim() || b.branch_header == branchNo.Trim()));
                        }
                        else
                        {
                            // Only the caller's own four-character prefix is kept.
                            queryable1 = queryable1.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                        }
                    }
                    else
                    {
                        //admin账户，显示门店信息
                        if (currentOperId != "1001")
                        {
                            // Same filter as the area branch, applied to every operator except
                            // "1001", who gets no extra restriction.
                            var _chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                            switch (chainStoreType)
                            {
                                case "1":
                                    queryable1 = queryable1.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !_chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                    break;
                                case "0":
                                    queryable1 = queryable1.Where(e => e.branch_header == "0000" || _chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                    break;
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(tradeType))
                {
                    //只显示选择的门店
                    var arr = tradeType.Split('|').ToList();
                    // A tradeType of "1|3" gives ["1","3"], so only those two trade types remain.
                    queryable1 = queryable1.Where(s => arr.Contains(s.trade_type));
                }

                if (!string.IsNullOrEmpty(filterTradeType))
                {
                    //排除选择的门店
                    var arr = filterTradeType.Split('|').ToList();
                    // Both lists may apply together; a type present in both is excluded.
                    queryable1 = queryable1.Where(s => false == arr.Contains(s.trade_type));
                }
                // This is a substring test, so a value such as "15" also triggers it.
                if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
                {
                    // The self-join on branch_no drops trade types "8" and "6" and orders the rows
                    // by branch number.
                    queryable1 = (from b in queryable1
                                  join b1 in Repository.t_bd_branch_info on b.branch_no equals b1.branch_no
                                  where b1.trade_type != "8" && b1.trade_type != "6"
                                  orderby b.branch_no
                                  select b);
                }
                // The left join keeps branches with no matching apply branch, leaving their apply
                // fields null; blank or null apply numbers never match.
                return (from p in queryable1
                        join b in Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on p.apply_branch_no equals b.branch_no into left1
                        from l1 in left1.DefaultIfEmpty()
                        select new BranchDTO
                        {
                            id = p.branch_no,
                            name = p.branch_name,
                            man = p.branch_man,
                            tel = p.branch_tel,
                            apply_branch_no = l1.branch_no,
                            apply_branch_name = l1.branch_name
                        }).ToList();
            }
        }
    }
}
