/*
 * Builds branch lists for selection. GetFromBranchById narrows open branches by a partial branch
 * number, a class-number prefix, the area, trade type and the header branch, then left-joins each
 * to its apply branch. FilterTradeTypeBranchNos removes branches of trade type "8" from a list
 * already built. The filters stack on one deferred query, which runs against the database only at
 * the final ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure;
 
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
 
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class TYAppService
    {
        public List<BranchDTO> GetFromBranchById(string id, string branchHeader, string tradeType, string filterTradeType, string clsNo, string currentOperId, bool IsAreaLogin = false, string CurrentAreaNo = null)
        {
            EVMETOR.ESHOP5.Application.Common.CommonAppService service = new EVMETOR.ESHOP5.Application.Common.CommonAppService();

            CurrentAreaNo = string.IsNullOrEmpty(CurrentAreaNo) ? string.Empty : CurrentAreaNo;
            // Keeps branches whose IsClose is not "1" and whose number contains the trimmed id. An
            // empty id matches every branch.
            var fromBranches = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));


            // id, clsNo and branchHeader must not be null, since all three are trimmed before any check.
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                fromBranches = fromBranches.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            if (IsAreaLogin && !string.IsNullOrEmpty(CurrentAreaNo))
            {
                // The class number must begin with the area number. For example, area "01" keeps
                // class "0103" but drops "0201".
                fromBranches = fromBranches.Where(e => e.branch_clsno.Substring(0, CurrentAreaNo.Trim().Length) == CurrentAreaNo.Trim());
            }

            // Only trade types "0", "1" and "2" pass this point, and later filters can only narrow
            // the set further.
            fromBranches = fromBranches.Where(t => t.trade_type == "2" || (t.trade_type == "0" || t.trade_type == "1"));


            // A header other than "0000" keeps just that one branch. The header "0000" instead
            // drops trade type "1".
            if (branchHeader.Trim() != "0000")
            {
                fromBranches = fromBranches.Where(e => e.branch_no == branchHeader.Trim());
            }
            else
            {
                fromBranches = fromBranches.Where(t => t.trade_type == "2" || t.trade_type == "0");
            }



            #region 根据场景过滤机构
            if (!string.IsNullOrEmpty(tradeType))//查询出根据场景需要类型的机构
            {
                var arr = tradeType.Split('|').ToList();
                // tradeType is a '|'-separated list, so "0|2" keeps types 0 and 2, intersected
                // with the filters above.
                fromBranches = fromBranches.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))//根据场景去除不需要的机构类型
            {
                var arr = filterTradeType.Split('|').ToList();
                fromBranches = fromBranches.Where(s => !arr.Contains(s.trade_type));
            }
            #endregion




            var branchs = new List<BranchDTO>();



            // The left join keeps branches even when apply_branch_no matches no branch record.
            branchs = (from s in fromBranches
                       join t in Repository.t_bd_branch_info on s.apply_branch_no equals t.branch_no into left1
                       from l1 in left1.DefaultIfEmpty()
                       select new BranchDTO
                       {
                           id = s.branch_no,
                           name = s.branch_name,
                           man = s.branch_man,
                           tel = s.branch_tel,
                           apply_branch_no = l1.branch_no,
                           apply_branch_name = l1.branch_name,
                       }).ToList();


            return branchs;
        }



        public List<BranchDTO> FilterTradeTypeBranchNos(List<BranchDTO> dtos)
        {
            // The type "8" branch numbers are loaded first, and the given list is then filtered in
            // memory by id.
            var branchTypes = Repository.t_bd_branch_info.Where(a => a.trade_type == "8").Select(a => a.branch_no).ToArray();
            dtos = dtos.Where(s => !branchTypes.Contains(s.id)).ToList();
            return dtos;
        }
    }
}
