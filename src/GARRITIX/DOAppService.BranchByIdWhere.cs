/*
 * Builds the list of branch filter expressions that limit which branches a distribution
 * application form may target, starting from the base class's filters and appending more. It reads
 * the type, login branch, branch header and login trade type from the query parameters. It then
 * adds predicates that depend on whether type is "0" or some other value, whether an area query is
 * active, the GarritixInOut and AreaGarritixInOut flags, and two settings from _doSetSrv. If type
 * is missing or empty, only the base filters come back.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.AutoMapper;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    ///门店配货申请单
    public partial class DOAppService
    {
        /// <summary>
        /// 对表头、明细进行where表达式构建
        /// </summary>
        /// <param name="isArea">是否区域查询</param>
        /// <param name="queryParams">查询参数</param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var where = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // The type value is read through a dynamic ToObject<string>() call, so at runtime it
            // must be an object that has that method. The other three keys are converted to string
            // directly, and a missing key becomes "".
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string loginBranchNo = (dynamic)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");
            string branchHeader = (dynamic)(queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "");
            string loginTradeType = (dynamic)(queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "");

            if (!String.IsNullOrEmpty(type))
            {
                #region 申请类型
                // Type "0" handles store applications. Any other non-empty type falls through to
                // the distribution-center branch below.
                if ("0".Equals(type))   //门店
                {
                    // An area query applies only when isArea is true and areaNo is not blank after
                    // trimming.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))//区域查询
                    {
                        // This compares the first four characters of branch_no with the trimmed
                        // login branch, so login "0012" matches a branch such as "0012A".
                        if (AreaGarritixInOut)
                            where.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        else
                        {
                            where.Add(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());

                            // This query is composed, not executed here. Used inside the predicate
                            // below, it excludes branches whose four-character prefix matches an
                            // open branch with trade type "1" or a header other than "0000".
                            var filterBranchNos = from c in Repository.t_bd_branch_info
                                                  where (c.trade_type == "1" || c.branch_header != "0000") && c.IsClose != "1"
                                                  select c.branch_no;

                            where.Add(e => !filterBranchNos.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                    else
                    {
                        // With GarritixInOut and a trade-type "1" login, the allowed branches are
                        // the login's own prefix or branches headed by it. A headquarters login
                        // "0000" with the flag on gets only branches under header "0000".
                        if (GarritixInOut && loginTradeType.Equals("1"))
                            where.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                        else
                            if (loginBranchNo.Trim() != "0000" || !GarritixInOut)
                                where.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                            else
                                where.Add(e => e.branch_header == "0000");
                    }
                }
                else                    //配补货中心
                {
                    // In an area query for a center, only branches under header "0000" are
                    // allowed.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))//区域查询
                    {
                        where.Add(e => e.branch_header == "0000");
                    }
                    else
                    {
                        // A headquarters login "0000" with GarritixInOut skips every filter in
                        // this block and is limited to header "0000".
                        if (loginBranchNo.Trim() != "0000" || !GarritixInOut)
                        {
                            // With GarritixInOut, a trade-type "1" branch may supply itself, which is
                            // why the filter below also allows its own branch_no.
                            if (!(loginTradeType == "1" && GarritixInOut))//门店内部不算
                            {
                                where.Add(e => e.branch_no != loginBranchNo.Trim());
                            }

                            // A trade-type "8" login cannot target other trade-type "8" branches
                            // unless TransferInChainStores() returns true.
                            if (!_doSetSrv.TransferInChainStores() && loginTradeType == "8")
                            {
                                where.Add(e => e.trade_type != "8"); //门店不能给门店申请
                            }

                            // A trade-type "1" login may target branches it heads and any
                            // trade-type "0" or "2" branch.
                            if (loginTradeType == "1")
                            {
                                if (GarritixInOut)
                                    where.Add(e => e.branch_header == loginBranchNo || e.branch_no == loginBranchNo || e.trade_type == "0" || e.trade_type == "2");
                                else
                                    where.Add(e => e.branch_header == loginBranchNo || e.trade_type == "0" || e.trade_type == "2");
                            }
                            else
                            {
                                // For example, branchHeader "0100" keeps branch "0100" itself plus
                                // every branch whose header is "0100".
                                if (branchHeader != "0000")
                                {
                                    where.Add(e => e.branch_header == branchHeader || e.branch_no == branchHeader);
                                }
                                else
                                {
                                    // A trade-type "2" login under header "0000" sees all branches
                                    // with header "0000".
                                    if (loginTradeType == "2")
                                    {
                                        where.Add(e => e.branch_header == "0000");
                                    }
                                    else
                                    {
                                        // A non-headquarters login under header "0000" also
                                        // excludes trade-type "1" branches.
                                        if (loginBranchNo.Trim() != "0000")
                                            where.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                                        else
                                            where.Add(e => e.branch_header == "0000");
                                    }
                                }
                            }
                        }
                        else
                            where.Add(e => e.branch_header == "0000");
                    }
                    //当门店作为配补货中心，只能给其他配补货中心订货
                    if (GlobalContext.Gvar.TradeType == "8" && _doSetSrv.DOOnlyHead())
                    {
                        where.Add(e => e.branch_no.StartsWith("0000"));
                    }
                }
                #endregion
            }

            // The list holds the base filters followed by the added ones, in the order they were
            // added.
            return where;
        }
    }
}
