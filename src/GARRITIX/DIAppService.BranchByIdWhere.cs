/*
 * Builds the list of filter predicates that picks which branch records a lookup may return. It
 * starts from the base class's list and, for a non-empty "type" parameter, adds predicates chosen
 * by that type, by whether an area code is given, by the login branch and trade type, and by the
 * GarritixInOut and AreaGarritixInOut switches. The caller gets the list back to apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DIAppService
    {
        
           /// <summary>
           /// Each predicate added here is built as an expression tree, so it can be translated by
           /// the query provider rather than run in memory.
           /// </summary>
           public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // The base conditions are kept, and the code below only appends to them, so it can
            // narrow the base filter but never widen it.
            var condition = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // The type value is read through ToObject<string>(), unlike the other parameters,
            // which are cast straight to string. A missing key gives "", which skips every branch
            // below.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string loginBranchNo = (dynamic)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");
            string branchHeader = (dynamic)(queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "");
            string loginTradeType = (dynamic)(queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "");
            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))//待接收的物料抬头仓
                {
                    // When isArea is true, areaNo must not be null, because Trim() is called on it
                    // here and again inside the predicates.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))//运营中心
                    {
                        if (AreaGarritixInOut)//按区域中心查看
                        {
                            // Matches on the first four characters of branch_no. For example,
                            // login "0101" matches branch "010123".
                            condition.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            // Prefix match on branch_clsno. For example, areaNo "12" matches
                            // "1203" but not "2112".
                            condition.Add(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                        }
                    }
                    else
                    {
                        if (GarritixInOut && loginTradeType.Equals("1"))//直采 DC 区域物流 转储
                        {
                            // Keeps branches inside the login branch's four-character prefix, plus
                            // any branch whose header is the login branch.
                            condition.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                        }
                        else if (loginBranchNo.Trim() != "0000" || !GarritixInOut)//请选择单据 其它 如果按区域入库 登录账号为总厂 就跳过if -搜索0000  加上按区域中心查看的处理
                        {
                            condition.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            // ToList runs this query at once. The resulting branch numbers are
                            // then captured in the predicate below as a fixed list.
                            var branches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();//总中心加全部DC
                            // A branch passes if its number starts with any loaded trade_type "1"
                            // branch number, or if its header is "0000".
                            condition.Add(e => e.branch_header == "0000" || branches.Any(s => e.branch_no.StartsWith(s)));//DC转储调剂有
                        }
                    }

                }
                else //待配送/配送(销售单退回)的物料
                {
                    // In the area case, no predicate is added, so only the base conditions apply.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))//运营中心
                    {
                    }
                    else
                    {
                        // Only a "0000" login with GarritixInOut on skips this block and gets the
                        // filter below instead.
                        if (loginBranchNo.Trim() != "0000" || !GarritixInOut)//如果按区域入库 登录账号为0000 就跳过  加上按区域中心查看的处理
                        {
                            if (!GarritixInOut)
                            {
                                // Without GarritixInOut, the login branch cannot pick itself.
                                condition.Add(e => e.branch_no != loginBranchNo.Trim());
                            }
                            var transferInChainStores = _doSetSrv.TransferInChainStores();//连锁门店之间物料申请开关 false为关
                            // A trade type "8" login is shut out from other trade type "8"
                            // branches unless the chain-store switch is on.
                            if (loginTradeType == "8" && !transferInChainStores)
                            {
                                condition.Add(e => e.trade_type != "8");
                            }
                            if (loginTradeType == "1") //如果DC 审核的话 显示自己和总中心
                            {
                                condition.Add(e => e.branch_header == loginBranchNo || e.branch_no == loginBranchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                            }
                            else
                            {
                                if (branchHeader != "0000")//DC账号                                
                                {
                                    // Limits results to the branches under the login's header,
                                    // plus the header branch itself.
                                    condition.Add(e => e.branch_header == branchHeader || e.branch_no == branchHeader);
                                }
                                else//如果登录账号是dc(totalCategory=5) 则只显示type是非直采的机构信息例如：连锁店 ？
                                {
                                    condition.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                                }
                            }
                        }
                        else//登录账号是0000
                        {
                            condition.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                        }
                    }
                }
            }
            return condition;
        }
    }
}
