using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Data.Entity;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Saves a new display order for existing products; only the sort column is written, nothing is
    /// created or deleted here.
    /// </summary>
    public class ItemSortAppService : BaseInfoAppService<ItemSortListDTO, ItemSortDTO, t_bd_item_info>
    {
        /// <summary>
        /// Returns null because this service builds its entities only inside Save.
        /// </summary>
        protected override t_bd_item_info CreateEntity(ItemSortDTO dto, string operId)
        {
            return null;
        }
        protected override t_bd_item_info CreateEntityForDelete(ItemSortListDTO dto)
        {
            return null;
        }
        /// <summary>
        /// Returns true on commit; on any failure returns false with the exception message in err,
        /// so callers must check the result and never see the exception.
        /// </summary>
        public bool Save(List<ItemSortListDTO> data, ref String err, FocusHelper focus = null)
        {
            // Thrown before the catch below, so an empty or null list reaches the caller as an
            // exception, not as err.
            if (data == null || data.Count == 0)
                throw new ArgumentNullException("data");
            List<t_bd_item_info> ls = new List<t_bd_item_info>();
            try
            {
                using (var ts = ((DbContext)this.Repository).Database.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in data)
                        {
                            // Stub entity holding only the key and new order; it is not loaded
                            // from the database first.
                            t_bd_item_info itemInfo = new t_bd_item_info();
                            itemInfo.item_no = item.item_no;
                            itemInfo.item_order = item.item_order;
                            ls.Add(itemInfo);
                        }
                        ///得到商品可更新属性
                        List<Expression<Func<t_bd_item_info, object>>> itemPro = GetDetailUpdateProperties();
                        //更新itemPro中的属性
                        this.Repository.UpdateProperties(ls, itemPro);
                        // Save runs before Commit so the changes are written inside the open
                        // transaction.
                        this.Repository.Save();
                        ts.Commit();

                    }
                    catch (Exception ex)
                    {
                        // Undoes every row in this batch, so the new order is saved for all items
                        // or none.
                        ts.Rollback();
                        throw ex;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        private List<Expression<Func<t_bd_item_info, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_bd_item_info, object>>> ls = new List<Expression<Func<t_bd_item_info, object>>>();
            // Restricts the update to item_order so the empty fields on the stub entities are not
            // written.
            ls.Add(e => e.item_order);
            return ls;
        }
    }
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
