/*
 * Looks up promotion rule rows (t_rm_plan_rule) and salesmen by a search text and returns them as
 * id/name pairs. Each rule method builds a list of filter expressions, hands it to
 * Repository.Query ordered by rule_no, and projects the rows into PromotionTypeDTO. Type lookups
 * use rule_no and rule_describe. Range lookups use range_flag for both fields and then replace the
 * name with a Chinese label through PromotionRangeConvert. The salesman lookup queries
 * t_rm_saleman directly instead.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 用于查询数据字典的应用服务类
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 根据条件查询满就送方案
        /// </summary>
        /// <param name="id">查询条件</param>
        /// <returns>符合条件的促销方案DTO集合</returns>
        public List<PromotionTypeDTO> QueryPromotionTypeById(string id)
        {
            // A null id throws on Trim. An empty or whitespace-only id returns null rather than an
            // empty list, so callers must check for null.
            if (String.IsNullOrEmpty(id.Trim()))
                return null;

            List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>> conds =
                new List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>>();

            // Contains is a substring match, so "01" matches both "R001" and "0105".
            conds.Add(o => o.rule_no.Contains(id.Trim()));

            var query = Repository.Query(conds, o => o.rule_no, true);

            var dto = query.Select(o => new PromotionTypeDTO
            {
                id = o.rule_no,
                name = o.rule_describe
            });

            // Whether rows with equal id and name collapse here depends on how PromotionTypeDTO
            // defines equality.
            return dto.Distinct().ToList();
        }


        /// <summary>
        /// 根据条件分页查询促销方案
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每一页的个数</param>
        /// <param name="total">符合条件的总个数</param>
        /// <returns>符合条件的促销方案DTO集合</returns>
        public List<PromotionTypeDTO> QueryPromotionTypes(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>> conds =
                new List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>>();

            // A null query throws on Trim. An empty query adds no condition, so every rule is
            // paged.
            if (!String.IsNullOrEmpty(query.Trim()))
            {
                // The search text matches either the rule number or its description.
                conds.Add(e => e.rule_no.Contains(query.Trim()) || e.rule_describe.Contains(query.Trim()));
            }
            // Paging happens here, before the projection and Distinct, so total and the page size
            // count rule rows and not the entries returned.
            var q = Repository.Query(conds, o => o.rule_no, true, pageIndex, pageSize, out total);

            var dto = q.Select(e => new PromotionTypeDTO
            {
                id = e.rule_no,
                name = e.rule_describe,
            });
            return dto.Distinct().ToList();
        }

        /// <summary>
        /// 根据条件查询满就赠范围
        /// </summary>
        /// <param name="id">查询条件</param>
        /// <returns>符合条件的促销方案DTO集合</returns>
        public List<PromotionTypeDTO> QueryPromotionRangeById(string id)
        {
            // Same guard as the type lookup: an empty id gives null.
            if (String.IsNullOrEmpty(id.Trim()))
                return null;

            List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>> conds =
                new List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>>();

            conds.Add(o => o.rule_no.Contains(id.Trim()));

            var query = Repository.Query(conds, o => o.rule_no, true);

            // Both fields start as the raw flag, so id keeps the code while name is later replaced
            // by its label.
            var dto = query.Select(o => new PromotionTypeDTO
            {
                id = o.range_flag,
                name = o.range_flag
            });

            var list=dto.Distinct().ToList();
            // The conversion runs in memory after ToList, because the private method cannot be
            // part of the database query. For example, flag "B" yields id "B" and name "品牌".
            list.ForEach(e => { e.name = PromotionRangeConvert(e.name); });
            return list;
        }

        /// <summary>
        /// 根据数据库养分转换为中文
        /// </summary>
        private string PromotionRangeConvert(string name)
        {
            // Any flag not listed, including null, falls to the default label "其他".
            switch (name)
            {
                case "A":
                    return "全场";
                case "B":
                    return "品牌";
                case "C":
                    return "类别";
                case "I":
                    return "商品";
                case "W":
                    return "类别+品牌";
                case "O":
                    return "类别或品牌";
                default:
                    return "其他";
            }
        }

        /// <summary>
        /// 根据条件分页查询满就赠范围
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每一页的个数</param>
        /// <param name="total">符合条件的总个数</param>
        /// <returns>符合条件的促销方案DTO集合</returns>
        public List<PromotionTypeDTO> QueryPromotionRanges(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>> conds =
                new List<System.Linq.Expressions.Expression<Func<t_rm_plan_rule, bool>>>();

            if (!String.IsNullOrEmpty(query.Trim()))
            {
                // Filtering is on the rule text, not on range_flag, so the results are the range
                // flags of the matching rules.
                conds.Add(e => e.rule_no.Contains(query.Trim()) || e.rule_describe.Contains(query.Trim()));
            }
            var q = Repository.Query(conds, o => o.rule_no, true, pageIndex, pageSize, out total);

            var dto = q.Select(e => new PromotionTypeDTO
            {
                id = e.range_flag,
                name = e.range_flag
            });
            // One page of rules can yield fewer entries than pageSize once equal flags are merged.
            var list = dto.Distinct().ToList();
            list.ForEach(e => { e.name = PromotionRangeConvert(e.name); });
            return list;
        }

        /// <summary>
        /// 根据条件查询用户
        /// </summary>
        /// <param name="id">查询条件</param>
        /// <returns>符合条件的导购员DTO集合</returns>
        public List<SaleManDTO> QuerySaleManById(string id)
        {
            // A null id throws on Trim. An empty id returns null.
            if (String.IsNullOrEmpty(id.Trim()))
                return null;

            // Salesmen whose sale_status is "1" are left out, and results are ordered by sale_id.
            var query = (from o in Repository.t_rm_saleman
                         where o.sale_id.Contains(id.Trim()) && o.sale_status != "1"
                         orderby o.sale_id
                         select new SaleManDTO
                         {
                             // Only name and branch_no are trimmed; the id is returned as stored.
                             id = o.sale_id,
                             name = o.sale_name.Trim(),
                             branch_no = o.branch_no.Trim()
                         }
                        );
            return query.ToList();
        }
    }
}
