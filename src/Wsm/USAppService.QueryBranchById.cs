/*
 * Looks up trading-partner branches whose number contains a search text. It narrows the query
 * first by area or login branch, then by allowed and excluded trade types. It then left-joins each
 * branch to the branch named in its apply_branch_no and returns the result as BranchDTO rows. The
 * query is built step by step on exp and only runs at the final ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

using EVMETOR.ESHOP5.PublicComponent;
using Gma.QrCodeNet.Encoding;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService
    {
        #region 查询往来单位
        /// <param name="id">条件信息(机构编码或机构名称) 为空时查询所有</param>
        /// <param name="loginTradeType">登录机构类型：0总部 1门店 2加盟店 3供应商</param>
        /// <param name="tradeType">指定查询返回往来单位类型(|分隔) 0总部 1门店 2加盟店 3供应商 4乙类供应商 5内部机构</param>
        /// <param name="filterTradeType">返回往来单位过滤掉的类型 0总部 1门店 2加盟店 3供应商 4乙类供应商 5内部机构</param>
        /// <param name="clsNo">机构分类码</param>
        /// <param name="branchNo">机构编码：为'0000'查询机构权限，为其他查询指定用户匹配的机构，将收货与发货机构相互转换</param>
        /// <param name="isArea">是否按区域代码查询(机构分级管理)</param>
        /// <param name="areaNo">区域代码</param>
        /// <param name="currentOperId">当前登录操作人</param>
        /// <returns>返回往来单位列表</returns>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType,
    string clsNo, string branchNo,
    bool isArea, string areaNo, string currentOperId
    , string chainStoreType = "0")
        {

            // Read once up front but only used in the store-login scope check below.
            var customerType = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);
            // A blank or whitespace-only id returns null rather than a list, so callers must
            // handle null as well as empty.
            if (string.IsNullOrEmpty(id.Trim())) return null;
            // Base set: branches not closed whose number contains the trimmed id anywhere, so "01"
            // matches both "0101" and "1001".
            var exp = Repository.t_bd_branch_info.Where(
                       b => b.IsClose != "1"
                       &&
                       b.branch_no.Contains(id.Trim())
                       );
            //加入按区域代码查询(机构分级管理)
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                exp = exp.Where(b => b.branch_clsno == areaNo.Trim());
                // Numbers of all trade_type "1" branches, compared below with the first four
                // characters of each candidate's number.
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                // "1" keeps branches headed by "0000" that are neither type "1" nor prefixed by a
                // type "1" branch. "0" keeps branches headed by "0000" or prefixed by one. Any
                // other value adds no filter.
                switch (chainStoreType)
                {
                    case "1":
                        exp = exp.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        exp = exp.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                //登录时指定机构中料返回往来单位为配送中心机构
                if (branchNo.Trim() != "0000")
                {
                    // A store login with customer type "1" also sees branches whose header is the
                    // login branch. With "0101" it matches "010102" and any branch whose
                    // branch_header is "0101".
                    if (loginTradeType == "1" && customerType == "1")//门店授权范围 处理
                    {
                        exp = exp.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim() || b.branch_header == branchNo.Trim());

                    }
                    else
                    {
                        // Otherwise only branches whose first four characters equal the login
                        // branch.
                        exp = exp.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                    }

                }
                else
                {

                    // With branch "0000", operator "1001" gets no chain-store filter. Every other
                    // operator gets the same rule as the area path.
                    if (currentOperId != "1001")
                    {
                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                exp = exp.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                exp = exp.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                    }


                }
            }

            //指定查询返回往来单位类型
            if (!string.IsNullOrEmpty(tradeType))
            {
                // "1|2" keeps branches of trade type 1 or 2.
                var arr = tradeType.Split('|').ToList();
                exp = exp.Where(s => arr.Contains(s.trade_type));
            }
            //不返回单位类型
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                // Branches whose trade_type is not in the excluded list, matched to candidates by
                // trimmed branch number. A number that occurs twice here yields duplicate results.
                var allowed = Repository.t_bd_branch_info.Where(t => (!filterTradeType.Contains("5") && t.branch_no.Trim().Length == 4 || true) && !arr.Contains(t.trade_type));
                exp = exp.Join(allowed, q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }

            //requested_by 采购方 需求送货库   apply_branch_no 供应方 申请收货方 收货方所在机构 
            var binddate = from p in exp
                           join b in Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null)
                           on p.apply_branch_no equals b.branch_no into left1
                           from l1 in left1.DefaultIfEmpty()
                           select new BranchDTO
                           {
                               // A left join, so branches with no matching apply branch are still
                               // returned.
                               id = p.branch_no,
                               name = p.branch_name,
                               man = p.branch_man,
                               tel = p.branch_tel,
                               apply_branch_no = l1.branch_no,
                               apply_branch_name = l1.branch_name
                           };
            // Runs the composed query. No matches gives an empty list.
            return binddate.ToList();
        }

        #endregion
    }
}
