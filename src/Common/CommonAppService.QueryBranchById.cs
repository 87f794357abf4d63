/*
 * Looks up open branches whose branch number contains a search string, then narrows them by area,
 * login branch, operator grant and trade-type filters. It ends by left-joining each branch to its
 * apply branch to build BranchDTO rows. The filters are added one after another to a single query
 * over Repository.t_bd_branch_info, and that query only runs at the final ToList. The grant check
 * comes from _grantSrv in the area path and from _operGrant in the head-branch path.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{ 
    /// <summary>
    /// 公共类服务
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 查询门店信息
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0", string isRptQuery = "0", string queryType="")
        {
        	///临时将chainStoreType为2的改为1
            bool tmpSignChainStoreTag = false;
            // A chainStoreType of "2" is filtered as if it were "1". The tag keeps note of it, so
            // the head-branch path still applies the chain-store filter for a super-granted
            // operator.
            if (chainStoreType == "2")
            {
                tmpSignChainStoreTag = true;
                chainStoreType = "1";
            }

            #region 参数
            var bspz = new
            {
                id = id,
                branchNo = branchNo,
                areaNo = areaNo,
                queryType = queryType
            };
            #endregion

            // A blank or whitespace-only id returns null, not an empty list, so callers must
            // handle null.
            if (string.IsNullOrEmpty(bspz.id.Trim())) return null;
            // Closed branches (IsClose "1") are dropped. The id match is a substring match, e.g.
            // "01" matches both "0001" and "0102".
            var queryable = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(bspz.id.Trim()));
            bool superFlag = _grantSrv.SuperGrant_flag(currentOperId);
            // The area path runs only when isArea is set and areaNo is not blank; otherwise the
            // login-branch path below runs.
            if (isArea &&!string.IsNullOrEmpty(bspz.areaNo.Trim()))
            {
                queryable = queryable.Where(b => b.branch_clsno == bspz.areaNo.Trim());
                if (!superFlag)
                {
                    // Branch numbers with trade_type "1" are loaded into memory here. Each
                    // branch's first four characters are then checked against this list to find
                    // branches that sit under such a branch.
                    var chainStoreBranches = Repository.t_bd_branch_info
                            .Where(e => e.trade_type == "1")
                            .Select(e => e.branch_no)
                            .ToList();
                    switch (chainStoreType)
                    {
                        case "1":
                            // Type "1" drops branches headed by "0000" unless their own trade type
                            // is "1", and drops any branch whose four-character prefix is a
                            // trade-type-1 branch.
                            queryable = queryable.Where(e => !(e.branch_header == "0000" && e.trade_type != "1") && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                        case "0":
                            // Type "0" keeps only branches headed by "0000" or under a
                            // trade-type-1 prefix. Any other chainStoreType leaves the query as it
                            // is.
                            queryable = queryable.Where(e => (e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0,4))));
                            break;
                    }
                }
            }
            else
            {
                // A login branch of "0000" skips the subtree limits below.
                if (bspz.branchNo.Trim() != "0000")
                {
                    if (loginTradeType=="1")
                    {
                        // Login trade type "1" sees branches under its four-character prefix and
                        // branches whose header is the login branch.
                        queryable = queryable.Where(b => b.branch_no.Substring(0, 4) == bspz.branchNo.Trim() || b.branch_header == bspz.branchNo.Trim());
                    }
                    else
                    {
                        if (isRptQuery=="0")
                        {
                            queryable = queryable.Where(b => b.branch_no.Substring(0, 4) == bspz.branchNo.Trim());
                        }
                        else {
                            // Report queries use the login branch's header instead. This subquery
                            // is not materialised and is matched against the four-character
                            // prefixes of each branch's header and number.
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == bspz.branchNo.Trim()).Select(b => b.branch_header);
                            queryable = queryable.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }
                        
                    }
                }
                else
                {
                    if (!_operGrant.SuperGrant_flag(currentOperId) || tmpSignChainStoreTag)
                    {
                        var chainStoreBranches = Repository.t_bd_branch_info
                                .Where(e => e.trade_type == "1")
                                .Select(e => e.branch_no)
                                .ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                queryable = queryable.Where(e => !(e.branch_header == "0000" && e.trade_type != "1") && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                queryable = queryable.Where(e => (e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                                break;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(tradeType))
            {
                // tradeType is a pipe-separated list to keep, e.g. "1|5" keeps trade types 1 and
                // 5. filterTradeType below removes the types it lists.
                var arr = tradeType.Split('|').ToList();
                queryable = queryable.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                queryable = queryable.Where(s => !arr.Contains(s.trade_type));
            }
            // queryType must match trade_type exactly after trimming, on top of the list filters.
            if(!string.IsNullOrEmpty(bspz.queryType))
            {
                queryable = queryable.Where(s => s.trade_type == bspz.queryType.Trim());
            }

            // Any "5" character in tradeType, including inside "15", triggers a self-join on
            // branch_no that removes trade types 8 and 6 and sorts by branch number.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                var grp = queryable.Join(Repository.t_bd_branch_info, b => b.branch_no, b1 => b1.branch_no, (b, b1) => new
                {
                    b = b,
                    b1 = b1
                })
                .Where(h => ((h.b1.trade_type != "8" && h.b1.trade_type != "6")))
                .OrderBy(h => h.b.branch_no).Select(h => h.b);
                queryable = grp;
            }
            // The left join keeps branches that have no matching apply_branch_no. Rows with an
            // empty or null branch_no are left out of the joined side.
            var msg =
            from p in queryable
            join l1 in
                (from s in Repository.t_bd_branch_info
                 where s.branch_no != "" && s.branch_no != null
                 select s) on p.apply_branch_no equals l1.branch_no into left1
            from l1 in left1.DefaultIfEmpty()
            select new BranchDTO
            {
                id = p.branch_no,
                name = p.branch_name,
                man =  p.branch_man,
                tel = p.branch_tel,
                apply_branch_no = l1.branch_no,
                apply_branch_name = l1.branch_name
            };
            // The composed query is executed here.
            return msg.ToList();
        }
    }
}
