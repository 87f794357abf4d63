/*
 * Looks up salespeople and cashiers in the repository and maps them to DTOs with trimmed names.
 * Salespeople are filtered through a list of expressions passed to a paged repository query that
 * also reports the total count. Cashiers are filtered on the operator table by partial id, a
 * cashier flag of "1" and branch, ordered by id.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// 查询营业员
        /// </summary>
        public List<SaleManDTO> QuerySaleMans(string query, string status, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_rm_saleman, bool>>> lambdas = new List<System.Linq.Expressions.Expression<Func<t_rm_saleman, bool>>>();
            // When status is null or empty, salespeople whose sale_status is "1" are left out. Any
            // non-empty status drops this filter and does not match on its value.
            if (string.IsNullOrEmpty(status))
            {
                lambdas.Add(e => e.sale_status != "1");
            }
            // query must not be null; a whitespace-only query adds no filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                lambdas.Add(e => e.sale_id.Contains(query.Trim()) || e.sale_name.Contains(query.Trim()));
            }
            // The filters present are passed together with ordering by sale_id, and total is set
            // by this call.
            var res = this.Repository.Query<t_rm_saleman, string>(lambdas, e => e.sale_id, true, pageIndex, pageSize, out total);
            var dto = res.Select(e => new SaleManDTO()
            {
                id = e.sale_id,
                name = e.sale_name.Trim(),
                branch_no = e.branch_no.Trim(),
                status_text = !string.IsNullOrEmpty(e.sale_status) && e.sale_status =="1" ? "禁用" : "启用"
            });
            return dto.ToList();

        }

        /// <summary>
        /// 查询收银员
        /// </summary>
        public List<CashierDTO> QueryCashierById(string id,string branchNo)
        {
            // id and branchNo must not be null; if either is blank after trimming, the result is
            // null, not an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            if (string.IsNullOrEmpty(branchNo.Trim()))
            {
                return null;
            }
            // id is matched as a substring, while branchNo is compared exactly as passed, without
            // trimming.
            var res = this.Repository.t_sys_operator.Where(o => o.oper_id.Contains(id.Trim()) && o.cashier_flag == "1"&&o.branch_no==branchNo)
                .OrderBy(o => o.oper_id);
            var dto = res.Select(o => new CashierDTO() { id = o.oper_id, name = o.oper_name.Trim() });
            return dto.ToList();

        }


        /// <summary>
        /// 查询收银员
        /// </summary>
        public List<CashierDTO> QueryCashierById(string id,string branchNo, string status)
        {
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            if (string.IsNullOrEmpty(branchNo.Trim()))
            {
                return null;
            }
            // status is matched as a substring of oper_status, so "1" also matches "10". An empty
            // status falls through to the same query as the two-argument overload.
            if (!string.IsNullOrEmpty(status))
            {
                    var rest = this.Repository.t_sys_operator.Where(o => o.oper_id.Contains(id.Trim()) && o.cashier_flag == "1"&&o.branch_no==branchNo && o.oper_status.Contains(status))
               .OrderBy(o => o.oper_id);
                var dtos = rest.Select(o => new CashierDTO() { id = o.oper_id, name = o.oper_name.Trim() });
                return dtos.ToList();
            }
            else
            {
                var res = this.Repository.t_sys_operator.Where(o => o.oper_id.Contains(id.Trim()) && o.cashier_flag == "1" && o.branch_no == branchNo)
               .OrderBy(o => o.oper_id);
                var dto = res.Select(o => new CashierDTO() { id = o.oper_id, name = o.oper_name.Trim() });
                return dto.ToList();
            }
        }

    }
}
