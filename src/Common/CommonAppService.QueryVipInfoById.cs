/*
 * Looks up member (VIP) records whose card id contains the given text, then narrows them step by
 * step by card type, included and excluded card statuses, area-based member types and operator
 * branch grants, and projects the result to VipInfoDTO. Every filter is added to the same query
 * before it runs. So each condition that applies combines with the others as an AND.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ISHOP4.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共服务
    /// </summary>
    public partial class CommonAppService
    {

   /// <summary>
        /// 根据卡号查询对应会员信息
        /// </summary>
        /// <param name="cardType">卡类型</param>
        public List<VipInfoDTO> QueryVipInfoById(string id,string cardType,
            string branchNo,
            bool isAreaLogin,
            string areaNo,
            string vipManageByArea,
            string loginBranchNo,
            string operId,
            string menuType,
            string isVipOnly,
            string card_status,
            string filter_card_status)
        {

            if (string.IsNullOrEmpty(id.Trim()))
            {
                // A blank or whitespace-only id yields null rather than an empty list, so callers
                // must check for null before using the result.
                return null;
            }
            else
            {
                // Partial match: an id of "123" also matches a card id like "A1234", so several
                // members can be returned.
                var vipInfo = Repository.t_rm_vip_info.Where(b => b.card_id.Contains(id.Trim()))  ;

                if(!string.IsNullOrEmpty(cardType))
                {
                    vipInfo= vipInfo.Where(b => b.card_type.Contains(cardType));
                }
                if (!string.IsNullOrEmpty(card_status.Trim()))
                {
                    // The status argument is searched as text for each record's trimmed status, so
                    // a value such as "0,1" keeps records whose status is "0" or "1".
                    vipInfo = vipInfo.Where(e => card_status.Trim().Contains(e.card_status.Trim()));
                }
                if (!string.IsNullOrEmpty(filter_card_status.Trim()))
                {
                    // Same text test as above, inverted: records whose status appears in
                    // filter_card_status are dropped.
                    vipInfo = vipInfo.Where(e => !filter_card_status.Trim().Contains(e.card_status.Trim()));
                }

                // Area-based member type filtering applies only when vipManageByArea is "1" and
                // either the login is an area login or the login branch is not "0000".
                if (vipManageByArea == "1" && (loginBranchNo != "0000" || isAreaLogin))
                {
                    bool b_TypeIdCondition = false;
                    List<string> typeids = new List<string>();

                    if (isAreaLogin)
                    {
                        // Only the first two characters of the area number are compared with
                        // branch_clsno, e.g. "0102" becomes "01".
                        areaNo = areaNo.Substring(0, 2);
                        var vipTypeInfo = Repository.t_rm_vip_type.Where(e => e.branch_clsno != "ALL" && e.branch_clsno == areaNo);

                        if (vipTypeInfo != null && vipTypeInfo.Any())
                        {
                            b_TypeIdCondition = true;

                            typeids.AddRange(vipTypeInfo.Select(e => e.type_id));
                        }
                        else
                        {
                            // When no member type is tied to this area, the types marked "ALL" are
                            // used instead.
                            var vipTypeInfo2 = Repository.t_rm_vip_type.Where(e => e.branch_clsno == "ALL");
                            if (vipTypeInfo2 != null && vipTypeInfo2.Any())
                            {
                                b_TypeIdCondition = true;
                                typeids.AddRange(vipTypeInfo2.Select(e => e.type_id));
                            }
                        }
                    }
                    else
                    {
                        var branch = Repository.t_bd_branch_info.Where(e => e.branch_no == loginBranchNo);

                        // Links the login branch to member types whose branch_clsno equals the
                        // first two characters of the branch's own class number.
                        var vipTypeInfo = from b in branch
                                          from t in Repository.t_rm_vip_type.Where(e => e.branch_clsno != "ALL")
                                          where b.branch_clsno.Substring(0, 2) == t.branch_clsno
                                          select t;

                        if (vipTypeInfo != null && vipTypeInfo.Any())
                        {
                            typeids.AddRange(vipTypeInfo.Select(e => e.type_id));
                            b_TypeIdCondition = true;
                        }
                        else
                        {
                            var vipTypeInfo2 = Repository.t_rm_vip_type.Where(e => e.branch_clsno == "ALL").Select(t => t);
                            if (vipTypeInfo2 != null && vipTypeInfo2.Any())
                            {
                                typeids.AddRange(vipTypeInfo2.Select(e => e.type_id));
                                b_TypeIdCondition = true;
                            }
                        }
                    }
                    // If neither the specific types nor the "ALL" types were found, no card type
                    // restriction is added.
                    if (b_TypeIdCondition && typeids.Any())
                    {
                        vipInfo = vipInfo.Where(e => typeids.Contains(e.card_type));
                    }
                }

                // Branch grant filtering is a separate path used only for the "sheet" menu when
                // vipManageByArea is "0" and the same branch/area condition holds.
                if (!string.IsNullOrEmpty(menuType) && menuType == "sheet" && vipManageByArea=="0" && (loginBranchNo!="0000" || isAreaLogin))
                {
                    var operGrant = _operGrant.GetGrantBranch(operId, loginBranchNo, isAreaLogin, areaNo);
                    // Only granted branch numbers exactly four characters long are kept for
                    // matching against each member's branch_no.
                    var branchArr = operGrant.GrantBranchList.Where(p => p.branch_no.Length == 4).Select(p => p.branch_no).ToArray();
                    if (isAreaLogin)
                    {
                       
                            vipInfo = vipInfo.Where(s => branchArr.Contains(s.branch_no));
                        
                    }
                    else
                    {
                        // For a branch login, the branch restriction applies only when isVipOnly
                        // is "1"; area logins are always restricted.
                        if (isVipOnly == "1")
                        {
                            vipInfo = vipInfo.Where(s => branchArr.Contains(s.branch_no));
                        }
                    }
                }

                var query = from p in vipInfo
                            join l1 in Repository.t_rm_vip_info on p.card_id equals l1.card_id into temp1
                            from l1 in temp1.DefaultIfEmpty()
                            select new VipInfoDTO()
                            {
                                id = p.card_id,
                                name = p.vip_name,
                                card_no = p.card_no,
                                tel = p.vip_tel
                            };
                // The composed filters run here, and the matching rows are materialized into the
                // returned list.
                return query.ToList();
            }
        }


    }
}
