/*
 * Returns item classes as id, name and parent-id DTOs, filtered by an optional class number and an
 * optional text search. Operators other than id "1001" may also be limited to classes granted to
 * them, when a system setting turns on data authorization and their first data-right entry is
 * class-based. Paging applies only when both page values are given.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        public List<ItemClassDTO> QueryItemCls(string currentOperId, string strClsNo, string strClsQuery, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_bd_item_cls, bool>>> lis = new List<Expression<Func<t_bd_item_cls, bool>>>();
            // Both filter strings are trimmed before the empty check, so they must be non-null.
            if (!string.IsNullOrEmpty(strClsNo.Trim()))
            {
                // && binds tighter than ||, so this keeps the class itself or any class whose
                // non-empty parent starts with the number. For example, "01" keeps class "01" and
                // a class whose parent is "0102".
                lis.Add(p => p.item_clsno.Equals(strClsNo.Trim()) || p.cls_parent.StartsWith(strClsNo.Trim()) && !(p.cls_parent == null ? "" : p.cls_parent).Equals(""));
            }
            if (!string.IsNullOrEmpty(strClsQuery.Trim()))
            {
                lis.Add(p => p.item_clsno.Contains(strClsQuery.Trim()) || p.item_clsname.Contains(strClsQuery.Trim()));
            }
            bool hasDataAuthorization = false;
            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization()) 
            {
                var dataGrant = _operGrant.GetDataRights(currentOperId.Trim());
                if (dataGrant != null && dataGrant.Count > 0)
                {
                    // Only the first data-right entry decides whether class restriction applies.
                    if (dataGrant[0].dataRightType == DataRightType.WithItemCls)
                    {
                        var itemClsList = dataGrant[0].typeList.ToArray();
                        hasDataAuthorization = true;
                    }
                }
            }
            IQueryable<t_bd_item_cls> query = null;
            if (hasDataAuthorization)
            {
                var queryr = from e in Repository.t_sys_oper_data_grant
                             where e.data_grant == "1"
                                 && e.data_type == "0"
                                 && e.oper_id == currentOperId.Trim()
                             select e;
                // Pairs each class with each matching grant row. A class passes when its number
                // starts with the trimmed grant number, so grant "01" admits class "0103".
                query = from j in Repository.t_bd_item_cls
                        from r in queryr
                        where j.item_clsno.Substring(0, r.data_no.Trim().Length) == r.data_no.Trim()
                        select j;
                total = 0;
                if (lis != null)
                {
                    lis = lis.Where(w => w != null).ToList();
                    foreach (var con in lis)
                    {
                        query = query.Where(con);
                    }
                }
                // Without both paging values, total stays 0 on this path.
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    total = query.Count();
                }
                query = query.OrderBy(e => e.item_clsno);
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    // pageIndex is 1-based, so page 2 with size 20 skips 20 rows.
                    query = query.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                }
            }
            else
            {
                query = Repository.Query(lis, e => e.item_clsno, true, pageIndex, pageSize, out total);
            }
            return query.Select(c => new ItemClassDTO()
                                {
                                    id = c.item_clsno,
                                    name=c.item_clsname,
                                    pid=c.cls_parent
                                }).ToList();
        }
    }
}
