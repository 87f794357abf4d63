/*
 * Loads technicians as a list. It applies each caller filter to the technician table, then
 * left-joins each technician to its branch and grade for their names. It counts every match before
 * sorting and paging, so total is the full match count, not the page size. Sorting falls back to
 * technician number, and PropertyAccess.Sort and Page shape the final list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class TechnicianInfoAppService
    {
        /// <summary>
        /// The technicians matching every where, with branch and grade names, in the given order
        /// (technician number when none is given); one 1-based page when both paging values are
        /// given. total counts all matches.
        /// </summary>
        public List<TechnicianInfoDTO> LoadTechnicianInfo(List<Expression<Func<t_bd_technician_info, bool>>> exps, int? pageIndex, int? pageSize,
            Expression<Func<TechnicianInfoDTO, object>> orderBy, bool asc, out int total)
        {
            // Starts from the whole table. Each filter narrows the query further.
            IQueryable<t_bd_technician_info> technicians = Repository.t_bd_technician_info;
            // A null list applies no filter, so every technician matches.
            if (exps != null)
            {
                // Filters chain with Where, so a row must pass all of them. An empty list acts
                // like null.
                foreach (var exp in exps)
                    technicians = technicians.Where(exp);
            }
            // Both joins are left joins, so a technician with no branch row or no grade row is
            // kept and its branch_name or grade_name is null. If two grade rows share one
            // grade_no, the technician appears once per match, and total counts both rows.
            IQueryable<TechnicianInfoDTO> query = from t in technicians
                                                  join b in Repository.t_bd_branch_info on t.branch_no equals b.branch_no into bj
                                                  from b in bj.DefaultIfEmpty()
                                                  join g in Repository.t_bd_technician_grade on t.grade equals g.grade_no into gj
                                                  from g in gj.DefaultIfEmpty()
                                                  select new TechnicianInfoDTO
                                                  {
                                                      // deduct_amt becomes 0 when the stored value is
                                                      // null.
                                                      technician_no = t.technician_no,
                                                      technician_name = t.technician_name,
                                                      branch_no = t.branch_no,
                                                      branch_name = b.branch_name,
                                                      mobile = t.mobile,
                                                      sex = t.sex,
                                                      job = t.job,
                                                      grade = t.grade,
                                                      grade_name = g.grade_name,
                                                      deduct_amt = t.deduct_amt ?? 0,
                                                      memo = t.memo,
                                                      technician_pic = t.technician_pic
                                                  };
            // Count runs before Sort and Page, so total reflects all matching rows. For example,
            // 37 matches with a page size of 10 gives total 37.
            total = query.Count();
            // With no orderBy given, the list is ordered by technician_no in the direction asc
            // picks.
            query = PropertyAccess.Sort(query, orderBy ?? (e => e.technician_no), asc);
            // ToList runs the query. Before this, nothing has been read apart from the Count.
            return PropertyAccess.Page(query, pageIndex, pageSize).ToList();
        }
    }
}
