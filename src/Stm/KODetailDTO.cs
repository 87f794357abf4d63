/*
 * Defines the detail-row DTO, whose nullable sale price, total and rate fields and produce and
 * valid dates are serialized through the shared Evmetor decimal and year-month-day converters. It
 * also defines a column controller for the KOGrid. The controller lets its base class process the
 * caller's column list first. It then builds four column settings locally and appends a subset of
 * them to that same list, according to the price rights returned for the operator. Nothing is
 * returned: the caller sees the result only through the changed list.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 门店要货单明细DTO
    /// </summary> 
    public class KODetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// 售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> sale_price { get; set; }

        /// <summary>
        /// 售价金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> sale_total { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> avg_rate { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public Nullable<DateTime> produce_date { get; set; }

        /// <summary>
        /// 保质期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public Nullable<DateTime> valid_date { get; set; }

        /// <summary>
        /// 门店库存
        /// </summary>
        public Nullable<decimal> my_stock { get; set; }

        /// <summary>
        /// 配送中心库存
        /// </summary>
        public Nullable<decimal> other_stock { get; set; }

        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 会员价
        /// </summary>
        public Nullable<decimal> vip_price { get; set; }

        /// <summary>
        /// 效期
        /// </summary> 
        public Nullable<decimal> valid_days { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public Nullable<decimal> stock_qty { get; set; }

        /// <summary>
        /// 配货规格
        /// </summary>
        public string box_conn_qty { get; set; }
    }

    /// <summary>
    /// Extends the base controller, so the price columns are layered on top of whatever the base
    /// method does with the list. Because it is internal, it can only be used inside this assembly.
    /// </summary>
    internal class KOGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place. The four column objects are created anew on each call, so
        /// separate calls never share instances. Calling this twice on one list appends the
        /// permitted columns twice.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, System.Collections.Generic.List<Entity.t_sys_grid_column_setting> cols)
        {
            // The base handling runs before any price column is appended, so it only ever sees the
            // incoming list.
            base.DealColumnsWithOperRights(operId, cols);
            var grantService = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();
            EVMETOR.ESHOP5.Domain.Wsm.Contract.ISSSetting ServiceSSSetting = new Domain.Wsm.Implement.SSSetting();
            // isPrint is "0" on both price columns and "1" on both amount columns. The cost pair
            // and the sale pair otherwise differ only in field, title and orderIndex.
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting costPriceCol = new Entity.t_sys_grid_column_setting
            {
                flag = "KOGrid",
                field = "cost_price",
                title = "成本价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            // The columns are appended to the end of cols in code order, not sorted by orderIndex
            // here, and orderIndex 18 is skipped.
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting costAmtCol = new Entity.t_sys_grid_column_setting
            {
                flag = "KOGrid",
                field = "cost_amt",
                title = "成本金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting sale_priceCol = new Entity.t_sys_grid_column_setting
            {
                flag = "KOGrid",
                field = "sale_price",
                title = "零售价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 20,
                operId = ""
            };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting sale_amtCol = new Entity.t_sys_grid_column_setting
            {
                flag = "KOGrid",
                field = "sale_amt",
                title = "零售价金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };
            // Rights are checked with Contains, so the order of the returned list and any
            // duplicates in it don't matter. An operator with none of the three rights gets no
            // price columns at all.
            var priceGrantList = grantService.GetPriceRights(operId);
            //四种配货金额权限
            if (priceGrantList.Contains(Domain.Admin.Contract.PriceGrantType.CanSeePurchasePriceAndSalePrice))
            {
                cols.Add(costPriceCol);
                cols.Add(costAmtCol);
                cols.Add(sale_priceCol);
                cols.Add(sale_amtCol);
            }
            else
            {
                // Without the combined right, each pair is gated on its own. For example, rights
                // {CanSeeDeliveryPrice, CanSeeSalePrice} still yield all four columns, in the same
                // order as the combined right. {CanSeeSalePrice} alone yields only sale_price and
                // sale_amt.
                if (priceGrantList.Contains(Domain.Admin.Contract.PriceGrantType.CanSeeDeliveryPrice))
                {
                    // The cost columns are gated here by the delivery-price right, not by a
                    // purchase-price right.
                    cols.Add(costPriceCol);
                    cols.Add(costAmtCol);
                }
                if (priceGrantList.Contains(Domain.Admin.Contract.PriceGrantType.CanSeeSalePrice))
                {
                    cols.Add(sale_priceCol);
                    cols.Add(sale_amtCol);
                }
            }
        }
    }
}
