/*
 * Service layer for t_bd_service_item rows, which are keyed by item_no and store an item_unit,
 * built on BaseDataAppService. It overrides the base class hooks: default sort by item_no,
 * DTO-to-entity mapping, projection that joins item info to get item_name, and insert/modify
 * checks on whether the item_no exists. BatchDelById deletes by key without loading rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ServiceItemAppService: BaseDataAppService<ServiceItemDTO, t_bd_service_item>
    {
        protected override Expression<Func<ServiceItemDTO, object>> CreateDefaultOrderByExpression()
        {
            var defaultOrderByProperty = default(Expression<Func<ServiceItemDTO, object>>);
            defaultOrderByProperty = (e => e.item_no);
            return defaultOrderByProperty;
        }

        /// <summary>
        /// 根据 ID 批量删除数据
        /// </summary>
        /// <param name="ids">ID 列表</param>
        /// <returns>是否已删除</returns>
        public bool BatchDelById(List<string> ids)
        {
            // Stubs carry only the key, so rows can be deleted without reading them first.
            var entities = new List<t_bd_service_item>();
            ids.ForEach(e => entities.Add(new t_bd_service_item { item_no = e}));
            entities.ForEach(e => {
               // Attach throws if an entity with the same key is already tracked, for example when
               // ids holds a duplicate.
               Repository.t_bd_service_item.Attach(e);
               // An empty ids list saves nothing and still returns true; a null list throws at
               // ForEach before any work.
               Repository.Entry(e).State = System.Data.Entity.EntityState.Deleted;
            });
            // All deletes go out in this single call; an id with no matching row gives zero rows
            // affected, and Entity Framework then throws a concurrency exception.
            int result = Repository.SaveChanges();  
            return true;
        }

        /// <summary>
        /// 创建返回的数据对象
        /// </summary>
        protected override t_bd_service_item CreateEntity(ServiceItemDTO dto)
        {
            // item_name is not stored in this table; it comes from the join when reading.
            return new t_bd_service_item
            {
                item_no=dto.item_no,
                item_unit=dto.item_unit
            };
        }

        /// <summary>
        /// 创建返回的数据对象
        /// </summary>
        protected override IQueryable<ServiceItemDTO> CreateEntityDTO(IQueryable<t_bd_service_item> entities, string query)
        {
            var queryInfos = Repository.t_bd_item_info.AsNoTracking();
            // Inner join on item_no, so a service item with no item info row is left out of the
            // results.
            var queryDTO = entities.Join(
                queryInfos,
                i => i.item_no,
                info => info.item_no,
                (i, info) => new ServiceItemDTO
                {
                    item_no = i.item_no,
                    item_name = info.item_name,
                    item_unit = i.item_unit
                });
            return queryDTO;
        }


        protected override bool ValidateBeforeInsert(t_bd_service_item entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Refuses the insert when the item_no key is already taken, naming it in the message.
            var first= Repository.t_bd_service_item.AsNoTracking().FirstOrDefault(e=>e.item_no==entity.item_no);
            if (first != null)
            {
                message = string.Format("已存在此商品[{0}]的包装小单位设置，请重新刷新！", entity.item_no);
                return false;
            }
            return true;
        }
        protected override bool ValidateBeforeModify(t_bd_service_item entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Refuses the change when the row has been deleted since the caller loaded it.
            var first = Repository.t_bd_service_item.AsNoTracking().FirstOrDefault(e => e.item_no ==entity.item_no);
            if (first == null)
            {
                message = string.Format("此商品[{0}]的包装小单位设置已被删除，请重新刷新！", entity.item_no);
                return false;
            }
            return true;
        }

      
    }

    public class ServiceItemDTO : BaseEntityDTO
    {
        private string item_no_;
        private string item_name_;
        private string item_unit_;

        public string item_no
        {
            get
            {
                return item_no_;
            }

            set
            {
                item_no_ = value;
            }
        }

        public string item_name
        {
            get
            {
                return item_name_;
            }

            set
            {
                item_name_ = value;
            }
        }

        public string item_unit
        {
            get
            {
                return item_unit_;
            }

            set
            {
                item_unit_ = value;
            }
        }
    }
}
