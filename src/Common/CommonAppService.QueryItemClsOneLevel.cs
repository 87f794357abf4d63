/*
 * Returns top-level item classes, meaning those whose trimmed code is two characters, as id, name
 * and parent DTOs, filtered by an optional class number and an optional search text. The filters
 * are first collected as a list of expressions. For an operator other than "1001" who has an
 * item-class data right while data authorization is on, the query is joined with the operator's
 * grant rows and counted and paged here. Otherwise the repository's Query helper applies the
 * filters, ordering by class number and paging.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {

        //分级查询物品类别
        public List<ItemClassDTO> QueryItemClsOneLevel(string currentOperId, string strClsNo, string strClsQuery, int? pageIndex, int? pageSize, out int total)
        {
            //where条件 
            List<Expression<Func<t_bd_item_cls, bool>>> whereLambda = new List<Expression<Func<t_bd_item_cls, bool>>>();


            // strClsNo and strClsQuery must not be null, because Trim runs before the emptiness
            // check.
            if (!string.IsNullOrEmpty(strClsNo.Trim()))
            {
                // Matches the class itself, or a class whose non-empty parent starts with the
                // number: "01" matches code "01" and a parent of "0102".
                whereLambda.Add(p => (p.item_clsno.Equals(strClsNo.Trim())) || (p.cls_parent.StartsWith(strClsNo.Trim()) && !(p.cls_parent == null ? "" : p.cls_parent).Equals("")));
            }
            if (!string.IsNullOrEmpty(strClsQuery.Trim()))
            {
                whereLambda.Add(p => p.item_clsno.Contains(strClsQuery.Trim()) || p.item_clsname.Contains(strClsQuery.Trim()));
            }
            whereLambda.Add(p => p.item_clsno.Trim().Length == 2);
            List<ItemClassDTO> list = new List<ItemClassDTO>();
            string[] dataRights = null;

            bool HasAuth = false;

            //数据授权
            if (currentOperId.Trim() != "1001")   //当然用户不是超级管理员
            {
                if (_sysSet.UsePriceDataAuthorization())    //采购数据授权是否授权
                {

                    var rights = _operGrant.GetDataRights(currentOperId.Trim());

                    if (rights != null && rights.Count > 0)
                    {

                        // Only the first rights entry is examined, and it counts only if its type
                        // is item class.
                        if (rights[0].dataRightType == DataRightType.ItemCls)   //物品类别数据授权
                        {
                            dataRights = rights[0].typeList.ToArray();
                            HasAuth = true;
                        }
                    }//if(rights != null && rights.Count>0)
                }
            }//if(currentOperId.Trim() != "1001")

            IQueryable<t_bd_item_cls> queryr = null;

            if (HasAuth)
            {
                var queryParam = (from e in Repository.t_sys_oper_data_grant.AsQueryable()
                                  where
                                  e.data_grant == "1" && e.data_type == "0" && e.oper_id == currentOperId.Trim()
                                  select e);



                // Keeps a class when its code begins with a granted data number, so a grant of
                // "01" keeps class "01".
                queryr = from j in Repository.t_bd_item_cls.AsQueryable()
                         from r in queryParam
                         where ((j.item_clsno.Substring(0, r.data_no.Trim().Length)) == r.data_no.Trim())
                         select j;

                //总条数            
                total = 0;

                if (whereLambda != null)
                {
                    whereLambda = whereLambda.Where(w => w != null).ToList();

                    foreach (var item in whereLambda)
                    {
                        queryr = queryr.Where(item);
                    }
                }
                if (pageIndex != null && pageSize != null)
                {
                    // The total is counted only when both paging values are given; it is counted
                    // after filtering and before paging.
                    total = queryr.Count();
                }

                queryr = queryr.OrderBy(e => e.item_clsno);

                //分页
                if (pageIndex != null && pageSize != null)
                {
                    // pageIndex is 1-based: with pageIndex 3 and pageSize 20, the query skips 40
                    // rows and takes 20.
                    queryr = (from c in queryr
                              select c)
                             .Skip((int)pageSize * ((int)pageIndex - 1))
                             .Take((int)pageSize);
                }
            }
            else
            {
                queryr = Repository.Query<t_bd_item_cls, string>(whereLambda, e => e.item_clsno, true, pageIndex, pageSize, out total);
            }

            // The two-character rule is applied again here, so it holds in both paths.
            var query = from c in queryr
                        where
                        c.item_clsno.Trim().Length == 2
                        select new ItemClassDTO
                        {
                            id = c.item_clsno,
                            name = c.item_clsname,
                            pid = c.cls_parent
                        };

            list = query.ToList();

            return list;
        }//QueryItemClsOneLevel
    }
}
