/*
 * Lookup queries for delivery staff, deduct types and baby sections, each built the same way:
 * filter expressions are collected into a list, passed with a sort key to Repository.Query, and
 * the rows are projected into DTOs. The paged variants also pass page index and size and hand back
 * a count through total. The ById variants serve dropdown filtering, return null for blank input
 * and skip paging. GetAllBabySections reads the baby section table directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Common{
    /// <summary>
    /// 公共模块
    /// </summary>
    public partial class CommonAppService {

        /// <summary>
        /// 查询配送员
        /// </summary>
        public List<DeliveryStaffDTO> QueryDeliveryStaffs(String query,Boolean is_use, int? pageIndex, int? pageSize,string branchNo,out int total)
        {

            var predicates = new List<Expression<Func<t_rm_delivery_staff, bool>>>();
            // query must not be null because Trim is called on it; an empty or whitespace-only
            // query adds no filter, so every row passes this step.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(e => e.id.Contains(query.Trim()) || e.name.Contains(query.Trim()));
            }
            // is_use is always filtered, so inactive and active staff are never mixed in one
            // result.
            predicates.Add(e => e.is_use == is_use);
            // Branch "0000" skips the branch filter and sees all staff; any other branch sees its
            // own staff plus rows whose branch_no is "ALL".
            if (branchNo != "0000")
            {
                predicates.Add(e => e.branch_no.Equals(branchNo) || e.branch_no.Equals("ALL"));
            }
            var q = Repository.Query(predicates, e => e.id, true, pageIndex, pageSize, out total).Select(e => new DeliveryStaffDTO
            {
                id = e.id,
                name = e.name.Trim(),
            });
            return q.ToList();
        }

        /// <summary>
        /// 查询扣率方式
        /// </summary>
        public List<DeductTypeDTO> QueryDeductTypes(String query, string tradeVersions, int? pageIndex, int? pageSize, out int total)
        {
            var predicates = new List<Expression<Func<t_vip_saleman_deduct_type, bool>>>();
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(e => e.deduct_no.Contains(query.Trim()) || e.deduct_name.Contains(query.Trim()));
            }
            // Unless tradeVersions is exactly "2", deduct type "0002" is hidden from the result.
            if (tradeVersions != "2")
            {
                predicates.Add(e => e.deduct_no != "0002");
            }
            // These lists pick the waytype label. "0008" is in both ls1 and ls3, but ls1 is tested
            // first, so "0008" gets the ls1 label. A code in none of the lists, such as "0017",
            // gets an empty string.
            var ls1 = new List<string> { "0001", "0002", "0003", "0005", "0007", "0008", "0009", "0010", "0011", "0020" };
            var ls2 = new List<string> { "0013", "0014", "0015", "0021", "0022", "0023" };
            var ls3 = new List<string> { "0004", "0006", "0008", "0012", "0016", "0018", "0019" };

            var q = Repository.Query(predicates, e => e.deduct_no, true, pageIndex, pageSize, out total).Select(e => new DeductTypeDTO
            {
                id = e.deduct_no,
                name = e.deduct_name,
                waytype = (ls1.Contains(e.deduct_no)) ? "按每会员提成金额;固定金额" : (ls2.Contains(e.deduct_no)) ? "固定金额" : (ls3.Contains(e.deduct_no)) ? "按每会员提成比率;固定金额" : "",
            });
            return q.ToList();
        }



        /// <summary>
        /// 按id和名称查询扣率方式,用户下拉框过滤
        /// </summary>
        public List<DeductTypeDTO> QueryDeductTypesById(string id, string tradeVersions)
        {
            // Blank input returns null rather than an empty list, so callers must check for null.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            var predicates = new List<Expression<Func<t_vip_saleman_deduct_type, bool>>>();
            // Matching is a substring test on deduct_no only, so "00" matches every code
            // containing it; the name is not searched.
            predicates.Add(e => e.deduct_no.Contains(id.Trim()));
            if (tradeVersions != "2")
            {
                predicates.Add(e => e.deduct_no != "0002");
            }
            // No paging here, so all matching rows are returned, ordered by deduct_no.
            var q = Repository.Query(predicates, e => e.deduct_no).Select(o => new DeductTypeDTO
            {
                id = o.deduct_no,
                name = o.deduct_name
            });
            return q.ToList();
        }


        /// <summary>
        /// 查询宝宝段
        /// </summary>
        public List<BaseCodeDTO> QueryBabySections(string query, int? pageIndex, int? pageSize, out int total)
        {

            var predicates = new List<Expression<Func<t_vip_baby_section_set, bool>>>();
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(e => e.section_id.Contains(query.Trim()) || e.section_name.Contains(query.Trim()));
            }
            var q = Repository.Query(predicates, e => e.section_id, true, pageIndex, pageSize, out total).Select(e => new BaseCodeDTO
            {
                id = e.section_id,
                name = e.section_name,
            });
            return q.ToList();
        }


        /// <summary>
        /// 按id查询宝宝段（下拉框过滤）
        /// </summary>
        public List<BaseCodeDTO> QueryBabySectionById(string id)
        {
            // As with deduct types, blank input yields null and id must not be null.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            var predicates = new List<Expression<Func<t_vip_baby_section_set, bool>>>();
            predicates.Add(e => e.section_id.Contains(id.Trim()));
            var q = Repository.Query(predicates, e => e.section_id).Select(o => new BaseCodeDTO
            {
                id = o.section_id,
                name = o.section_name
            });
            return q.ToList();
        }


        /// <summary>
        /// 查询宝宝段
        /// </summary>
        public List<t_vip_baby_section_set> GetAllBabySections()
        {
            // Returns the entities themselves, unfiltered and unpaged, sorted by section_id.
            return Repository.t_vip_baby_section_set.OrderBy(x => x.section_id).ToList();
        }
    }
}
