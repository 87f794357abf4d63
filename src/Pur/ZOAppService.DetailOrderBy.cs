/*
 * Maps a sort field name to a key selector for this sheet's detail rows, in two forms. One form is
 * an expression tree over the database detail entity, used in queries. The other is a delegate
 * over the detail DTO. Each override first takes the base class's selector, then replaces it only
 * for the field names it lists, so any other name keeps the base result.
 */
using System;
using System.Linq.Expressions;
using System.Transactions;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur {
    /// <summary>
    /// 采购发货单(ZO)
    /// (服务实现)
    /// </summary>
    public partial class ZOAppService





 {

        #region 重写服务内多实体排序

        /// <summary>
        /// 创建子表数据库对象排序表达式 注：用于查询
        /// </summary>
        /// <param name="order">排序字段名</param>
        /// <returns></returns>
        protected override Expression<Func<t_zm_sheet_detail, object>> CreateDetailOrderByExpression(string order) {
            // The base selector is fetched first so that names not matched by the switch fall back
            // to it.
            Expression<Func<t_zm_sheet_detail, object>> orderBy = base.CreateDetailOrderByExpression(order);
            switch(order) {
                case "orgi_price":
                    // Each case wraps the column in a one-member anonymous object, unlike the DTO
                    // version, which returns the bare value.
                    orderBy = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    orderBy = e => new { e.valid_price };
                    break;
                case "large_qty":
                    orderBy = e => new { e.large_qty };
                    break;
                case "tax":
                    orderBy = e => new { e.tax };
                    break;
                case "send_qty":
                    orderBy = e => new { e.send_qty };
                    break;
                case "sale_price":
                    orderBy = e => new { e.sale_price };
                    break;
                case "produce_date":
                    orderBy = e => new { e.produce_date };
                    break;
                case "valid_date":
                    orderBy = e => new { e.valid_date };
                    break;
            }
            // For a name such as "place_no", which has no case here, this returns the base
            // selector unchanged.
            return orderBy;
        }
        
        /// <summary>
        /// 创建细表DTO对象排序表达式 注：用于查询
        /// </summary>
        /// <param name="order">排序字段名</param>
        /// <returns></returns>
        protected override Func<ZODetailDTO, object> CreateDetailDTOOrderBy(string order) {
            // Same fallback as the entity version: unmatched names keep the base delegate.
            Func<ZODetailDTO, object> orderBy = base.CreateDetailDTOOrderBy(order);

            // The field list differs from the entity switch. For example, "tax" gets a selector
            // only in the entity version and "sale_total" only here, so each relies on the base
            // for the other form.
            switch(order) {
                case "sale_price":
                    orderBy = e => e.sale_price;
                    break;
                case "sale_total":
                    orderBy = e => e.sale_total;
                    break;
                case "send_qty":
                    orderBy = e => e.send_qty;
                    break;
                case "stock_type":
                    orderBy = e => e.stock_type;
                    break;
                case "item_barcode":
                    orderBy = e => e.item_barcode;
                    break;
                case "produce_date":
                    orderBy = e => e.produce_date;
                    break;
                case "place_no":
                    orderBy = e => e.place_no;
                    break;
                case "place_name":
                    orderBy = e => e.place_name;
                    break;
                case "package_ratio":
                    orderBy = e => e.package_ratio;
                    break;
                case "item_clsname":
                    orderBy = e => e.item_clsname;
                    break;
            }

            // Returns the overridden or base delegate.
            return orderBy;
        }

        #endregion

    }
}
