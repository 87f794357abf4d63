/*
 * Returns product classes with two-character codes as ItemClassDTO rows, optionally narrowed by a
 * class number and by a search over code or name. The filters are first built as expressions. The
 * base set then comes either from a join against the operator's class grants, counted and paged
 * here, or from the repository's own paged query. Which path runs depends on the operator's class
 * data rights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipClassCrossRateAppService
    {





        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemClassDTO> QueryItemCls(string currentOperId, string strClsNo, string strClsQuery, int? pageIndex, int? pageSize, out int total)
        {
            var filter = new List<System.Linq.Expressions.Expression<Func<t_bd_item_cls, bool>>>();
            // currentOperId, strClsNo and strClsQuery are trimmed with no null check, so all three
            // must be non-null; a blank value skips its filter.
            if (!string.IsNullOrEmpty(strClsNo.Trim()))
            {
                // Matches the class itself or any row whose non-empty parent code begins with the
                // number, e.g. "01" matches parents "01" or "0102".
                filter.Add(p => p.item_clsno.Equals(strClsNo.Trim()) || (p.cls_parent.StartsWith(strClsNo.Trim()) && !(p.cls_parent == null ? "" : p.cls_parent).Equals("")));
            }
            if (!string.IsNullOrEmpty(strClsQuery.Trim()))
            {
                filter.Add(p => p.item_clsno.Contains(strClsQuery.Trim()) || p.item_clsname.Contains(strClsQuery.Trim()));
            }
            filter.Add(p => p.item_clsno.Length == 2);
            //添加权限
            bool dataRightsSelect = false;

            // Operator "1001" skips the grant check; for everyone else it applies only when the
            // system setting enables data authorization.
            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization())
            {
                List<DataRight> operGrantList = _operGrant.GetDataRights(currentOperId.Trim());
                if (operGrantList != null && operGrantList.Count > 0)//表示该操作员指定了商品类型数据权限
                {
                    // Only the first grant's type is checked; a class grant switches the query to
                    // the join path below.
                    if (operGrantList[0].dataRightType == DataRightType.ClsGrantData)
                    {
                        string[] strarrpriceCtrlClsNos = operGrantList[0].typeList.ToArray();
                        dataRightsSelect = true;
                    }
                }
            }
            #region 
            //设定查询规则和输出数据的方式
            IQueryable<t_bd_item_cls> result = null;
            if (dataRightsSelect == true)
            {
                // Pairs each class with each of this operator's grant rows where data_grant is "1"
                // and data_type is "0", keeping classes whose code starts with the grant's trimmed
                // data_no, e.g. data_no "01" keeps "01" and "0105".
                result = (from j in Repository.t_bd_item_cls
                          join r in
                              (from e in Repository.t_sys_oper_data_grant
                               where e.data_grant == "1" && e.data_type == "0" && e.oper_id == currentOperId.Trim()
                               select e)
                              on 1 equals 1
                          where j.item_clsno.Substring(0, r.data_no.Trim().Length) == r.data_no.Trim()
                          select j);
                // total stays 0 unless both paging values are given.
                total = 0;
                if (filter != null)
                {
                    filter = filter.Where(w => w != null).ToList();
                    foreach (var sel in filter)
                    {
                        result = result.Where(sel);
                    }
                }
                //总数
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    total = result.Count();
                }
                result = result.OrderBy(e => e.item_clsno);
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    // pageIndex is 1-based: page 3 with size 20 skips 40 rows and takes 20.
                    result = result.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
                }
            }
            else
            {
                // The repository gets the same filters, item_clsno as the sort key and the paging
                // values, and sets total itself.
                result = Repository.Query(filter, o => o.item_clsno, true, pageIndex, pageSize, out total);
            }
            #endregion
            // Only two-character codes, the top level, are returned. This filter also runs before the
            // count and paging above, so total and page size apply to the top-level class rows.
            IQueryable<t_bd_item_cls> rst = result.Where(c => c.item_clsno.Length == 2);
            var items = rst.Select(c => new ItemClassDTO
            {
                id = c.item_clsno,
                name = c.item_clsname,
                pid = c.cls_parent
            });
            // Apart from the Count call, the query is only composed up to here; ToList enumerates
            // it.
            List<ItemClassDTO> datalist = items.ToList();
            return datalist;
        }
    }
}
