/*
 * Adds a "price" column to the transfer-order grid's column settings, but only for operators whose
 * price rights allow it. The base class handles the shared rights first; then the operator's price
 * grants decide whether the column is appended to the caller's list.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class YDGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs first so the base rights handling is applied to the list before the price
            // column is appended.
            base.DealColumnsWithOperRights(operId, cols);
         
            YDSetting ydSetting = new YDSetting();
            OperGrantService opergrantService = new OperGrantService();
            BranchService branchService = new BranchService();
            OperService operService = new OperService();
            t_sys_operator opert = operService.GetOperator(operId);
            // Operator "1001" uses branch "0000"; everyone else uses their own branch_no.
            var branchNo = operId == "1001" ? "0000" : opert.branch_no;
            

            // Editable and printable, placed at orderIndex 9, with an empty operId.
            t_sys_grid_column_setting priceColumn = new t_sys_grid_column_setting()
            {
                flag = "YDGrid",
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
                orderIndex = 9,
                operId = ""
            };

            List<PriceGrantType> grantTypeList = opergrantService.GetPriceRights(operId);

            // Either ccPrice or ccWithOutRate adds the same column; with neither, the grid gets no
            // price column.
            if (grantTypeList.Contains(PriceGrantType.ccPrice))
            {
                cols.Add(priceColumn);
            }
            else if (grantTypeList.Contains(PriceGrantType.ccWithOutRate))
            {
                cols.Add(priceColumn);
            }
        }
    }
}
