/*
 * Builds a filtered, optionally paged list of open branches from t_bd_branch_info and returns them
 * as BranchDTO rows. The filters are added one after another to a single query: text search, class
 * prefix, then either an area scope with a chain-store rule or a scope based on the login branch,
 * then trade-type include, exclude and exact filters. Each branch that remains is left-joined to
 * its apply branch. The full count goes to total, and a page is cut only when both paging values
 * are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using System.Linq.Expressions;
using EVMETOR.ISHOP4.BLL;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MBAppService
    {
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes,
            string query, int? pageIndex, int? pageSize, out int total, string currentOperId,
            string chainStoreType = "0", string isRptQuery = "0", string queryType = "")
        {
            var chainStoreBranches = new List<string>();
            var isChainStoreJoin = false;
            // A chainStoreType of "2" is turned into "1", so the area switch below filters it the
            // same way as "1".
            if (chainStoreType == "2")
            {
                isChainStoreJoin = true;
                chainStoreType = "1";
            }

            total = 1;
            var result = from s in Repository.t_bd_branch_info
                         where s.IsClose != "1"
                         select s;
            // The values query, clsNo, areaNo and loginBranchNo are trimmed without a null check,
            // so callers must pass non-null strings.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                result = result.Where(e => e.branch_no.Contains(query.Trim())
                                    || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                result = result.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // This keeps branches whose class number starts with the area code. For example,
                // areaNo "01" keeps the class numbers "0101" and "01".
                result = result.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                //连锁区域查询
                chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1")
                                        .Select(e => e.branch_no).ToList();
                // Any chainStoreType other than "0" or "1" leaves the area result without a
                // chain-store filter.
                switch (chainStoreType)
                {
                    case "1"://只返回连锁网点
                        // This keeps branches under header "0000" that are not trade type 1
                        // themselves and whose four-character prefix is not a trade-type-1 branch.
                        result = result.Where(e => e.branch_header == "0000" &&
                                                   e.trade_type != "1" &&
                                                   !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        // This keeps branches under header "0000" and also every branch whose
                        // prefix is a trade-type-1 branch.
                        result = result.Where(e => e.branch_header == "0000" ||
                                     chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                //登录到的不是分公司且不是一级网点，只能调出本机构数据
                if (loginBranchNo.Trim() != "0000")//1.登录到总公司
                {
                    //2.登录到连锁机构
                    if (loginTradeType == "1")
                    {
                        result = result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() ||
                                                   e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        //3.登录到的不是分公司或一级网点
                        if (isRptQuery == "0")
                        {
                            result = result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            //客户表具查询调出与登陆网点有隶属关系的网点数据
                            var exp = from b in Repository.t_bd_branch_info
                                      where b.branch_no == loginBranchNo.Trim()
                                      select b.branch_header;
                            // The query exp holds the login branch's header. The filter keeps
                            // branches whose header prefix or number prefix equals that header.
                            result = result.Where(e => exp.Contains(e.branch_header.Substring(0, 4)) ||
                                                                 exp.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The value is pipe-separated. For example, "1|3" keeps only trade types 1 and 3.
                var arr = contrainTradeTypes.Split('|').ToList<string>();
                result = result.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList<string>();
                // The join keeps rows whose trimmed branch number matches a branch whose trade
                // type is not in the filter list.
                result = (from q1 in result
                          join r in Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type)) on q1.branch_no.Trim() equals r.branch_no.Trim()
                          select q1);
            }
            if (!string.IsNullOrEmpty(queryType))
            {
                result = result.Where(s => s.trade_type == queryType.Trim());
            }

            var lst1 = from s in Repository.t_bd_branch_info
                       where s.branch_no != "" && s.branch_no != null
                       select s;

            // A left join means branches without a matching apply branch still appear, just
            // without apply values.
            var list = from left1 in result
                       join t in lst1
                           on left1.apply_branch_no equals t.branch_no into applyBranches
                       from l1 in applyBranches.DefaultIfEmpty()
                       select new BranchDTO
                       {
                           id = left1.branch_no,
                           name = left1.branch_name,
                           man = left1.branch_man,
                           tel = left1.branch_tel,
                           apply_branch_no = l1.branch_no,
                           apply_branch_name = l1.branch_name,
                       };

            // The total is counted before paging, so it covers every match and not just the
            // current page.
            total = list.Count();
            if (pageIndex != null && pageSize != null)
            {
                // The pageIndex is 1-based. For example, pageIndex 3 with pageSize 20 skips 40
                // rows and takes 20. Ordering by id gives the pages a fixed order.
                list = (from t in list
                        orderby t.id
                        select t).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            // The query is run against the store here.
            return list.ToList();
        }
    }
}
