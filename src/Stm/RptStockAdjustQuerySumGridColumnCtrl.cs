/*
 * Extends the stock-adjustment summary grid's column list with the outbound, inbound and summary
 * amount columns, but only for operators who hold a price right. The base class processes the list
 * first. Three column settings are then built, and all three are appended when the operator's
 * price rights contain ENABLE_GRANT or ENABLE_GRANT_ONLY_COST. Otherwise this method adds nothing
 * to the caller's list.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 门店商品盘点查询 列控制
    /// </summary>
    public class RptStockAdjustQuerySumGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols in place. The caller's list is the result, and nothing is returned.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before the amount columns are built, so the base handling never sees these
            // three columns, and they are appended after whatever the base left in the list.
            base.DealColumnsWithOperRights(operId, cols);

            // Created per call, only to read the operator's price rights below.
            IOperGrantService opServ = new OperGrantService();

            // field must equal the DTO property Csub_amt, or the column shows no data. The amount
            // formatter and right alignment apply to money values.
            t_sys_grid_column_setting colcost = new t_sys_grid_column_setting()
            {
                flag = "RptStockAdjustQuerySum",
                field = "Csub_amt",
                title = "出库金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            // Bound to Rsub_amt, the inbound amount, at orderIndex 8.
            t_sys_grid_column_setting colRcost = new t_sys_grid_column_setting()
            {
                flag = "RptStockAdjustQuerySum",
                field = "Rsub_amt",
                title = "入库金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            // Bound to sub_amt, the combined amount, at orderIndex 10.
            t_sys_grid_column_setting colAcost = new t_sys_grid_column_setting()
            {
                flag = "RptStockAdjustQuerySum",
                field = "sub_amt",
                title = "汇总金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            var v_priGrantlist = opServ.GetPriceRights(operId);
            // Full price right: all three amount columns are shown.
            if (v_priGrantlist.Contains(PriceGrantType.ENABLE_GRANT))
            {
                cols.Add(colcost);

                cols.Add(colRcost);

                cols.Add(colAcost);
            }
            else if (v_priGrantlist.Contains(PriceGrantType.ENABLE_GRANT_ONLY_COST))
            {
                // A cost-only right gets exactly the same three columns as the full right. Any
                // other set of rights, including an empty one, leaves the amount columns out.
                cols.Add(colcost);

                cols.Add(colRcost);

                cols.Add(colAcost);
            }
        }
    }
}
