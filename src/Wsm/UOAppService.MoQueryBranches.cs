/*
 * Builds a filtered, optionally paged list of open branches as BranchDTO objects. String filters
 * are read from queryParams, and any missing key becomes an empty string. An IQueryable over
 * t_bd_branch_info is narrowed step by step: text search, then area or login-branch scope, then
 * allowed and excluded trade types. A left join adds the name of each branch's apply branch. The
 * query stays deferred until Count and ToList run, so total is counted before paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 配送单应用服务类
    /// </summary>
    public partial class UOAppService
    {
        public List<BranchDTO> MoQueryBranches(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams
                , int? pageIndex, int? pageSize, out int total
            )
        {
            string specialPara = queryParams.ContainsKey("specialPara") ? queryParams["specialPara"] : "";
            string contrainTradeTypes = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            string tmp = queryParams.ContainsKey("filterTradeType") ? queryParams["filterTradeType"] : "";
            // This value is converted with ToObject<string>, while the other keys are assigned
            // straight from the dynamic value.
            string query = queryParams.ContainsKey("query") ? queryParams["query"].ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "";
            string currentOperId = queryParams.ContainsKey("currentOperId") ? queryParams["currentOperId"] : "";
            // Both system values are compared as strings below, and "3" and "0" are the defaults
            // passed in.
            var top = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);
            var hqwholesale = _sysSetSrv.GetSystemValByVarId("hq_wholesale", "0", true);
            var branches = this.Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // Matches the trimmed text against either branch number or branch name.
                branches = branches.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            //市区域
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                branches = branches.Where(e => e.branch_clsno == areaNo.Trim());
            }
            else
            {
                // When areaNo is blank, branches are scoped by the login branch instead of the
                // area, even if isArea is true.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1" && top == "1" && hqwholesale == "1")
                    {
                        // This applies only when the login trade type is "1" and both settings are
                        // "1". It keeps branches whose first four characters equal the login
                        // branch, or whose branch_header is the login branch.
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    if (hqwholesale == "0")
                    {
                        // The login branch here is "0000", so only branch numbers starting with
                        // "0000" are kept. When hq_wholesale is not "0", no scope filter applies.
                        branches = branches.Where(t => t.branch_no.StartsWith(loginBranchNo));
                    }
                }

            }

            //控制的商品业态
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The trade types are pipe-separated, so "1|2" keeps only branches of type 1 or 2.
                var arr = contrainTradeTypes.Split('|').ToList();
                branches = branches.Where(s => arr.Contains(s.trade_type));
            }
            //非商品业态（比如商品不同业态配送不同门店，就不允许订购不同业态的商品）
            if (!string.IsNullOrEmpty(tmp))
            {
                var arr = tmp.Split('|').ToList();
                // A branch is kept only when a row with the same trimmed branch_no has a
                // trade_type outside the pipe-separated exclusion list.
                branches = branches.Join(this.Repository.t_bd_branch_info
                    .Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type))
                    , q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }

            // Only rows with a non-empty branch_no can be matched as apply branches.
            var viewBranch = this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);

            // GroupJoin with DefaultIfEmpty acts as a left join, so branches with no matching
            // apply branch are still returned.
            var info = branches.GroupJoin(
                    viewBranch,
                    rep => rep.apply_branch_no,
                    ret => ret.branch_no,
                    (t, left1) => new
                    {
                        t,
                        left1
                    })
                    .SelectMany(joined => joined.left1.DefaultIfEmpty(),
                        (joined, l1) => new BranchDTO
                        {
                            id = joined.t.branch_no,
                            name = joined.t.branch_name,
                            man = joined.t.branch_man,
                            tel = joined.t.branch_tel,
                            apply_branch_no = l1.branch_no,
                            apply_branch_name = l1.branch_name
                        });

            total = info.Count();
            if (pageIndex != null && pageSize != null)
            {
                // Ordering by id is applied only when paging. For example, pageIndex 3 with
                // pageSize 20 skips 40 rows and takes 20.
                info = info.OrderBy(i => i.id).Skip((int)pageSize * ((int)pageIndex - 1)).Take((int)pageSize);
            }

            return info.ToList();
        }
    }
}
