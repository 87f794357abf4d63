/*
 * Looks up goods classes from t_bd_item_cls, either the direct children of a parent or those whose
 * class number contains a search text, and returns them as ItemClassDTO lists sorted by class
 * number. Both methods run the same data-right check first: unless the operator is "1001" or the
 * price data authorization setting is off, an operator with no data rights gets null, and one with
 * partial rights sees only classes under granted class-number prefixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
namespace EVMETOR.ESHOP5.Application.Common
{
   public partial class CommonAppService
    {
        /// <summary>
        /// 根据父级获取货品分类
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public List<ItemClassDTO> QueryItemClsParents(string pid,string currentOperId)
        {
            IQueryable<t_bd_item_cls> query = Repository.t_bd_item_cls.AsQueryable();
            if (currentOperId.Trim() != "1001"&&_sysSet.UsePriceDataAuthorization()) //不是管理员
            { 
                List<DataRight> ldataRight = this._operGrant.GetDataRights(currentOperId.Trim()); //获取操作员的权限
                if (ldataRight != null && ldataRight.Count > 0)
                {
                    // Only the first entry's right type is checked; any other type leaves the
                    // query unfiltered.
                    if (ldataRight[0].dataRightType == DataRightType.partDataRight) //部分权限
                    {
                        var querr = from r in Repository.t_sys_oper_data_grant.AsQueryable() where r.data_grant == "1" && r.data_type == "0" && r.oper_id == currentOperId.Trim() select r;
                        // A class is kept when its number starts with a granted data_no, e.g.
                        // grant "01" keeps "0102" but not "0201".
                        query = from j in query
                                from r in querr
                                where j.item_clsno.Substring(0, r.data_no.Trim().Length) == r.data_no.Trim()
                                select j;
                    }
                }
                else //没有权限
                {
                    return null;
                }
            }
            // A blank or whitespace pid asks for top-level classes, where a null and an empty
            // cls_parent both count as having no parent.
            if (string.IsNullOrEmpty(pid.Trim())) //顶级分类
            {
                query = from e in query
                        where (e.cls_parent == null ? "" : e.cls_parent) == ""
                        select e;
            }
            else
            {
                // The untrimmed pid is compared, so it must match cls_parent exactly.
                query = from e in query
                        where e.cls_parent == pid 
                        select e;
            }
           
            var querys = from c in query.OrderBy(c => c.item_clsno)
                         select new ItemClassDTO
                         {
                             id = c.item_clsno,
                             name = c.item_clsname,
                             pid = c.cls_parent
                         };
            return querys.ToList<ItemClassDTO>();
        }
        /// <summary>
        /// 根据货品类型查询货品类型联想
        /// </summary>
        /// <param name="clsno"></param>
        /// <returns></returns>
        public List<ItemClassDTO> QueryClassByClsNo(string clsno,string currentOperId)
        {
            // A blank search text returns null rather than an empty list.
            if (string.IsNullOrEmpty(clsno.Trim())) return null;
            // Matches the text anywhere in the class number, not only at the start.
            IQueryable<t_bd_item_cls> query = Repository.t_bd_item_cls.Where(e=>e.item_clsno.Contains(clsno.Trim()));
            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization()) //不是管理员
            {
                List<DataRight> ldataRight = this._operGrant.GetDataRights(currentOperId.Trim()); //获取操作员的权限
                if (ldataRight != null && ldataRight.Count > 0)
                {
                    if (ldataRight[0].dataRightType == DataRightType.partDataRight) //部分权限
                    {
                        // Prefixes come from the data right's typeList instead of the grant table
                        // the parent lookup joins.
                        string[] str = ldataRight[0].typeList.ToArray<string>();
                        query = query.Where(e => str.Any(x => e.item_clsno.StartsWith(x)));
                    }
                }
                else //没有权限
                {
                    return null;
                }
            }
            var querys = from c in query.OrderBy(c => c.item_clsno)
                         select new ItemClassDTO
                         {
                             id = c.item_clsno,
                             name = c.item_clsname,
                             pid = c.cls_parent
                         };
            return querys.ToList<ItemClassDTO>();
        }
    }
}
