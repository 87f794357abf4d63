/*
 * Looks up salesman target records by a numeric flow id and maps each one to a display DTO,
 * turning the coded plan and time types into Chinese labels. Bad input returns null, while a valid
 * id with no matching row returns an empty list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        #region 通用 

        public List<VipSaleManSalePlanDTO> QuerySalemanTargetById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }
            decimal decId = 0;
            // A non-numeric id and "0" both leave decId at 0, so "abc" returns null just as "0"
            // does.
            decimal.TryParse(id, out decId);
            if (decId == 0)
            {
                return null;
            }
            // Plan types other than I, C and B, null included, map to 不限. Any time_type other than
            // "1" maps to 月计划.
            var queryResult = Repository.Query<t_vip_saleman_target, decimal>(new List<Expression<Func<t_vip_saleman_target, bool>>> { e => e.flow_id == decId }, e => e.flow_id, true).Select(
                o => new VipSaleManSalePlanDTO
                {
                      flow_id=o.flow_id
                     ,plan_type = "I".Equals(o.plan_type) ? "商品" : "C".Equals(o.plan_type) ? "类别" : "B".Equals(o.plan_type) ? "品牌" : "不限"
                     ,branch_no = o.branch_no
                     ,branch_name = o.branch_name
                     ,time_type = "1".Equals(o.time_type) ? "年计划" : "月计划"
                     ,plan_time = o.plan_time
                     ,sale_id = o.sale_id
                     ,sale_name = o.sale_name
                     ,project_no = o.project_no
                     ,project_name = o.project_name
                }
                );
            // Runs the query and returns an empty list when no record has this flow_id.
            return queryResult.ToList();
        }
        #endregion
    }
}
