/*
 * Looks up branch-area classes and supplier or customer classes through the shared Repository and
 * returns them as BranchAreaDTO lists. Each method narrows rows with substring (Contains) or exact
 * matches on trimmed inputs, orders by class number, and copies trimmed number, name and, in the
 * paged methods, parent number into the DTO. The paged methods collect conditions in a list and
 * pass them with paging values to Repository.Query, which also sets the total. String arguments
 * are trimmed before use, so callers must pass non-null strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// 根据账套ID查询账套下辖门店
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<BranchAreaDTO> QueryBranchAreasById(bool isArea,string areaNo, string id)
        {
            // A blank or whitespace-only id returns null rather than an empty list, so callers
            // must check for null.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;

            // Contains is a substring match: id "01" keeps class numbers such as "01", "0102" and
            // "101".
            var q = Repository.Query<t_bd_branch_area, string>(e => e.branch_clsno.Contains(id.Trim()), e => e.branch_clsno, true);

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Applies only when isArea is set and areaNo is not blank. With areaNo "02" this
                // keeps class "02" itself plus every class whose parent text contains "02".
                q = q.Where(e => e.branch_clsno.Equals(areaNo.Trim()) || e.branch_cls_parent.Contains(areaNo.Trim()));
            }
            // Projection trims the padded number and name columns so DTO values carry no trailing
            // spaces.
            var q1 = q.OrderBy(b => b.branch_clsno).Select(b => new BranchAreaDTO()
            {
                id = b.branch_clsno.Trim(),
                name = b.branch_clsname.Trim()
            });
            return q1.ToList();
        }

        /// <summary>
        /// 根据门店编号查询门店所属分组
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public BranchAreaDTO QueryBranchAreasByBranchId(string branchNo)
        {
            var q = Repository.t_bd_branch_info.Where(e => e.branch_no == branchNo);
            // FirstOrDefault takes the first matching branch if branch_no repeats, or null if none
            // match.
            var a = q.FirstOrDefault();
            // A DTO is always returned; its id is null when the branch is not found, and name is
            // never set here.
            return new BranchAreaDTO()
            {
                id = a != null ? a.branch_clsno : null
            };
        }

        /// <summary>
        /// 查询供应商分组列表
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="strBranchAreaNo">供应商分组</param>
        /// <param name="strBranchAreaQuery">查询条件</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<BranchAreaDTO> QuerySupplierAreas(bool isArea, string areaNo, string strBranchAreaNo, string strBranchAreaQuery, int? pageIndex, int? pageSize, out int total)
        {
            // Every non-blank filter adds one condition to this list, which is handed to the
            // repository together with the ordering and paging values.
            List<Expression<Func<t_bd_supcust_cls, bool>>> wheres = new List<Expression<Func<t_bd_supcust_cls, bool>>>();
            if (!string.IsNullOrEmpty(strBranchAreaNo.Trim()))
            {
                wheres.Add(p => p.supcust_clsno.Contains(strBranchAreaNo.Trim()));
            }

            // Restricts the class table to supplier rows; QueryCusAreasById uses flag "C" for
            // customers on the same table.
            wheres.Add(p => p.supcust_flag == "S");

            if (!string.IsNullOrEmpty(strBranchAreaQuery.Trim()))
            {
                // Free-text search matches either the class number or the class name, e.g. "1"
                // matches number "0100" or any name containing "1".
                wheres.Add(p => p.supcust_clsno.Contains(strBranchAreaQuery.Trim())
                || p.supcust_clsname.Contains(strBranchAreaQuery.Trim()));
            }

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                wheres.Add(p => p.supcust_clsno.Equals(areaNo.Trim()) || p.supcust_cls_parent.Contains(areaNo.Trim()));
            }

            // The repository applies paging and writes the row count to total before the list is
            // materialised.
            var q = Repository.Query<t_bd_supcust_cls, string>(wheres, e => e.supcust_clsno, true, pageIndex, pageSize, out total);
            var q1 = q.Select(t => new BranchAreaDTO()
            {
                id = t.supcust_clsno.Trim(),
                name = t.supcust_clsname.Trim(),
                pid = string.IsNullOrEmpty(t.supcust_cls_parent) ?
                    "" : t.supcust_cls_parent.Trim()
            });
            return q1.ToList();
        }

        /// <summary>
        /// 查询门店分组列表
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="strBranchAreaNo"></param>
        /// <param name="strBranchAreaQuery"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<BranchAreaDTO> QueryBranchAreas(bool isArea, string areaNo, string strBranchAreaNo, string strBranchAreaQuery, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_bd_branch_area, bool>>> wheres = new List<Expression<Func<t_bd_branch_area, bool>>>();
            if (!string.IsNullOrEmpty(strBranchAreaNo.Trim()))
            {
                // Uses the same filter pattern as the supplier query, but without a flag
                // condition, on the branch-area table.
                wheres.Add(p => p.branch_clsno.Contains(strBranchAreaNo.Trim()));
            }
            if (!string.IsNullOrEmpty(strBranchAreaQuery.Trim()))
            {
                wheres.Add(p => p.branch_clsno.Contains(strBranchAreaQuery.Trim())
                 || p.branch_clsname.Contains(strBranchAreaQuery.Trim()));
            }

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                wheres.Add(p => p.branch_clsno.Equals(areaNo.Trim()) || p.branch_cls_parent.Contains(areaNo.Trim()));
            }

            var q = Repository.Query<t_bd_branch_area, string>(wheres, e => e.branch_clsno, true, pageIndex, pageSize, out total);
            var q1 = q.Select(t => new BranchAreaDTO()
            {
                id = t.branch_clsno.Trim(),
                name = t.branch_clsname.Trim(),
                pid = string.IsNullOrEmpty(t.branch_cls_parent) ?
                    "" : t.branch_cls_parent.Trim()

            });
            return q1.ToList();
        }


        /// <summary>
        /// 根据账套ID查询账套下辖客户
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<BranchAreaDTO> QueryCusAreasById(bool isArea, string areaNo, string id)
        {
            // Same rule as QueryBranchAreasById: a blank id yields null.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;

            // Matches customer classes (flag "C") whose number contains the trimmed id. Ordering
            // is by supcust_clsno, and the next line orders by it again before projecting.
            var q = Repository.Query<t_bd_supcust_cls, string>(e => e.supcust_clsno.Contains(id.Trim()) && e.supcust_flag == "C", e => e.supcust_clsno, true);
            var q1 = q.OrderBy(b => b.supcust_clsno).Select(b => new BranchAreaDTO()
            {
                id = b.supcust_clsno.Trim(),
                name = b.supcust_clsname.Trim()
            });
            return q1.ToList();
        }
    }
}
