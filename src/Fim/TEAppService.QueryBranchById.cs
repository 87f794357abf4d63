/*
 * Searches open branch records whose number contains the given fragment, then narrows them by area
 * or chosen branch, by chain-store mode and by pipe-separated trade types. Each remaining branch
 * is left-joined to its applying branch to build BranchDTO rows. The branch query stays a deferred
 * IQueryable throughout and runs at the final ToList. Only the chain-store number lists are
 * fetched earlier.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class TEAppService
    {        
        #region 公用代码
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType,string filterTradeType, string clsNo, string branchNo,bool isArea, string areaNo,string currentOperId, string chainStoreType = "0")
        {
            // The value is read before the id check and is compared only in the non-area path.
            var adm_customer_type = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);//承租方-客户类别

            // A blank or whitespace-only id returns null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim())) return null;
            // This is a substring match, so id "01" matches both "0101" and "1001".
            var branches = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
            IQueryable<t_bd_branch_info> q;
            //连锁店方式
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {//按片区找门店
                branches = branches.Where(b => b.branch_clsno == areaNo.Trim());
                // This list holds the numbers of type "1" branches. The filters below compare each
                // branch's first four characters against it.
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                // Any chainStoreType other than "1" or "0" leaves the area-filtered set unchanged.
                switch (chainStoreType) {
                    case "1"://显示连锁店
                        // Keeps top-level branches (header "0000") that are not type "1" and whose
                        // prefix is not a type "1" branch number.
                        branches = branches.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        // Keeps top-level branches plus any branch whose four-character prefix is
                        // a type "1" branch number.
                        branches = branches.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                // A specific branchNo filters by four-character prefix. For example, "0102" keeps
                // "010203" but not "010302".
                if(branchNo.Trim() != "0000")
                {//指定机构则优先按指定查询
                    if (loginTradeType == "1" && adm_customer_type == "1")
                    {//连锁店
                        // Branches headed by branchNo are kept as well as those sharing its
                        // prefix.
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim() || e.branch_header == branchNo.Trim());
                    }
                    else { //不是连锁店
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                }
                else
                {//未指定机构则找全部承租方
                    // For the excluded operator, no further narrowing happens here.
                    if (currentOperId != "1001")
                    {//查询下级单位因为登录人机构=全部(0000)，这个查询会报错，因为1001没有finance/Shop/Index2=SelectBranch的权限，所以这里必须排除这个特殊机构，因为当初有设计8、6是可以选全部的
                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType) {
                            case "1"://显示连锁店
                                branches = branches.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                branches = branches.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                    }
                }
            }
            //根据交易类型筛选-
            if (!string.IsNullOrEmpty(tradeType))
            {
                // For example, "2|5" keeps only branches of type "2" or "5".
                var arr = tradeType.Split('|').ToList();
                branches = branches.Where(s => arr.Contains(s.trade_type));
            }
            //根据交易类型筛选
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                // For example, "8|6" drops branches of type "8" or "6".
                branches = branches.Where(s => !arr.Contains(s.trade_type));
            }
                // This is a substring test, so "15" also matches. The self-join drops types "8"
                // and "6" and is the only path that orders results.
                if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
                {
                    q = branches.Join(Repository.t_bd_branch_info, b => b.branch_no, b1 => b1.branch_no, (b, b1) => new { b, b1 })
                        .Where(h => h.b1.trade_type != "8" && h.b1.trade_type != "6")
                        .OrderBy(h => h.b.branch_no)
                        .Select(h => h.b);
                }
                else
                {
                    q = branches;
                }
                // GroupJoin with DefaultIfEmpty makes this a left join, so branches with no
                // matching apply_branch_no still appear.
                var l = q
                    .GroupJoin(Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), p => p.apply_branch_no, b => b.branch_no, (p, left1) => new { p, left1 })
                    .SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO
                    {
                        id = h.p.branch_no,
                        name = h.p.branch_name,
                        man = h.p.branch_man,
                        tel = h.p.branch_tel,
                        apply_branch_no = l1.branch_no,
                        apply_branch_name = l1.branch_name
                    });
                // Executes the composed query.
                return l.ToList<BranchDTO>();
        }
        #endregion
    }
}
