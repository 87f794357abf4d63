/*
 * Looks up service projects, visit subjects and operators, turning each matching row into a small
 * DTO with an id and a name. Each kind of row has two methods. A ById method does an unpaged
 * substring match on the code column. A search method builds a list of predicates and passes it,
 * with an ordering key and paging values, to Repository.Query, which returns the total through its
 * out parameter. Service projects are also limited by the login branch. Operators are limited by
 * status unless an operator type is given.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        public List<BaseCodeDTO> QueryServiceProjectById(string id, string loginBranchNo)
        {
            // An empty or whitespace-only id returns null rather than an empty list, so callers
            // must check for null.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;
            // Contains does a substring match, so id "01" matches both "001" and "010"; that is
            // why a list is returned and not a single row.
            var query1 = Repository.t_rm_vip_storedinfo.Where(o => o.server_no.Contains(id.Trim()));
            // Here "0000" sees all branches and others see their own rows plus rows with
            // branch_no "ALL".
            if (loginBranchNo != "0000")
                query1 = query1.Where(e => e.branch_no == loginBranchNo.Trim() || e.branch_no == "ALL");
            var query = query1.Select(q => new BaseCodeDTO()
                {
                    id = q.server_no.Trim(),
                    name = q.server_name.Trim(),
                });
            return query.ToList();
        }

        public List<BaseCodeDTO> QueryServiceProjects(string query, string loginBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            var predicates = new List<Expression<Func<t_rm_vip_storedinfo, bool>>>();
            // An empty or whitespace query adds no text predicate, so only the branch filter
            // applies and every visible project is paged.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // The query text can match either the project code or the project name.
                predicates.Add(e => e.server_no.Contains(query.Trim()) || e.server_name.Contains(query.Trim()));
            }
            if (loginBranchNo != "0000")
                predicates.Add(e => e.branch_no == loginBranchNo.Trim() || e.branch_no == "ALL");
            // Rows are ordered by server_no, and total is set through the out parameter before the
            // DTO projection.
            var query1 = Repository.Query<t_rm_vip_storedinfo, string>(predicates, e => e.server_no,
                true, pageIndex, pageSize, out total);


            var query2 = query1.Select(q => new BaseCodeDTO()
            {
                id = q.server_no.Trim(),
                name = q.server_name.Trim(),
            });
            return query2.ToList();
        }

        public List<VisitSubjectDTO> QueryVisitSubjectById(string id)
        {
            if (string.IsNullOrEmpty(id.Trim()))
                return null;
            // Unlike service projects, visit subjects have no branch filter, so every branch sees
            // every subject.
            var query1 = Repository.t_rm_vip_visit_master.Where(o => o.visit_subjectno.Contains(id.Trim()));
            var query = query1.Select(q => new VisitSubjectDTO()
            {
                id = q.visit_subjectno.Trim(),
                name = q.visit_subject.Trim(),
            });
            return query.ToList();
        }

        public List<VisitSubjectDTO> QueryVisitSubjects(string query, int? pageIndex, int? pageSize, out int total)
        {
            var predicates = new List<Expression<Func<t_rm_vip_visit_master, bool>>>();
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(e => e.visit_subjectno.Contains(query.Trim()) || e.visit_subject.Contains(query.Trim()));
            }
            // Results are ordered by visit_subjectno, and total comes back from the same paged
            // repository call.
            var query1 = Repository.Query<t_rm_vip_visit_master, string>(predicates, e => e.visit_subjectno,
                true, pageIndex, pageSize, out total);


            var query2 = query1.Select(q => new VisitSubjectDTO()
            {
                id = q.visit_subjectno.Trim(),
                name = q.visit_subject.Trim(),
            });
            return query2.ToList();
        }

        public List<OperDTO> QueryOperById(string id, string operType)
        {
            if (string.IsNullOrEmpty(id.Trim()))
                return null;

            var predicates = new List<Expression<Func<t_sys_operator, bool>>>();
            predicates.Add(e => e.oper_id.Contains(id.Trim()));
            // The status filter is added only when operType is null or empty; any non-empty value
            // returns operators of every status.
            if (string.IsNullOrEmpty(operType))
            {
                predicates.Add(e => e.oper_status != "停用");
            }



            // No paging arguments are passed here, so every matching operator is returned, ordered
            // by oper_id, and no total is reported.
            var query1 = Repository.Query<t_sys_operator, string>(predicates, e => e.oper_id,
                true);

            // oper_id is copied untrimmed while the name is trimmed; mobile is filled here but not
            // in QueryOpers.
            var query = query1.Select(o => new OperDTO()
            {
                id = o.oper_id,
                name = o.oper_name.Trim(),
                mobile = o.mobile,
            });
            return query.ToList();
        }
        public List<OperDTO> QueryOpers(string query, string operType, int? pageIndex, int? pageSize, out int total)
        {
            var predicates = new List<Expression<Func<t_sys_operator, bool>>>();
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }

            if (string.IsNullOrEmpty(operType))
            {
                predicates.Add(e => e.oper_status != "停用");
            }

            var query1 = Repository.Query<t_sys_operator, string>(predicates, e => e.oper_id,
                true, pageIndex, pageSize, out total);

            // The search results leave mobile unset, so only this lookup path's DTOs carry an id
            // and a name.
            var query2 = query1.Select(e => new OperDTO()
            {
                id = e.oper_id,
                name = e.oper_name.Trim(),
            });
            return query2.ToList();
        }
    }
}
