/*
 * Returns the detail rows of one sheet. GetDetails checks its arguments, then GetInnerDetails
 * filters t_dm_sheet_detail by sheet_no, pages it and orders it by a key from SortExpression
 * through Repository.Query. GetDetailDTO then maps the rows, and OrderByDetailDTOList sorts that
 * list again in memory. Sort keys are always decimal-typed lambdas, and names that are missing or
 * unknown fall back to flow_id. Convert2ItemDTO separately projects DistinctInnerItemInfo rows
 * into DMItemDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Prc;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 报废业务服务
    /// </summary>
    public partial class DMAppService
    {
        #region 转换

        protected override List<DMItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection renames several sources: spec and tax come from the purchase fields,
            // cost_price from avg_cost, and old_price from sale_price. item.price fills both price
            // and in_price.
            var result = from item in items
                select new DMItemDTO()
                {
                    item_no = item.item_no,
                    item_name = item.item_name,
                    item_rem = item.item_rem,
                    item_supcust = item.item_supcust,
                    item_subno = item.item_subno,
                    item_size = item.item_size,
                    item_price = item.item_price,
                    spec = item.purchase_spec,
                    tax = item.purchase_tax,
                    unit_no = item.unit_no,
                    valid_days = item.valid_days,
                    pro_code1 = item.pro_code1,
                    pro_code2 = item.pro_code2,
                    pro_code3 = item.pro_code3,
                    pro_code4 = item.pro_code4,
                    pro_code5 = item.pro_code5,
                    pro_code6 = item.pro_code6,
                    stock_type = item.stock_type,
                    price = item.price,
                    cost_price = item.avg_cost,
                    stock_qty = item.stock_qty,
                    place_no = item.place_no,
                    place_name = item.place_name,
                    build_date = item.build_date,
                    old_price = item.sale_price,
                    in_price = item.price
                };

            // ToList runs the query, so the caller receives materialised DTOs rather than a
            // deferred query.
            return result.ToList();
        }



        #endregion

        #region 私有方法
        /// <summary>
        /// 获取报废单明细
        /// </summary>
        /// <param name="sheetNo">订单单号</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="sort">排序条件</param>
        /// <param name="asc">升序 true 降序 false</param>
        /// <param name="total">总行数</param>
        /// <returns></returns>
        protected IQueryable<t_dm_sheet_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            var details = new List<DMDetailDTO>();

            List<Expression<Func<t_dm_sheet_detail, bool>>> arr = new List<Expression<Func<t_dm_sheet_detail, bool>>>();
            // The only predicate limits rows to the requested sheet number.
            arr.Add(d => d.sheet_no == sheetNo);
            Expression<Func<t_dm_sheet_detail, decimal>> sortExpression = SortExpression(sort);
            // Filter, sort key, direction and page arguments all go to Repository.Query, which
            // also sets total. The result is returned as an IQueryable, not a list.
            var master = Repository.Query<t_dm_sheet_detail, decimal>(arr, sortExpression, asc, pageIndex, pageSize, out total);

            return master;
        }

        /// <summary>
        /// 根据条件获取报废单明细
        /// </summary>
        /// <param name="order">条件</param>
        /// <returns></returns>
        protected Expression<Func<t_dm_sheet_detail, decimal>> SortExpression(string order)
        {
            //构造参数表达式
            ParameterExpression parameter = Expression.Parameter(typeof(t_dm_sheet_detail));

            Type target = typeof(t_dm_sheet_detail);
            // A null or empty sort name becomes flow_id.
            if (string.IsNullOrEmpty(order))
                order = "flow_id";
            //验证排序条件合法性
            IEnumerable<String> properties = target.GetProperties().AsEnumerable().Select(p => p.Name);
            // The name is checked against the entity's public property names after trimming. For
            // example, "abc" is not a property and becomes flow_id, while " flow_id " passes the
            // check.
            if (!properties.Contains(order.Trim()))
            {
                order = "flow_id";
            }
            MemberExpression member = Expression.Property(parameter, order);
            PropertyInfo info = target.GetProperty(order);
            Type ptype = info.PropertyType;
            Expression<Func<t_dm_sheet_detail, decimal>> lambda;
            // Primitive and Nullable<T> property types are routed to
            // CreateDetailOrderByExpression. decimal is not a primitive in .NET, so a decimal
            // property takes the else branch.
            if (ptype.IsPrimitive || (ptype.IsGenericType && ptype.GetGenericTypeDefinition().Equals(typeof(Nullable<>))))
            {
                lambda = CreateDetailOrderByExpression(order);
            }
            else
            {
                // The lambda is typed to return decimal, so only a decimal property is used
                // directly; any other property type falls back to flow_id.
                lambda = ptype == typeof(decimal)
                    ? Expression.Lambda<Func<t_dm_sheet_detail, decimal>>(member, parameter)
                    : CreateDetailOrderByExpression("flow_id");
            }
            return lambda;
        }

        /// <summary>
        /// 获取报废单明细
        /// </summary>
        /// <param name="order">排序条件</param>
        /// <returns></returns>
        protected Expression<Func<t_dm_sheet_detail, decimal>> CreateDetailOrderByExpression(string order)
        {
            Expression<Func<t_dm_sheet_detail, decimal>> result = null;
            if (!String.IsNullOrEmpty(order))
            {
                // Only "flow_id" builds a lambda. For any other name, and for null or empty input,
                // result stays null.
                switch (order)
                {
                    case "flow_id":
                        {
                            ParameterExpression param = Expression.Parameter(typeof(t_dm_sheet_detail), "e");
                            //e.flow_id
                            result = Expression.Lambda<Func<t_dm_sheet_detail, decimal>>(Expression.Property(param, "flow_id"), param);
                        }
                        break;
                }
            }
            return result;
        }

        #endregion

        #region 查询
        public override List<DMDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // A null or empty sheet number throws before any query is made.
            if (String.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            //验证分页参数
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Message.ArgOutOfRange, ">=0"));

            // pageIndex 0 is accepted but pageSize 0 is rejected. A null value for either skips
            // its check and is passed on unchanged.
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Message.ArgOutOfRange, ">0"));

            var details = new List<DMDetailDTO>();

            // total is set by the repository call, independently of how many rows the mapping
            // below yields.
            var query = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var details1 = GetDetailDTO(query);
            // The mapped result is copied only when it is non-null and non-empty, so details is
            // never null.
            if (details1 != null && details1.Any())
            {
                details.AddRange(details1);
            }

            // OrderByDetailDTOList is applied in steps: first to the list, then to the sort name,
            // then to the direction. Because it runs after paging, it reorders only the rows of
            // the fetched page.
            details = OrderByDetailDTOList(details)(sort)(asc);
            return details;
        }
        #endregion

    }
}
