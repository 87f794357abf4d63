/*
 * Adds price-related columns to the TGGrid column list according to the operator's price rights.
 * The override first lets the base class process the list, then builds four new column settings,
 * fetches the operator's rights from OperGrantService, and appends the matching columns to the
 * same list the caller passed in. Nothing is removed or reordered; columns are only appended.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TGGridColumnCtrl : BaseGridColumnCtrl
    {

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs before any price column is appended, so it never sees these
            // four columns.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService os = new OperGrantService();

            // The unit price column is marked editable, while sub_amt below leaves editable empty.
            t_sys_grid_column_setting price = new t_sys_grid_column_setting() {
                flag = "TGGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edInPriceNumber",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            t_sys_grid_column_setting sub_amt = new t_sys_grid_column_setting()
            {
                flag = "TGGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edSubAmtNumber",
                editable = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            // Both retail columns are built with hidden set to "1", so even when rights allow them
            // they are appended as hidden columns.
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting()
            {
                flag = "TGGrid",
                field = "sale_price",
                title = "零售价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            }; 
            
            t_sys_grid_column_setting sale_total = new t_sys_grid_column_setting()
            {
                flag = "TGGrid",
                field = "sale_total",
                title = "零售价金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            // Rights decide which columns are appended: [OpIn] appends price and sub_amt, [OpOut]
            // appends sale_price and sale_total, [OpIn, OpOut] enters both inner branches and
            // appends all four just as OpBoth does, and an empty list appends nothing.
            List<PriceGrantType> op = os.GetPriceRights(operId);
            // OpBoth is checked first, so holding it together with OpIn or OpOut cannot append the
            // same column objects twice.
            if (op.Contains(PriceGrantType.OpBoth))
            {
                cols.Add(price);
                cols.Add(sub_amt);
                cols.Add(sale_price);
                cols.Add(sale_total);
            }
            else 
            {
                if (op.Contains(PriceGrantType.OpIn))
                {
                    cols.Add(price);
                    cols.Add(sub_amt);
                }

                if (op.Contains(PriceGrantType.OpOut))
                {
                    cols.Add(sale_price);
                    cols.Add(sale_total);
                }
            }


        }
    }
}
