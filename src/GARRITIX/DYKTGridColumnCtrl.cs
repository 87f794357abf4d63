/*
 * Decides which extra columns the DYKTGrid shows for a given operator. After the base class
 * handles the list, the method builds fixed column definitions and appends a subset of them to the
 * caller's list in place, according to three independent checks: the operator's price rights,
 * company-level stock and quantity display settings, and whether suppliers are visible for the
 * operator's branch. Columns are appended in the order price, stock, supplier and then dyqty, and
 * this order can differ from their orderIndex values.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Column controller for the DYKTGrid; it only appends to the list it receives and returns
    /// nothing.
    /// </summary>
    public class DYKTGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so any columns it puts in cols come before the ones
            // appended below.
            base.DealColumnsWithOperRights(operId, cols);
            // New service instances are created on each call and are used only within this method.
            DYSetting sysSetServ = new DYSetting();
            OperGrantService opergrantServ = new OperGrantService();
            BranchService branchServ = new BranchService();
            OperService operApp = new OperService();
            //获得操作员信息
            t_sys_operator oper = operApp.GetOperator(operId);
            // Operator "1001" is mapped to branch "0000" without reading its record; for any other
            // operator, oper.branch_no is read, so GetOperator must return a record.
            string branchno = (operId == "1001") ? "0000" : oper.branch_no;

            //列名，列显示方式
            t_sys_grid_column_setting colPrice = new t_sys_grid_column_setting()
            {
                flag = "DYKTGrid",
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
            // Unlike colPrice, no editable flag is set here, even though an editor is named.
            t_sys_grid_column_setting colSubAmt = new t_sys_grid_column_setting()
            {
                flag = "DYKTGrid",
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
                operId = ""
            };
            // Sale price and sale amount use the "span" editor and no editable flag, at orderIndex
            // 11 and 12.
            t_sys_grid_column_setting colSalePrice = new t_sys_grid_column_setting()
            {
                flag = "DYKTGrid",
                field = "sale_price",
                title = "售价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "span",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            t_sys_grid_column_setting colSaleTotal = new t_sys_grid_column_setting()
            {
                flag = "DYKTGrid",
                field = "sale_total",
                title = "售价金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "span",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            // orderIndex 14 skips 13, and in the price branches this column is appended between
            // price (9) and sub_amt (10).
            t_sys_grid_column_setting colTaxAmt = new t_sys_grid_column_setting()
            {
                flag = "DYKTGrid",
                field = "tax_amt",
                title = "税额",
                width = 67,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };

            // Supplier code and name are sortable but start hidden and are excluded from printing
            // (isPrint "0").
            t_sys_grid_column_setting colMainSupCust = new t_sys_grid_column_setting()
            {
                flag = "DYKTGrid",
                field = "main_supcust",
                title = "供应商编码",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = 20,
                operId = ""
            };
            //新增供应商名称
            t_sys_grid_column_setting colMainSupCustName = new t_sys_grid_column_setting()
            {
                flag = "DYKTGrid",
                field = "main_supcustname",
                title = "供应商名称",
                width = 180,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = 21,
                operId = ""
            };

            // The three stock-quantity columns start hidden even when added, use the "qty"
            // formatter and stay printable.
            t_sys_grid_column_setting colMyStock = new t_sys_grid_column_setting()
            {
                flag = "DYKTGrid",
                field = "my_stock",
                title = "当前库存",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = ""
            };
            t_sys_grid_column_setting colOtherStock = new t_sys_grid_column_setting()
            {
                flag = "DYKTGrid",
                field = "other_stock",
                title = "目标库存",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = ""
            };
            t_sys_grid_column_setting colDYqty = new t_sys_grid_column_setting()
            {
                flag = "DYKTGrid",
                field = "dyqty",
                title = "可订货数量",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 24,
                operId = ""
            };


            //========按权限处理列显示============
            List<PriceGrantType> grantType = opergrantServ.GetPriceRights(operId);

            //看所有的进出货价
            if (grantType.Contains(PriceGrantType.AllPrice))
            {
                // The branches are checked in precedence order: an operator holding InPrice and
                // SalePrice but not AllPrice matches the InPrice branch first and gets only price,
                // tax_amt and sub_amt. An operator with none of the three rights gets no price
                // columns.
                cols.Add(colPrice);
                cols.Add(colTaxAmt);
                cols.Add(colSubAmt);
                cols.Add(colSalePrice);
                cols.Add(colSaleTotal);
            }
            else if (grantType.Contains(PriceGrantType.InPrice))//只能看到进价
            {
                cols.Add(colPrice);
                cols.Add(colTaxAmt);
                cols.Add(colSubAmt);
            }
            else if (grantType.Contains(PriceGrantType.SalePrice))//只能看到售价
            {
                // Reached only without AllPrice and InPrice, so only the sale-side columns are
                // shown.
                cols.Add(colSalePrice);//售价
                cols.Add(colSaleTotal);//售价金额
            }

            //===========按公司设置处理列显示============
            if (sysSetServ.CurStockDisplay())
            {
                //成品显示当前库存
                cols.Add(colMyStock);
            }
            // The stock checks do not depend on price rights, so a user with no price rights can
            // still get stock columns.
            if (sysSetServ.TargetStockDisplay())
            {
                //调拨显示出货方库存（目标库存）
                cols.Add(colOtherStock);
            }
            // For branch "0000", the || short-circuits and GetIsSupVisible is not called;
            // otherwise the branch flag must equal the string "1". Code and name are always added
            // together.
            if (branchno == "0000" || branchServ.GetIsSupVisible(branchno) == "1")    //商品信息列表主供应商
            {
                cols.Add(colMainSupCust);
                cols.Add(colMainSupCustName);
            }
            // The dyqty column is appended last and depends only on the company DYqty setting.
            if (sysSetServ.DYqty())
            {
                cols.Add(colDYqty);
            }
        }
    }
}
