/*
 * Builds a deferred query for the branches that can be chosen as the sending branch in an order
 * query, and returns each one as a BranchDTO carrying the branch it applied through. Options are
 * read from the queryParams dictionary, and a missing key becomes an empty string or false. Filter
 * expressions are collected in one list: a base restriction, optional class and text filters, and
 * then extra filters chosen by the "type" code. That list goes to Repository.Query with
 * branch_clsno as the sort key. The method returns null for an unrecognised type, or when an area
 * manager asks for type "3" and no branch codes are found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        /// <summary>
        /// 电子订货-业务订单查询-查询调出机构
        /// </summary>
        /// <param name="queryParams">数据查询表达式</param>
        public IQueryable<BranchDTO> QueryBrancheWarehouseInSend(Dictionary<string, object> queryParams)
        {
            //查询条件
            List<Expression<Func<t_bd_branch_info, bool>>> QueryParams = new List<Expression<Func<t_bd_branch_info, bool>>>();
            // Each value goes through dynamic, so a stored value that is not a string fails at run
            // time when it is assigned to the string local.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : string.Empty;
            string header = queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : string.Empty;
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? (dynamic)queryParams["loginTradeType"] : string.Empty;
            bool isAreaManager = queryParams.ContainsKey("isAreaManager") ? SIConverter.TryBool((dynamic)queryParams["isAreaManager"]) : false;
            string currentAreaNo = queryParams.ContainsKey("currentAreaNo") ? (dynamic)queryParams["currentAreaNo"] : string.Empty;
            string query = queryParams.ContainsKey("query") ? (dynamic)queryParams["query"] : string.Empty;
            string clsNo = queryParams.ContainsKey("clsNo") ? (dynamic)queryParams["clsNo"] : string.Empty;
            string type = queryParams.ContainsKey("type") ? (dynamic)queryParams["type"] : string.Empty;//2:出库单【零售业务】 8:出库单【批发业务】 3:配送报告

            //仅连锁机构；
            QueryParams.Add(p => p.trade_type == "5");
            // An empty clsNo adds no class filter, so every class is returned.
            if (!string.IsNullOrEmpty(clsNo))
                QueryParams.Add(p => p.branch_clsno == clsNo);
            //机构编码或机构名称模糊查询
            if (!string.IsNullOrWhiteSpace(query))
                QueryParams.Add(p => p.branch_name.Contains(query) || p.branch_no.Contains(query));

            // The lambdas below capture branch_nos. It is filled with ToList first, so Contains
            // runs against an in-memory list of codes.
            List<string> branch_nos = null;
            IQueryable<t_bd_branch_info> IQueryBranchInfo = null;
            switch (type)
            {
                case "2"://2:出库单【零售业务】
                    {
                        //8：网络化 总部出门店分为 直营 和 加盟 两种（买断除外）
                        //录入登录机构为客部 则 调出机构为登录机构及其下级门店以及加盟店
                        if (GlobalContext.Gvar.TradeType == "8" && _doSetSrv.DOOnlyHead())
                        {
                            // This is added before the role filters below, so it narrows whatever
                            // they allow further.
                            QueryParams.Add(e => e.branch_no.StartsWith("0000"));
                        }
                        if (isAreaManager)//电子订货-订单查询&订单录入 角色为区域经理
                        {
                            // List entries are compared with the first four characters of each
                            // candidate code. If "0001" is in the list, branch "000105" matches,
                            // because Substring(0, 4) gives "0001".
                            branch_nos = this.Repository.t_bd_branch_info.Where(p => p.trade_type != "1").Select(p => p.branch_no).ToList();

                            if (branch_nos != null && branch_nos.Count > 0)
                                QueryParams.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)) || p.branch_no.StartsWith("0000"));
                            else
                                QueryParams.Add(p => p.branch_no.StartsWith("0000"));
                        }
                        else
                        {
                            // Both trade types share the same rule. They exclude the login
                            // branch's own prefix, and the list of non-"1" codes only narrows the
                            // result when it is non-empty.
                            if (loginTradeType == "3" || loginTradeType == "8")//3。加盟 查询上级
                            {
                                branch_nos = this.Repository.t_bd_branch_info.Where(p => p.trade_type != "1").Select(p => p.branch_no).ToList();
                                if (branch_nos == null || branch_nos.Count <= 0)
                                {
                                    // With no codes to match, this accepts any branch outside the
                                    // login prefix, or any branch under the "0000" prefix.
                                    QueryParams.Add(p => !p.branch_no.StartsWith(loginBranchNo) || p.branch_no.StartsWith("0000"));
                                }
                                else
                                {
                                    QueryParams.Add(p => !p.branch_no.StartsWith(loginBranchNo) && (branch_nos.Contains(p.branch_no.Substring(0, 4)) || p.branch_no.StartsWith("0000")));
                                }
                            }
                            else if (loginTradeType == "2")//2、直营 查询本部
                            {
                                // Excludes the login branch and every branch whose code begins
                                // with it.
                                QueryParams.Add(p => !p.branch_no.StartsWith(loginBranchNo));
                            }
                            else if (loginTradeType == "1")//1、客部  查询加盟和直营
                            {
                                // Only trade_type "2" rows feed the list here. The area-manager
                                // and "3"/"8" paths take every row except trade_type "1".
                                branch_nos = this.Repository.t_bd_branch_info.Where(p => p.trade_type == "2").Select(p => p.branch_no).ToList();
                                if (branch_nos == null || branch_nos.Count <= 0)
                                    QueryParams.Add(p => p.branch_no.StartsWith("0000"));
                                else
                                    QueryParams.Add(p => p.branch_no.StartsWith("0000") || branch_nos.Contains(p.branch_no.Substring(0, 4)));
                            }
                        }
                        break;
                    }
                // Unlike type "2", this path never adds the head-only "0000" filter.
                case "3":
                    if (isAreaManager)
                    {
                        branch_nos = this.Repository.t_bd_branch_info.Where(p => p.trade_type == "2" || p.trade_type == "3" || p.trade_type == "8").Select(p => p.branch_no).ToList();
                        if (branch_nos == null || branch_nos.Count <= 0)
                        {
                            // Returns null instead of an empty query, so callers must check for
                            // null before enumerating.
                            return null;
                        }
                        QueryParams.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)));
                    }
                    else
                    {
                        // Limits results to the login branch and the codes that begin with its
                        // number.
                        QueryParams.Add(p => p.branch_no.StartsWith(loginBranchNo));
                    }
                    break;
                // No extra filter is added, so only the trade_type, class and text conditions
                // apply.
                case "8"://8:出库单【批发业务】

                    break;
                // An empty or unrecognised type stops here without querying.
                default:
                    return null;
            }
            // Nothing runs yet. The query executes when the caller enumerates the result.
            IQueryBranchInfo = this.Repository.Query<t_bd_branch_info, string>(QueryParams, e => e.branch_clsno, true);

            // This is a left join: a branch with no matching apply_branch_no still appears, with
            // null apply fields. Blank or null codes are dropped from the join side.
            var result = from t in IQueryBranchInfo
                         join b in this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on t.apply_branch_no equals b.branch_no
                         into left1
                         from l1 in left1.DefaultIfEmpty()
                         select new BranchDTO
                         {
                             id = t.branch_no,
                             name = t.branch_name,
                             man = t.branch_man,
                             tel = t.branch_tel,
                             apply_branch_no = l1.branch_no,
                             apply_branch_name = l1.branch_name
                         };
            // Returns the query unexecuted, so callers can still page or filter it further.
            return result;
        }
    }
}
