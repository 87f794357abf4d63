/*
 * Adds price columns to the wholesale sheet detail grid ("SSGrid") according to the operator's
 * price rights. The base class's column handling runs first, then up to eight price columns are
 * appended to the caller's list. The columns are built fresh on each call and added only when the
 * rights returned by OperGrantService allow them. With the Single right every price column is
 * added; otherwise the Purchase, Sale and EditSalePrice rights each add their own group.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发的单据明细表格的列控制逻辑，因为不同客户的批发单据中显示的栏位不一样，所以独立出这部分的逻辑
    /// </summary>
    class USGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 区分"SSGrid","SSQueryGrid",不同的场景下的按权限的栏位信息不一样
        /// 对部分栏位的追加处理
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs the base column handling before any price column is appended, so these
            // additions come on top of whatever the base leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);
            // Supplies the price rights that decide which of the columns below reach the grid.
            OperGrantService ogs = new OperGrantService();
            #region 可有可无的栏位准备 参考会员价,原价,原价金额，单价，金额，零售价，零售金额，箱价
            //设置指定栏位
            var vipPrice = new t_sys_grid_column_setting()
            {
                flag = "SSGrid",
                field = "vip_price",
                title = "参考会员价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = "",
            };
            var orgiPrice = new t_sys_grid_column_setting()
            {
                flag = "SSGrid",
                field = "orgi_price",
                title = "原价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = "",
            };
            var orgiAmt = new t_sys_grid_column_setting()
            {
                flag = "SSGrid",
                field = "orgi_amt",
                title = "原价金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = "",
            };
            // Unit price is the only column here that sets editable to "1", and it has its own
            // editor rather than the shared edNumberFormatSpan.
            var validPrice = new t_sys_grid_column_setting()
            {
                flag = "SSGrid",
                field = "valid_price",
                title = "单价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edValPriceNumber",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = "",
            };
            var subAmt = new t_sys_grid_column_setting()
            {
                flag = "SSGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = "",
            };
            var salePrice = new t_sys_grid_column_setting()
            {
                flag = "SSGrid",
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
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = "",
            };
            var saleAmt = new t_sys_grid_column_setting()
            {
                flag = "SSGrid",
                field = "sale_amt",
                title = "零售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = "",
            };
            var comPrice = new t_sys_grid_column_setting()
            {
                flag = "SSGrid",
                field = "com_price",
                title = "箱价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 40,
                operId = "",
            };
            #endregion

            // Each right is tested with Contains, so an operator with no price rights gets no
            // price columns at all.
            var priceRights = ogs.GetPriceRights(operId);
            // Single short-circuits the other checks and adds all eight columns, whatever else the
            // rights contain.
            if (priceRights.Contains(PriceGrantType.Single))
            {
                cols.Add(orgiPrice);
                cols.Add(orgiAmt);
                cols.Add(validPrice);
                cols.Add(subAmt);
                cols.Add(salePrice);
                cols.Add(saleAmt);

                // The reference member price is the one column added with hidden set to "1"; the
                // others are added with hidden "0".
                cols.Add(vipPrice);
                cols.Add(comPrice);
            }
            else
            {
                // The three checks below are independent ifs rather than else-ifs, so rights can
                // combine. Each column belongs to only one group, so none is added twice. For
                // example, rights {Purchase, EditSalePrice} add original price, original amount,
                // unit price, amount, box price and the member price, and leave out retail price
                // and retail amount.
                if (priceRights.Contains(PriceGrantType.Purchase))
                {
                    cols.Add(orgiPrice);
                    cols.Add(orgiAmt);
                    cols.Add(validPrice);
                    cols.Add(subAmt);

                    cols.Add(comPrice);


                }
                // The retail price and retail amount columns depend only on the Sale right,
                // separate from the purchase-side columns above.
                if (priceRights.Contains(PriceGrantType.Sale))
                {
                    cols.Add(salePrice);
                    cols.Add(saleAmt);
                }
                // The reference member price column is gated by EditSalePrice, not by Sale.
                if (priceRights.Contains(PriceGrantType.EditSalePrice))
                {
                    cols.Add(vipPrice);
                }
            }
        }
    }
}
