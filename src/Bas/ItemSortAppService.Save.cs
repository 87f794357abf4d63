/*
 * Lists items for ordering and saves new sort numbers in one transaction. The list query keeps
 * only items that have at least one branch price row whose sale_flag is neither "1" nor "2". Save
 * builds stub entities and updates only the columns named by GetDetailUpdateProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class ItemSortAppService
    {


        protected override IQueryable<ItemSortListDTO> CreateBaseEntityDTO(IQueryable<t_bd_item_info> entities)
        {
            return from i in entities
                   where Repository.t_pc_branch_price.Any(t => t.item_no == i.item_no && t.sale_flag != "1" && t.sale_flag != "2")
                   select new ItemSortListDTO()
                   {
                       item_no = i.item_no,
                       item_name = i.item_name,
                       item_clsno = i.item_clsno,
                       item_order = i.item_order ?? 0
                   };
        }

        protected override IQueryable<ItemSortDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_item_info> entities)
        {
            return from i in entities
                   select new ItemSortDTO()
                   {
                       item_no = i.item_no,
                       item_name = i.item_name,
                   };
        }

        protected override Expression<Func<ItemSortListDTO, object>> CreateDefaultOrderByExpression()
        {
            // Sorts by item_order, with item_no breaking ties, e.g. orders 0/"B", 0/"A", 3/"C"
            // come out A, B, C.
            return t => new { item_order = t.item_order, item_no = t.item_no };
        }

        public bool Save(List<ItemSortListDTO> data, ref string err, EVMETOR.ESHOP5.Domain.Core.FocusHelper focus = null)
        {
            // This throw sits outside the try blocks, so the caller gets the exception rather than
            // a false result with err set.
            if (data == null || data.Count == 0)
                throw new ArgumentNullException("data");

            List<t_bd_item_info> itemList = new List<t_bd_item_info>();
            t_bd_item_info entity;
            List<Expression<Func<t_bd_item_info, object>>> updateProperties;
            try
            {
                using (var tran = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        foreach (ItemSortListDTO it in data)
                        {
                            // Only the key and new order are filled; the update list restricts the
                            // write to item_order.
                            entity = new t_bd_item_info
                            {
                                item_no = it.item_no,
                                item_order = it.item_order
                            };

                            itemList.Add(entity);
                        }

                        updateProperties = this.GetDetailUpdateProperties();
                        Repository.UpdateProperties<t_bd_item_info>(itemList, updateProperties);

                        Repository.Save();

                        tran.Commit();
                    }
                    catch (Exception exc)
                    {
                        // Any failure before Commit undoes the batch; the outer catch then copies
                        // the message into err and returns false.
                        tran.Rollback();
                        throw exc;
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                err = exc.Message;
                return false;
            }
        }

        private List<System.Linq.Expressions.Expression<Func<t_bd_item_info, object>>> GetDetailUpdateProperties()
        {
            var p = new List<System.Linq.Expressions.Expression<Func<t_bd_item_info, object>>>();
            // item_order is the only column written back.
            p.Add(e => e.item_order);

            return p;
        }
    }
}
