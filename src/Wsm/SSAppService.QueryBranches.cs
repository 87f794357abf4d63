/*
 * Builds a filtered, optionally paged list of open branches as BranchDTO rows. It starts from
 * every branch not marked closed and narrows the set by a free-text query and a class prefix. It
 * then applies either an area rule or a login-branch rule, followed by included and excluded trade
 * types. Finally it left-joins each branch to the branch named in its apply_branch_no. Two system
 * settings read at the start steer the login-branch rules, and the total is counted before paging.
 */
using Newtonsoft.Json;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Drawing.Drawing2D;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.OleDb;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService
    {
        /// <summary>
        /// query, clsNo and loginBranchNo are always trimmed, and areaNo is trimmed whenever isArea
        /// is true, with no null check, so callers pass empty strings rather than null.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo,string clsNo, string contrainTradeTypes, string filterTradeTypes,
            string query, int? pageIndex, int? pageSize, out int total, string currentOperId,string chainStoreType= "0")
        {
            // Only used together with pindt and loginTradeType to decide the wider store
            // visibility rule further down.
            var goShopAccount = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);

            //采购_配送方式  0配送1直送
            var pindt = _sysSetSrv.GetSystemValByVarId("hq_wholesale", "0", true);

            total = 1;

            var q = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            // A query that is empty or only whitespace adds no filter; otherwise it matches either
            // the branch number or the name.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                q = q.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                q = q.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))    // 新增参数is_area： 是否只查询地区库存的加盟商
            {
                // Keeps branches whose class number begins with the area code; for example, areaNo
                // "01" keeps class "0105" but not "0201".
                q = q.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());

                //chainStoreType  是否查询门店  chainStoreType 为0是查询物流中心 为1是查询门店
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                // Branch numbers of trade type "1" are compared with the first four characters of
                // each candidate's number. "1" keeps non-type-1 direct children of "0000" outside
                // those prefixes, "0" keeps direct children of "0000" or anything under such a
                // prefix, and any other value adds no filter.
                switch (chainStoreType)
                {
                    case "1":
                        q = q.Where(e => e.branch_header == "0000" && e.trade_type != "1" && chainStoreBranches.Contains(e.branch_no.Substring(0, 4)) == false);
                        break;
                    //物流中心 
                    case "0":
                        q = q.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)) == true);
                        break;
                    default:
                        break;
                }
            }
            else   
            {
                // A non-headquarters login sees only its own four-character prefix; login "0012"
                // sees "0012" and "001201".
                if (loginBranchNo.Trim() != "0000")
                {
                    // When all three settings match, branches whose header is the login branch are
                    // also visible.
                    if (loginTradeType == "1" && goShopAccount == "1" && pindt == "1")   // 是门店
                        q = q.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim()); // 非总部下属的门店屏蔽其他门店 branch_header == loginBranchNo.Trim()
                    else
                        //加盟商只能看到自己及其下属直撑
                        q = q.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
                else
                {
                    // Headquarters operator "1001" skips the chain-store filter and sees every
                    // branch it would otherwise exclude.
                    if (currentOperId != "1001")
                    {
                        var chainStoreBranches1 = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                q = q.Where(e => e.branch_header == "0000" && e.trade_type != "1" && chainStoreBranches1.Contains(e.branch_no.Substring(0, 4)) == false);
                                break;
                            case "0":
                                q = q.Where(e => e.branch_header == "0000" || chainStoreBranches1.Contains(e.branch_no.Substring(0, 4)) == true);
                                break;
                            default:
                                break;
                        }
                    }
                    // Compares against the untrimmed loginBranchNo, unlike the other login checks.
                    if (pindt == "0") 
                        q = q.Where(t => t.branch_no.StartsWith(loginBranchNo));
                }
            }

            //限定商家类型
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Pipe-separated list; for example, "1|5" keeps only trade types 1 and 5.
                var arr = contrainTradeTypes.Split('|').ToList();
                q = q.Where(s => arr.Contains(s.trade_type));
            }

            //过滤商家类型
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // Because the first part of the where clause is ORed with true, only the
                // trade-type exclusion decides which branch numbers survive the join on trimmed
                // numbers.
                q = q.Join(
                    from t in Repository.t_bd_branch_info
                    where (
                            (contrainTradeTypes.Contains("5") == false 
                                && t.branch_no.Trim().Length == 4)
                            || true
                        ) 
                        && arr.Contains(t.trade_type) == false
                    select t,
                    q1 => q1.branch_no.Trim(),
                    r => r.branch_no.Trim(),
                    (q1, r) => q1);
            }
            // Left join: apply_branch_no and apply_branch_name stay null when no branch with a
            // non-empty number matches.
            var t_ = from t in q
                     join b in Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null)
                         on t.apply_branch_no equals b.branch_no into left1
                     from l1 in left1.DefaultIfEmpty()
                     select new BranchDTO()
                     {
                         id = t.branch_no,
                         name = t.branch_name,
                         man = t.branch_man,
                         tel = t.branch_tel,
                         apply_branch_no = l1.branch_no,
                         apply_branch_name = l1.branch_name,
                     };

            // Counted before paging, so total reflects every matching row.
            total = t_.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based; page 3 of size 20 skips 40 rows and takes 20. Rows are
                // ordered by id only when paging.
                t_ = t_.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            List<BranchDTO> ret = t_.ToList();
            return ret;
        }
    }
}
