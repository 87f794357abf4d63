/*
 * Returns branch records with trade_type "5" for a warehouse selection list. Which branches are
 * visible depends on the caller's login branch number, trade type, area-manager flag, area number
 * and a "type" mode. Filter expressions are first gathered into pfList and passed with a
 * branch_clsno key to Repository.Query. The result is left-joined back to the branch table to add
 * the applying branch's number and name, then counted into total and optionally paged. An
 * unsupported mode, and some login combinations, return null with total still 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService


    {
        public List<BranchDTO> QueryBrancheWarehouseInSend(Dictionary<string, dynamic> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            // Set before any check so that every early null return leaves total at 0.
            total = 0;

            // Each branch of the mode logic below adds its own conditions here, so the final query
            // only sees what was collected for the chosen mode.
            var pfList = new List<Expression<Func<t_bd_branch_info, bool>>>();

            // A missing key falls back to an empty string, so the equality checks against "0000"
            // or mode codes simply fail rather than throw.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo")
                ? queryParams["loginBranchNo"]
                : string.Empty;

            string branchHeader = queryParams.ContainsKey("branchHeader")
                ? queryParams["branchHeader"]
                : string.Empty;

            string loginTradeType = queryParams.ContainsKey("loginTradeType")
                ? queryParams["loginTradeType"]
                : string.Empty; //登录机构贸易类型

            // An absent flag is treated as not being an area manager.
            bool isAreaManager = queryParams.ContainsKey("isAreaManager")
                ? SIConverter.TryBool(queryParams["isAreaManager"]) : false;  // 是否为管理员

            string currentAreaNo = queryParams.ContainsKey("currentAreaNo")
                ? queryParams["currentAreaNo"]
                : string.Empty; // 管理片区编号

            string query = queryParams.ContainsKey("query")
                ? queryParams["query"]
                : string.Empty;

            string clsNo = queryParams.ContainsKey("clsNo")
                ? queryParams["clsNo"]
                : string.Empty;

            string type = queryParams.ContainsKey("type")
                ? queryParams["type"]
                : string.Empty;  // 接收机构方类别
            // Every mode starts from branches whose trade_type is "5".
            pfList.Add(p => p.trade_type == "5");
            if (!string.IsNullOrEmpty(clsNo))
                pfList.Add(p => p.branch_clsno == clsNo);
            // A blank or whitespace-only search adds no condition; otherwise it matches part of
            // either the name or the branch number.
            if (!string.IsNullOrWhiteSpace(query))
                pfList.Add(p => p.branch_name.Contains(query) || p.branch_no.Contains(query));

            if (type == "2")
            {
                //配货类
                if (loginBranchNo == "0000" && !isAreaManager)
                {
                    // Example: "00001" qualifies, while "0000" itself is excluded by the length
                    // check.
                    pfList.Add(p => p.branch_no.StartsWith("0000") && p.branch_no.Length > 4);      //如果是总部登录且不是管理员登录取总部分店
                }
                else if (isAreaManager)
                {
                    pfList.Add(p => p.branch_clsno == currentAreaNo);  //如果是管理员登录取片区的机构
                }
                else
                {
                    pfList.Add(p => p.branch_no.StartsWith(loginBranchNo));    //如果不是总部登录取当前门店的配送仓库
                }
            }
            //平台销售单,调入机构方
            else if (type == "3")
            {
                // This condition is added on top of whichever of the three cases below applies, so
                // both must hold.
                if (GlobalContext.Gvar.TradeType == "8" && _dySetSrv.DYOnlyHead())
                {
                    pfList.Add((e => e.branch_no.StartsWith("0000")));
                }
                if (loginBranchNo == "0000" && !isAreaManager)    //总部登录且不是管理员登录 无限制
                {
                    // The query is deferred; Count() below runs it, and it is embedded again in
                    // the predicate as a subquery.
                    var tradeType2Branchs = (from p in Repository.t_bd_branch_info where p.trade_type == "2" select p.branch_no);

                    // With no trade_type "2" branch at all, this mode gives null rather than an
                    // empty list.
                    if (tradeType2Branchs == null || tradeType2Branchs.Count() <= 0) return null;

                    // Branches are matched by their first four characters, e.g. "00011" matches a
                    // trade_type "2" branch "0001".
                    pfList.Add(p => tradeType2Branchs.Contains(p.branch_no.Substring(0, 4)));
                }
                else if (loginTradeType == "2")
                {
                    var branchNo = loginBranchNo;
                    // The logged-in branch is left out of the prefix list, so its own branches
                    // appear only when their number begins with "0000".
                    var tradeType2Branchs = (from p in Repository.t_bd_branch_info where p.trade_type == "2" && p.branch_no != branchNo select p.branch_no);

                    pfList.Add(p => tradeType2Branchs.Contains(p.branch_no.Substring(0, 4)) || p.branch_no.StartsWith("0000"));
                }
                else
                {
                    // This also selects trade_type "2" branches; when none exist, only branches
                    // numbered from "0000" are offered.
                    var tradeType7Branchs = (from p in Repository.t_bd_branch_info where p.trade_type == "2" select p.branch_no);

                    if (tradeType7Branchs == null || tradeType7Branchs.Count() <= 0)
                    {
                        pfList.Add(p => p.branch_no.StartsWith("0000"));
                    }
                    else
                    {
                        pfList.Add(p => tradeType7Branchs.Contains(p.branch_no.Substring(0, 4)) || p.branch_no.StartsWith("0000"));
                    }
                }
            }
            else if (type == "8")
            {
                //缺货双击找货来源
                if (loginBranchNo == "0000" && !isAreaManager)      //总部登录且不是管理员登录 无限制
                {
                    // The head office may see branches under any prefix whose trade_type is not
                    // "2"; if none exist the result is null.
                    var tradeTypes = (from p in Repository.t_bd_branch_info where p.trade_type != "2" select p.branch_no);

                    if (tradeTypes != null && tradeTypes.Count() > 0)
                        pfList.Add(p => tradeTypes.Contains(p.branch_no.Substring(0, 4)));
                    else return null;
                }
                else if (isAreaManager)
                {
                    // Area managers get the same rule, further limited to their area and also
                    // excluding trade_type "1".
                    var tradeTypes = (from p in Repository.t_bd_branch_info where p.trade_type != "2" && p.trade_type != "1" && p.branch_clsno == currentAreaNo select p.branch_no);
                    if (tradeTypes != null && tradeTypes.Count() > 0)
                        pfList.Add(p => tradeTypes.Contains(p.branch_no.Substring(0, 4)));
                    else return null;
                }
                else if (loginTradeType == "1")
                {
                    pfList.Add(p => p.branch_no.StartsWith(loginBranchNo));      //如果是大仓登录只取总部
                }
                else if (loginTradeType == "2")
                {
                    // Trade type "2" logins get no result for this mode.
                    return null;
                }
                else
                {
                    pfList.Add(p => p.branch_no.StartsWith(loginBranchNo));    //如果不是总部登录取当前门店的配送仓库
                }
            }
            else { return null; }

            var queryable = Repository.Query<t_bd_branch_info, string>(pfList, e => e.branch_clsno, true);

            // The left join keeps branches whose apply_branch_no has no match; rows with an empty
            // or null branch_no are not join candidates.
            var branchs = from t in queryable
                          join b in Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null)
                               on t.apply_branch_no equals b.branch_no
                          into left1
                          from l1 in left1.DefaultIfEmpty()
                          select new BranchDTO
                          {
                              id = t.branch_no,
                              name = t.branch_name,
                              man = t.branch_man,
                              tel = t.branch_tel,
                              apply_branch_no = l1.branch_no,
                              apply_branch_name = l1.branch_name,
                          };

            // Counted before paging, so total is the full match count.
            total = branchs.Count();

            // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20;
            // paging happens only when both are given.
            if (pageIndex.HasValue && pageSize.HasValue) branchs = branchs.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);

            return branchs.ToList();
        }

    }
}
