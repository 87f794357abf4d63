/*
 * Supplies the service-item data service on top of the generic BaseDataAppService. It provides the
 * default sort key, the mapping from a DTO to an entity, and a bulk delete by item number that
 * stages key-only stubs and commits them in one save.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ServiceItemAppService : BaseDataAppService<ServiceItemDTO, t_bd_service_item>
    {
        protected override System.Linq.Expressions.Expression<Func<ServiceItemDTO, object>> CreateDefaultOrderByExpression()
        {
            // Item lists sort by item_no by default.
            Expression<Func<ServiceItemDTO, object>> func = e => e.item_no;
            return func;
        }


        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool BatchDelById(List<string> ids)
        {
            
            var entities = new List<t_bd_service_item>();
            // Each item number becomes a stub holding only the key. One SaveChanges call deletes
            // them all, and an empty list writes nothing.
            ids.ForEach(e => entities.Add(new t_bd_service_item { item_no = e }));

            entities.ForEach(e =>
            {
                Repository.t_bd_service_item.Attach(e);
                Repository.Entry(e).State = EntityState.Deleted;
            });
            Repository.SaveChanges();
            return true;
        }

        protected override t_bd_service_item CreateEntity(ServiceItemDTO dto)
        {
            // Only item_no and item_unit are copied to the new entity. The DTO's item_name is not
            // mapped.
            t_bd_service_item dt = new t_bd_service_item();
            dt.item_no = dto.item_no;
            dt.item_unit = dto.item_unit;
            return dt;
        }

    }
}
