/*
 * Returns a list of open branches from t_bd_branch_info, one page at a time, and reports how many
 * branches match the filters. Optional filters are stacked onto one IQueryable in turn: name or
 * number search, class prefix, area prefix, a head-branch restriction, and trade-type include and
 * exclude lists. The total is counted before paging. The page is then left-joined back to the
 * branch table on apply_branch_no, and each row becomes a BranchDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ISHOP4.BLL;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class TYAppService
    {
        public List<BranchDTO> GetFromBranches(string clsNo, string loginBranchNo, string loginTradeType, string branchHeader, string tradeType, string filterTradeType, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, bool isArea = false, string curAreaNo = null)
        {
            total = 1;
            curAreaNo = string.IsNullOrEmpty(curAreaNo) ? string.Empty : curAreaNo;
            IQueryable<t_bd_branch_info> branchinfos = this.Repository.t_bd_branch_info.Where(e => e.IsClose != "1");
           

            // query, clsNo and branchHeader are trimmed without a null check, so callers pass
            // empty strings rather than null.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branchinfos = branchinfos.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                branchinfos = branchinfos.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            if (isArea && !string.IsNullOrEmpty(curAreaNo))
            {
                // This compares a prefix of branch_clsno of the same length as curAreaNo, which
                // works like StartsWith on that code.
                branchinfos = branchinfos.Where(e => e.branch_clsno.Substring(0, curAreaNo.Trim().Length) == curAreaNo.Trim());
            }

            //如果不明确指定配货单位，则只出现配货中心或配送中心
            branchinfos = from t in branchinfos
                          where t.trade_type == "2" || t.trade_type == "0" || t.trade_type == "1"
                          select t;
            // "0000" means no head branch is given, so only trade types 2 and 0 remain. Any other
            // value keeps only that one branch, if its type is 0, 1 or 2.
            if (branchHeader.Trim() != "0000")
            {
                branchinfos = from t in branchinfos
                              where t.branch_no == branchHeader.Trim()
                              select t;
            }else
            {
                branchinfos = from t in branchinfos
                              where t.trade_type == "2" || t.trade_type == "0"
                              select t;
            }
            //根据业态过滤分仓,过滤门店列表内容
            if (!string.IsNullOrEmpty(tradeType))
            {
                // tradeType is a pipe-separated list, so "0|2" keeps types 0 and 2 only.
                var tradetypes = tradeType.Split('|').ToList();
                branchinfos = from t in branchinfos
                              where tradetypes.Contains(t.trade_type)
                              select t;
            }
            //根据业态过滤分仓，排除不需要显示的门店列表
            if(!string.IsNullOrEmpty(filterTradeType))
            {
                // Types listed here are removed after the include list is applied, so a type named
                // in both lists is excluded.
                var tradetypes = filterTradeType.Split('|').ToList();
                branchinfos = from t in branchinfos
                              where !tradetypes.Contains(t.trade_type)
                              select t;
            }
            // This is counted before Skip and Take, so total covers all matches and not just the
            // page.
            total = branchinfos.Count();
            var branchs = new List<BranchDTO>();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex starts at 1: for pageIndex 3 and pageSize 20 it skips 40 rows and
                // takes 20. When either value is missing, no order or limit is applied.
                branchinfos = branchinfos.OrderBy(i => i.branch_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            //关联门店
            var _query = from t in branchinfos
                         join l1 in this.Repository.t_bd_branch_info.Where(t => t.branch_no != "" && t.branch_no != null) on t.apply_branch_no equals l1.branch_no into temp
                         from l1 in temp.DefaultIfEmpty()
                         select new BranchDTO
                         {
                             // The apply_branch fields come from a left join, so they are null
                             // when no branch matches apply_branch_no.
                             id = t.branch_no,
                             name = t.branch_name,
                             man = t.branch_man,
                             tel = t.branch_tel,
                             apply_branch_no = l1.branch_no,
                             apply_branch_name = l1.branch_name
                         };
            return branchs = _query.ToList();
        }
    }
}
