/*
 * Supplies the sort keys for detail rows of a sheet, both for queries over the t_im_sheet_detail
 * entity and for lists of DODetailDTO. Each method first asks the base class for a key for the
 * same order string. It replaces that key when the string names one of the columns handled here.
 * Any other string, including null, keeps the base key. The entity method builds expression trees,
 * while the DTO method builds plain delegates that run over objects already in memory.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.AutoMapper;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft;
using Newtonsoft.Json.Linq;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        /// <summary>
        /// Names are matched exactly and case-sensitively, so "tax" selects e.tax while "Tax" falls
        /// through to the base expression.
        /// </summary>
        protected override Expression<Func<t_im_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base call runs even when a case below overrides it, so its result serves only as
            // the fallback.
            Expression<Func<t_im_sheet_detail, object>> orderBy = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                
                case "orgi_price":
                    // Each key is wrapped in a one-member anonymous object rather than returned
                    // bare as the object-typed result.
                    orderBy = (e) => new { e.orgi_price };
                    break;
                case "valid_price":
                    orderBy = (e) => new { e.valid_price };
                    break;
                case "order_qty":
                    orderBy = (e) => new { e.order_qty };
                    break;
                case "large_qty":
                    orderBy = (e) => new { e.large_qty };
                    break;
                case "tax":
                    orderBy = (e) => new { e.tax };
                    break;
                case "num1":
                    orderBy = (e) => new { e.num1 };
                    break;
                case "num2":
                    orderBy = (e) => new { e.num2 };
                    break;
                case "num3":
                    orderBy = (e) => new { e.num3 };
                    break;
                case "sale_price":
                    orderBy = (e) => new { e.sale_price };
                    break;
                case "produce_date":
                    orderBy = (e) => new { e.produce_date };
                    break;
                case "valid_date":
                    orderBy = (e) => new { e.valid_date };
                    break;

                // Unlisted names and a null order land here and return the base expression
                // unchanged.
                default:
                    break;
            }
            return orderBy;
        }
        /// <summary>
        /// Handles fields found only on the DTO, such as item_clsno, place_name and my_stock, and
        /// some shared with the entity, such as sale_price and valid_date.
        /// </summary>
        protected override Func<DODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            Func<DODetailDTO, object> orderBy = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "item_clsno":
                    // Properties are returned directly, and value-type fields are boxed to object
                    // by the delegate.
                    orderBy = (e) => e.item_clsno;
                    break;
                case "item_clsname":
                    orderBy = (e) => e.item_clsname;
                    break;
                case "item_brandname":
                    orderBy = (e) => e.item_brandname;
                    break;
                case "sale_price":
                    orderBy = (e) => e.sale_price;
                    break;
                case "sale_total":
                    orderBy = (e) => e.sale_total;
                    break;
                case "large_qty":
                    orderBy = (e) => e.large_qty;
                    break;
                case "avg_rate":
                    orderBy = (e) => e.avg_rate;
                    break;
                case "stock_type":
                    orderBy = (e) => e.stock_type;
                    break;
                case "item_barcode":
                    orderBy = (e) => e.item_barcode;
                    break;
                case "produce_date":
                    orderBy = (e) => e.produce_date;
                    break;
                case "valid_date":
                    orderBy = (e) => e.valid_date;
                    break;
                case "valid_days":
                    orderBy = (e) => e.valid_days;
                    break;
                case "place_no":
                    orderBy = (e) => e.place_no;
                    break;
                case "place_name":
                    orderBy = (e) => e.place_name;
                    break;
                case "my_stock":
                    orderBy = (e) => e.my_stock;
                    break;
                case "other_stock":
                    orderBy = (e) => e.other_stock;
                    break;
                case "product_area":
                    orderBy = (e) => e.product_area;
                    break;
                case "vip_price":
                    orderBy = (e) => e.vip_price;
                    break;

                // As in the entity method, the base delegate is kept for any name not listed.
                default:
                    break;
            }
            return orderBy;
        }
    }
}
