/*
 * Narrows the branch list for branch lookups by adding predicates to the base filter list. The
 * path depends on the "type" query value, the login branch, its trade type, area number and the
 * AreaGarritixInOut and GarritixInOut switches. Type "0" takes one path and any other non-empty
 * type takes the other. An empty or missing type returns the base list unchanged.
 */
using Newtonsoft.Json;
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.GARRITIX;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 配送计划及配送单
    /// </summary>
    public partial class DIAppService

    {
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea
            , string areaNo, Dictionary<string, object> queryParams)
        {           
            var expr = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // A missing key becomes an empty string. "type" is converted with ToObject<string>, so
            // its value must expose that method. The other values are cast straight to string.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            string branchHeader = queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : ""; 
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? (dynamic)queryParams["loginTradeType"] : "";

            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))//配送
                {
                    // areaNo is trimmed only when isArea is true, so area callers must pass a
                    // non-null areaNo.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {//当前登录用户的片区有值
                        if (AreaGarritixInOut)//片区配送开启
                        {
                            // Matches on the first four characters of branch_no. For example,
                            // login "0101" keeps branch "010123".
                            expr.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else//未开启
                        {
                            // Prefix match on the class number. For example, areaNo " 12 " trims
                            // to "12" and keeps branch_clsno "1205".
                            expr.Add(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                        }
                    }
                    else
                    {
                        if (GarritixInOut && loginTradeType.Equals("1"))//入库开启 & 当前登录用户是：配货分公司
                        {
                            expr.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                        }
                        else if (loginBranchNo.Trim() != "0000" || !GarritixInOut)//入库关闭或者当前登录用户不是：配货分公司
                        {
                            // This runs when the login branch is not "0000" or GarritixInOut is
                            // off.
                            expr.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {//入库方是配货分公司,但入库开启时 | 写死查询自己
                            // This is reached only when the login is "0000" with GarritixInOut on
                            // and trade type not "1". The query runs at once, loading every trade
                            // type "1" branch number into memory.
                            var branches = Repository.t_bd_branch_info.Where(t => t.trade_type == "1").Select(e => e.branch_no).ToList();
                            // Keeps branches headed by "0000" or whose number starts with any
                            // loaded trade type "1" number.
                            expr.Add(e => e.branch_header == "0000" || branches.Any(s => e.branch_no.StartsWith(s)));
                        }
                    }
                    
                }
                else//走单
                {
                    // Area users with an area number get no extra predicate on this path.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim())) { }
                    else
                    {
                        if (loginBranchNo.Trim() != "0000" || !GarritixInOut)
                        {
                            // The login branch itself is excluded only while GarritixInOut is off.
                            if (!GarritixInOut)
                            {
                                expr.Add(e => e.branch_no != loginBranchNo.Trim());
                            }

                            // The setting is read again on every call.
                            var purparam = _doSetSrv.TransferInChainStores();
                            if (loginTradeType == "8" && !purparam) //连锁店 如果不是新商采业务方式
                            {

                                expr.Add(e => e.trade_type != "8");
                            }
                            
                            if (loginTradeType == "1")//配货分公司
                            {
                                expr.Add(e => e.branch_header == loginBranchNo || e.branch_no == loginBranchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                            }
                            else
                            {
                                if (branchHeader != "0000")
                                {
                                    // Keeps the header branch and every branch it heads.
                                    expr.Add(e => e.branch_header == branchHeader || e.branch_no == branchHeader);
                                }
                                else
                                {
                                    // The same predicate as the final else: branches headed by
                                    // "0000" that are not trade type "1".
                                    expr.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                                }
                            }
                        }
                        else
                        {
                            expr.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                        }
                    }
                }
            }

            // Returns the base predicates plus any added above.
            return expr;
        }
    }
}
