/*
 * Returns a list of VIP card records that are valid today, filtered by the caller's search text,
 * card type and card status, and by operator role and branch or area scope. Each filter wraps the
 * same deferred query over t_rm_vip_info, so nothing runs until Count and ToList at the end. The
 * total out value is the filtered row count before paging. The result is then projected to
 * VipInfoDTO and optionally cut to a single page.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        public List<VipInfoDTO> QueryVipInfos(string operId,string menuType, string isVipOnly, string loginBranchNo, bool isAreaLogin, string areaNo, string vipManageByArea, string clsNo, string query, string card_status, string filter_card_status, int? pageIndex, int? pageSize, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, out int total)
        {
            #region 数据准备
            // The string arguments are trimmed later without null checks, so query, clsNo,
            // card_status and filter_card_status must be non-null, even when they are empty.
            string branchNoNow = loginBranchNo;
            string areaNoNow = areaNo;
            string clsNoNow = clsNo;
            string queryNow = query;
            string card_statusNow = card_status;
            string filter_card_statusNow = filter_card_status;
            #endregion
            total = 1;
            #region 数据筛选
            // Only cards whose start-to-end validity range includes the current moment take part,
            // and both end dates count as valid.
            DateTime now = DateTime.Now;
            var query_new = from info in Repository.t_rm_vip_info
                            where info.vip_start_date <= now && info.vip_end_date >= now
                            select info;
            if (!string.IsNullOrEmpty(queryNow.Trim()) && !string.IsNullOrWhiteSpace(queryNow.Trim()))
            {
                // This is a substring match on either the card id or the card number, so searching
                // "12" keeps card number "A1234".
                query_new = from info in query_new where info.card_id.Contains(queryNow.Trim()) || info.card_no.Contains(queryNow.Trim()) select info;
            }
            if (!string.IsNullOrEmpty(clsNoNow.Trim()) && !string.IsNullOrWhiteSpace(clsNoNow.Trim()))
            {
                query_new = from info in query_new where info.card_type.Equals(clsNoNow.Trim()) select info;
            }
            if (!string.IsNullOrEmpty(card_statusNow.Trim()))
            {
                // The status list is matched by string containment, so card_status "1,2" keeps
                // rows whose trimmed status is "1" or "2", and also any status that appears inside
                // that text.
                query_new = from info in query_new where card_statusNow.Trim().Contains(info.card_status.Trim()) select info;
            }
            if (!string.IsNullOrEmpty(filter_card_statusNow.Trim()))
            {
                // This is the same containment test inverted, so a row is dropped when its status
                // appears anywhere in filter_card_status.
                query_new = from info in query_new where !filter_card_statusNow.Trim().Contains(info.card_status.Trim()) select info;
            }
            // Operator "1001" skips every role, area and branch restriction below.
            if (operId != "1001")
            {
                #region 按照员工角色筛选会员
                // When sale_flag is true, conditions must also hold sale_id, and only that
                // salesperson's members are kept. The branch and grant rules below are then
                // skipped.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    string sSaleId = conditions["sale_id"].ToObject<string>();
                    query_new = from info in query_new where info.sale_id == sSaleId select info;
                }
                else
                {
                    #region 按照分公司硬编码筛选会员
                    if (vipManageByArea == "1" && (branchNoNow != "0000" || isAreaLogin))
                    {
                        bool has_vip_type = false;
                        List<string> typeids = new List<string>();
                        if (isAreaLogin)
                        {
                            // Only the first two characters of the area number are used, so areaNo
                            // must have at least two characters.
                            areaNoNow = areaNoNow.Substring(0, 2);
                            // Types tied to this area are preferred. The types marked "ALL" are
                            // used only when no area-specific type exists.
                            var query_vip_type = from t in Repository.t_rm_vip_type where t.branch_clsno != "ALL" && t.branch_clsno == areaNoNow select t;
                            if (query_vip_type != null && query_vip_type.Any())
                            {
                                has_vip_type = true;
                                typeids.AddRange(query_vip_type.Select(e => e.type_id));
                            }
                            else
                            {

                                var query_vip_type2 = from t in Repository.t_rm_vip_type where t.branch_clsno == "ALL" select t;
                                if (query_vip_type2 != null && query_vip_type2.Any())
                                {
                                    has_vip_type = true;
                                    typeids.AddRange(query_vip_type2.Select(e => e.type_id));
                                }
                            }
                        }
                        else
                        {
                            // For a branch login, the branch's own branch_clsno is cut to its
                            // first two characters and matched against the vip types'
                            // branch_clsno, with "ALL" types again as the fallback.
                            IQueryable<t_rm_vip_type> query_vip_type = Repository.t_bd_branch_info.Where(e => e.branch_no == branchNoNow)
                                .SelectMany(b => Repository.t_rm_vip_type.Where(t => t.branch_clsno != "ALL"), (b, t) => new { b = b, t = t })
                                .Where(h => h.b.branch_clsno.Substring(0, 2) == h.t.branch_clsno)
                                .Select(h => h.t);

                            if (query_vip_type != null && query_vip_type.Any())
                            {
                                typeids.AddRange(query_vip_type.Select(e => e.type_id));
                                has_vip_type = true;
                            }
                            else
                            {
                                IQueryable<t_rm_vip_type> query_vip_type2 = Repository.t_rm_vip_type.Where(e => e.branch_clsno == "ALL")
                                    .Select(t => t);
                                if (query_vip_type2 != null && query_vip_type2.Any())
                                {
                                    typeids.AddRange(query_vip_type2.Select(e => e.type_id));
                                    has_vip_type = true;
                                }
                            }
                        }
                        // If no type qualifies, the card type filter is not applied at all, so the
                        // rows are not narrowed to nothing.
                        if (has_vip_type && typeids.Any())
                        {
                            query_new = from info in query_new where typeids.Contains(info.card_type) select info;
                        }
                    }
                    #endregion 按照分公司硬编码筛选会员
                    #region 按照操作员权限进行筛选
                    // Grant filtering applies only to "sheet" menus, when management is not by
                    // area, and only for a login that is either not branch "0000" or is an area
                    // login.
                    if (!string.IsNullOrEmpty(menuType) && menuType == "sheet" && vipManageByArea == "0" && (branchNoNow != "0000" || isAreaLogin))
                    {
                        var grant = _operGrant.GetGrantBranch(operId, branchNoNow, isAreaLogin, areaNoNow);
                        // Only granted branch numbers of exactly four characters are kept for
                        // matching.
                        var branchArr = grant.GrantBranchList.Where(p => p.branch_no.Length == 4).Select(p => p.branch_no).ToArray();
                        if (isAreaLogin)
                        {
                            query_new = from s in query_new where branchArr.Contains(s.branch_no) select s;
                        }
                        else
                        {
                            // A branch login limits members to its granted branches only when
                            // isVipOnly is "1". An area login always limits them.
                            if (isVipOnly == "1")
                            {
                                query_new = from s in query_new where branchArr.Contains(s.branch_no) select s;
                            }
                        }

                    }
                    #endregion
                }
                #endregion
            }

            var query13 = from left in query_new
                          join left1 in Repository.t_rm_vip_info on left.card_id equals left1.card_id into lefts1
                          from l1 in lefts1.DefaultIfEmpty()

                          select new VipInfoDTO
                          {
                              id = left.card_id,
                              name = left.vip_name,
                              card_no = left.card_no,
                              tel = left.vip_tel
                          };

            // The total counts the filtered rows before paging is applied.
            total = query_new.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based. For example, pageIndex 3 with pageSize 20 skips 40 rows
                // and takes 20, ordered by card id. Without both values, all rows are returned in
                // no set order.
                query13 = query13.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            #endregion
            // The composed query runs against the repository here.
            return query13.ToList();
        }
    }
}
