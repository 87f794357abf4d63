/*
 * Returns one page of salesperson target records as display DTOs. It builds filter predicates from
 * a free-text query, a branch list and a sales id, and passes them to Repository.Query with
 * flow_id as the sort key. The total count comes back through the out parameter. Coded plan and
 * time types are then turned into Chinese labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        #region 查询销售个人目标
        public List<VipSaleManSalePlanDTO> QuerySalemanTarget(string query,List<string> branchNo, string saleId, int? pageIndex, int? pageSize, out int total)
        {
            #region 查询
            var expressions = new List<System.Linq.Expressions.Expression<Func<t_vip_saleman_target, bool>>>();
            decimal decId = 0;
            // decId stays 0 when the query is not a number, and the decId != 0 guard keeps flow_id
            // from matching in that case; "12" matches flow_id 12 plus any text field containing
            // "12".
            decimal.TryParse(query, out decId);
            // For label terms the label must contain the query, so "计划" matches both month and
            // year plans.
            if (!String.IsNullOrEmpty(query.Trim()))
                expressions.Add(e => (decId != 0 && e.flow_id == decId) || e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()) || e.sale_id.Contains(query.Trim()) || e.sale_name.Contains(query.Trim()) || e.project_no.Contains(query.Trim()) || e.project_name.Contains(query.Trim()) || e.plan_time.Contains(query.Trim()) || ("不限".Contains(query.Trim()) && (e.plan_type.Equals("W"))) || ("商品".Contains(query.Trim()) && ((e.plan_type.Equals("I")))) || ("类别".Contains(query.Trim()) && ((e.plan_type.Equals("C")))) || ("品牌".Contains(query.Trim()) && ((e.plan_type.Equals("B")))) || ("月计划".Contains(query.Trim()) && ((e.time_type.Equals("0")))) || ("年计划".Contains(query.Trim()) && ((e.time_type.Equals("1")))));
            if (branchNo != null && branchNo.Count > 0)
            {
                // A null or empty branch list adds no filter, leaving all branches.
                expressions.Add(e => branchNo.Contains(e.branch_no));
            };

            // "ALL" in any letter case skips the sales filter.
            if (!string.IsNullOrEmpty(saleId) && !"ALL".Equals(saleId.ToUpper()))
            {
                expressions.Add(e => e.sale_id.Equals(saleId.Trim()));
            }

            IQueryable<t_vip_saleman_target> result = Repository.Query<t_vip_saleman_target, decimal>(expressions, e => e.flow_id, true, pageIndex, pageSize, out total);
            #endregion

            // An unknown plan_type shows as 不限, and any time_type other than "1" shows as 月计划.
            var model = from o in result
                        select new VipSaleManSalePlanDTO
            {
               flow_id=o.flow_id,
                branch_no=o.branch_no,
                branch_name=o.branch_name,
               plan_type=o.plan_type== "I"?"商品":o.plan_type == "C"?"类别":o.plan_type=="B"?"品牌":"不限",
               time_type=o.time_type== "1"?"年计划": "月计划",
               plan_time=o.plan_time,
               sale_id=o.sale_id,
               sale_name=o.sale_name,
                project_name=o.project_name,
                project_no=o.project_no,
            }; 
            return model.ToList();
        }
        #endregion
    }
}
