/*
 * Picks the sort key for purchase order detail rows from a field name. One override builds a query
 * expression over t_pm_sheet_detail entities, and the other builds an in-memory delegate over
 * PODetailDTO objects. Each starts from the base class result and replaces it only for the names
 * its switch lists.
 */
using EVMETOR.ESHOP5.PublicComponent;
using System;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using System.Data.Entity.Infrastructure;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {
        /// <summary>
        /// 重写创建明细查询排序表达式方法
        /// </summary>
        /// <param name="order">排序字段</param>
        /// <returns>明细排序表达式</returns>
        protected override Expression<Func<t_pm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base expression is the fallback. Any name not matched below, including null (a
            // string switch matches no case on null), returns it unchanged.
            var expression = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    // The single column is wrapped in a one-member anonymous type, which converts
                    // to object and fits the Func<t_pm_sheet_detail, object> signature. For
                    // example, order "orgi_price" yields e => new { e.orgi_price }.
                    expression = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    expression = e => new { e.valid_price };
                    break;
                case "order_qty":
                    expression = e => new { e.order_qty };
                    break;
                case "large_qty":
                    expression = e => new { e.large_qty };
                    break;
                case "tax": expression = e => new { e.tax };
                    break;
                case "send_qty":
                    expression = e => new { e.send_qty };
                    break;
                case "sale_price":
                    expression = e => new { e.sale_price };
                    break;
                case "come_num":
                    expression = e => new { e.come_num };
                    break;
                case "produce_date":
                    expression = e => new { e.produce_date };
                    break;
                case "valid_date":
                    expression = e => new { e.valid_date };
                    break;
            }

            return expression;
        }

        /// <summary>
        /// 重写创建明细DTO排序委托方法
        /// </summary>
        /// <param name="order">排序字段</param>
        /// <returns>明细排序委托</returns>
        protected override Func<PODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // Same fallback pattern as the entity version. This result is a plain delegate rather
            // than an expression, so it runs over DTOs already in memory.
            var orderBy = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    // The property is returned directly, and value-type properties are boxed to
                    // object. The key sets differ between the two switches: sale_total or
                    // stock_type appear only here, and orgi_price or tax only in the entity
                    // switch. A name missing from one switch gets that method's base result there.
                    orderBy = (PODetailDTO e) => e.sale_price;
                    break;

                case "sale_total":
                    orderBy = (PODetailDTO e) => e.sale_total;
                    break;

                case "send_qty":
                    orderBy = (PODetailDTO e) => e.send_qty;
                    break;
                case "stock_type":
                    orderBy = (PODetailDTO e) => e.stock_type;
                    break;
                case "item_barcode":
                    orderBy = (PODetailDTO e) => e.item_barcode;
                    break;
                case "produce_date":
                    orderBy = (PODetailDTO e) => e.produce_date;
                    break;
                case "place_no":
                    orderBy = (PODetailDTO e) => e.place_no;
                    break;
                case "place_name":
                    orderBy = (PODetailDTO e) => e.place_name;
                    break;
                case "package_ratio":
                    orderBy = (PODetailDTO e) => e.package_ratio;
                    break;
                case "item_clsname":
                    orderBy = (PODetailDTO e) => e.item_clsname;
                    break;
                case "stock_qty":
                    orderBy = (PODetailDTO e) => e.stock_qty;
                    break;
            }

            return orderBy;
        }
    }
}
