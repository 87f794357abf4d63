/*
 * Builds the list of open branches that one login may see, with each branch's apply branch
 * attached. The query starts from every branch whose IsClose is not "1" and narrows it step by
 * step: by search text and class prefix, then by either area and chain-store scope or the login
 * branch's scope, then by included and excluded trade types and a single queryType. It then joins
 * the apply branch, counts the matches into total, and pages the result when both paging values
 * are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
  public partial class MKAppService
  {
    public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType,bool isArea,string areaNo, string clsNo,
      string contrainTradeTypes, string filterTradeTypes,string query, int? pageIndex, int? pageSize, out int total,string currentOperId,string chainStoreType="0", string isRptQuery="0",string queryType="")
    {
      bool isChainStore = false;
      // A chainStoreType of "2" is handled the same as "1" by the switch below.
      if (chainStoreType=="2")
      {
        isChainStore = true;
        chainStoreType = "1";
      }
      total = 1;//不需要Count，client传回page传入参数为 null 时 no need to count total
      IQueryable<t_bd_branch_info> branches = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
      if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
        branches = branches.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
      if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
        branches = branches.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));

      if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
      {
        // This keeps rows whose branch_clsno begins with the area code; for example, areaNo "01"
        // keeps class "0123".
        branches = branches.Where(e=>e.branch_clsno.Substring(0,areaNo.Trim().Length)==areaNo.Trim());
        // These are the numbers of branches with trade type "1". They are compared with the first
        // four characters of a branch_no, so "0012" matches "0012005".
        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
        switch (chainStoreType)
        {
          case "1"://连锁
            // This keeps branches under header "0000" that are not trade type "1" and whose
            // four-character root is not such a branch.
            branches = branches.Where(e => e.branch_header == "0000" && e.trade_type!="1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
            break;
          case "0": // 直营加盟
            // This keeps branches under header "0000", plus any branch whose four-character root
            // is a trade type "1" branch.
            branches = branches.Where(e =>e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
            break;
          default:
            break;
        }
      }
      else
      {
        if (loginBranchNo.Trim() != "0000")//总部无需过滤
        {
          // For login "0012", this keeps "0012", "0012003", and any branch whose header is "0012".
          if (loginTradeType == "1") //连锁店
            branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
          else
            if (isRptQuery=="0")
              branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
          else
            {
            //如果表中有分店则找到其可能的字根，
                  IQueryable<string> branch_header = Repository.t_bd_branch_info.Where(b=>b.branch_no == loginBranchNo.Trim()).Select(b=>b.branch_header);
                  // This keeps rows whose header root or branch_no root equals the header of the
                  // login branch.
                  branches = branches.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
          }
        }        
      }
      if (!string.IsNullOrEmpty(contrainTradeTypes))
      {
        // A value of "1|3" keeps only trade types "1" and "3".
        List<string> arr = contrainTradeTypes.Split('|').ToList();
        branches = branches.Where(s => arr.Contains(s.trade_type));
      }
      if (!string.IsNullOrEmpty(filterTradeTypes))
      {

        List<string> arr = filterTradeTypes.Split('|').ToList();

        // The join keeps only branches whose trimmed number matches a row whose trade type is not
        // in the excluded list.
        branches = (from q1 in branches
                    join r in (from t in Repository.t_bd_branch_info
                               where ((!(contrainTradeTypes.Contains("5")) && t.branch_no.Trim().Length == 4) || true) && !(arr.Contains(t.trade_type))
                               select t) on q1.branch_no.Trim() equals r.branch_no.Trim()
                    select q1);                                          
      }
      if (!string.IsNullOrEmpty(queryType))
      {
        branches = branches.Where(s => s.trade_type == queryType.Trim());
      }

      //根据查询的表发现，branch_header是在t_bd_branch_info设置的,如果拨入分店不等于拨自己,则需要将拨出分店的头表找出。
      var left = from s in Repository.t_bd_branch_info
                 where (s.branch_no != "" && s.branch_no != null)
                 select s;

      // This is a left join, so branches with no matching apply branch still appear.
      var query1 = from c in branches
                   join d in left
                        on c.apply_branch_no equals d.branch_no
                               into grp
                               from result in grp.DefaultIfEmpty()
                               select new BranchDTO
                               {
                                 id = c.branch_no,
                                 name = c.branch_name,
                                 man = c.branch_man,
                                 tel = c.branch_tel,
                                 apply_branch_no = result.branch_no,
                                 apply_branch_name = result.branch_name,
                               };
      // The total is counted before paging, so it covers every match and not only the returned
      // page.
      total = query1.Count();
      if (pageIndex.HasValue && pageSize.HasValue)
        query1 = query1.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
      return query1.ToList();
    }
  }
}
