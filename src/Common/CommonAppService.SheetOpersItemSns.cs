/*
 * Builds filtered, paged lookups of operators and item serial numbers. Each method collects
 * predicate expressions in a list and passes them with an order key to Repository.Query. It then
 * projects the results to DTOs, and the serial-number lookups also left-join item info to add item
 * names. No state is kept between calls. String arguments are trimmed before use, so a null query,
 * sheetType or id throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {

        public List<OperDTO> QuerySheetOpers(string query, string operType, int? pageIndex, int? pageSize, string sheetType, out int total)
        {
           List<Expression<Func<t_sys_operator, bool>>> wheres = new List<Expression<Func<t_sys_operator, bool>>>();
            // A blank or whitespace-only query adds no filter; otherwise the query matches
            // operator id or name by substring.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                wheres.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(sheetType.Trim()))
            {
                // This is a substring test on the code lists, so "PI" adds the buyer filter, while
                // a one-letter value such as "O" appears in both lists and adds both the buyer and
                // the salesman filter.
                if ("PO,PI,RO".Contains(sheetType.Trim()))
                {
                    wheres.Add(e => e.buyer_flag != "0");
                }
                if ("SO,SS,RI".Contains(sheetType.Trim()))
                {
                    wheres.Add(e => e.salesman_flag != "0");
                }
            }
            // Operators with status "停用" are excluded only when operType is null or empty; any
            // non-empty operType keeps them.
            if (operType == null || string.IsNullOrEmpty(operType))
            {
                wheres.Add(e => e.oper_status != "停用");
            }
            var Opers = Repository.Query(wheres, e => e.oper_id, true, pageIndex, pageSize, out total);
            // Names are trimmed for display; ids are returned as stored.
            var returnOpers = Opers
                .Select(e => new OperDTO()
                {
                    id = e.oper_id,
                    name = e.oper_name.Trim(),

                }).ToList();
            return returnOpers;
        }

        public List<ItemSnDTO> QueryItemSnById(string id)
        {

            // A blank id returns null rather than an empty list, so callers must check for null.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            List<Expression<Func<t_im_item_sn, bool>>> wheres = new List<Expression<Func<t_im_item_sn, bool>>>();
            // Contains gives partial matches, so one id can return several serial rows.
            wheres.Add(e => e.item_sn.Contains(id.Trim()));
            var SnQuery = Repository.Query(wheres, e => e.item_no, true);

            // The group join with DefaultIfEmpty keeps serial rows that have no item info row;
            // item_no is taken from the joined item, not from the serial row.
            var ItemSns = from sn in SnQuery
                      join item in Repository.t_bd_item_info on sn.item_no equals item.item_no into temp
                      from left1 in temp.DefaultIfEmpty()
                      select new ItemSnDTO()
                      {
                          id = sn.item_sn,
                          item_name = left1.item_name,
                          item_no = left1.item_no
                      };
            return ItemSns.ToList();
        }

        public List<ItemSnDTO> QueryItemSns(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_im_item_sn, bool>>> wheres = new List<Expression<Func<t_im_item_sn, bool>>>();
            // Works like QueryItemSnById but is paged and reports a total, and a blank query
            // applies no filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                wheres.Add(e => e.item_sn.Contains(query.Trim()));
            }
            var SnQuery = Repository.Query(wheres, e => e.item_no, true, pageIndex, pageSize, out total);

            var ItemSns = from sn in SnQuery
                          join item in Repository.t_bd_item_info on sn.item_no equals item.item_no into temp
                          from left1 in temp.DefaultIfEmpty()
                          select new ItemSnDTO()
                          {
                              id = sn.item_sn,
                              item_name = left1.item_name,
                              item_no = left1.item_no
                          };
            return ItemSns.ToList();
        }
        public List<OperDTO> QueryOpers(string query, string operType, string operStatus,int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_sys_operator, bool>>> wheres = new List<Expression<Func<t_sys_operator, bool>>>();
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                wheres.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }
            if (operType == null || string.IsNullOrEmpty(operType))
            {
                // An operStatus of "all", in any letter case, keeps "停用" operators. operStatus is
                // read only when operType is empty, and it must then be non-null.
                if (operStatus.ToLower() != "all")
                {
                    wheres.Add(e => e.oper_status != "停用");
                } 
            }
            var Opers = Repository.Query(wheres, e => e.oper_id, true, pageIndex, pageSize, out total);
            var returnOpers = Opers
                .Select(e => new OperDTO()
                {
                    id = e.oper_id,
                    name = e.oper_name.Trim(),

                }).ToList();
            return returnOpers;
        }
    }
}
