/*
 * Adjusts report grid columns for an operator. The base class handles the column list first. The
 * operator record is then read, and a branch number is chosen: "0000" for operator "1001",
 * otherwise the operator's own branch_no. It then builds nine t_sys_grid_column_setting objects,
 * one per report field, each with a title, width and orderIndex from 0 to 8. All are tagged with
 * flag "RptItemNoSupcust" and a blank operId.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;

using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptItemNoBusinessGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            BranchService svcBranch = new BranchService();
            var svcOper = new OperService();
            // The operator entity is read for branch_no only when operId is not "1001".
            var entityOper = svcOper.GetOperator(operId);
            // For example, operId "1001" gives "0000", and any other id gives that operator's
            // branch_no.
            var strNo = operId == "1001" ? "0000" : entityOper.branch_no;

            // Every setting below has the same shape: left-aligned cells, a centered header,
            // hidden "0", isPrint "1", and empty formatter, editor, sortable, checkbox and styler
            // strings. Only field, title, width and orderIndex vary, and each field matches a
            // property of RptItemNoBusinessDTO.
            t_sys_grid_column_setting supcust_no = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
                field = "supcust_no",
                title = "编码",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            // orderIndex rises by one per column, from 0 for supcust_no to 8 for check_out_date.
            t_sys_grid_column_setting sup_name = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
                field = "sup_name",
                title = "主供应商",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 1,
                operId = ""
            };
            // sub_no uses the 120 width shared by most columns. supcust_no and oper_name use 80,
            // and sale_way uses 90.
            t_sys_grid_column_setting sub_no = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
                field = "sub_no",
                title = "助记码",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 2,
                operId = ""
            };
            // po_cycle is a number but keeps the same left alignment as the text columns.
            t_sys_grid_column_setting po_cycle = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
                field = "po_cycle",
                title = "送货周期(天)",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            // sale_way shows the text label that the report query computes with its CASE, not the
            // letter code.
            t_sys_grid_column_setting sale_way = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
                field = "sale_way",
                title = "经营方式",
                width = 90,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            // oper_name comes from the query's subquery against t_sys_operator, so it is null when
            // no operator row matches.
            t_sys_grid_column_setting oper_name = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
                field = "oper_name",
                title = "业务员",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            // check_out_flag likewise shows the query's label for codes 0–3 rather than the raw
            // number.
            t_sys_grid_column_setting check_out_flag = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
                field = "check_out_flag",
                title = "结算方式",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",  
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            // check_out_day and check_out_date are the two nullable settlement numbers of the row
            // DTO.
            t_sys_grid_column_setting check_out_day = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
                field = "check_out_day",
                title = "结账周期",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            // This is the last column. A column added after it would take orderIndex 9 to keep the
            // sequence unbroken.
            t_sys_grid_column_setting check_out_date = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
                field = "check_out_date",
                title = "月结账周期",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
        }
    }
}
