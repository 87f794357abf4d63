/*
 * Defines the item sort service, which binds a list DTO and a detail DTO to the t_bd_item_info
 * entity through BaseInfoAppService, along with those two DTOs. Both entity-building overrides
 * return null instead of mapping any field, so no DTO becomes an entity here.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Data.Entity;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class ItemSortAppService : BaseInfoAppService<ItemSortListDTO, ItemSortDTO, t_bd_item_info>
    {
        /// <summary>
        /// Ignores both dto and operId and yields no entity.
        /// </summary>
        protected override t_bd_item_info CreateEntity(ItemSortDTO dto, string operId)
        {
            return null;
        }
        /// <summary>
        /// Likewise yields null for any list row passed in.
        /// </summary>
        protected override t_bd_item_info CreateEntityForDelete(ItemSortListDTO dto)
        {
            return null;
        }
    }
    /// <summary>
    /// Holds the same four fields as ItemSortDTO; item_order is an int, so it defaults to 0 when
    /// unset.
    /// </summary>
    public class ItemSortListDTO : BaseEntityDTO
    {
        /// <summary>
        /// 商品代碼
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品分类
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品排序
        /// </summary>
        public int item_order { get; set; }
    }

    public class ItemSortDTO : BaseEntityDTO
    {
        /// <summary>
        /// 商品代碼
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品分类
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品排序
        /// </summary>
        public int item_order { get; set; }
    }
}
