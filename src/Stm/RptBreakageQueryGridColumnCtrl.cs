/*
 * Adds price-related columns to the breakage report grids, based on the grid flag given at
 * construction and the operator's price rights. The base class handles the column list first. The
 * flag then sets the orderIndex of the loss-amount column, and six column settings are built, all
 * tagged with the flag. HQ rights add the loss amount plus the flag-dependent cost and sale
 * columns. Without HQ, Branch rights control the cost columns and BranchSale separately controls
 * the sale columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptBreakageQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        private string gridFlag;
        /// <summary>
        /// Leaves gridFlag null; the other constructor is the one that sets the flag used below.
        /// </summary>
        public RptBreakageQueryGridColumnCtrl()
        {            
        }
        public RptBreakageQueryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        public override void DealColumnsWithOperRights(string operId,List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            // Sets the loss-amount column position: 12 for RptBreakageQueryTop and any unlisted
            // flag, 5 for RptBreakageQueryBranchReasonGroup, and 6 for both sum grids.
            int i = 12;
            switch (gridFlag)
            {
                case "RptBreakageQueryTop":
                    i = 12;
                    break;
                case "RptBreakageQueryBranchReasonGroup":
                    i = 5;
                    break;
                case "RptBreakageQuerySum":
                case "RptBreakageQuerySumGroup":
                    i = 6;
                    break;
                default: break;
            }
            OperGrantService os = new OperGrantService();
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting saleAmt = new Entity.t_sys_grid_column_setting() { flag = gridFlag, field = "sub_amt", title = "报损金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex =i ,operId=""};
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting inPrice = new Entity.t_sys_grid_column_setting() { flag = gridFlag, field = "valid_price", title = "单价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting itemClsNo = new Entity.t_sys_grid_column_setting() { flag = gridFlag, field = "item_clsno", title = "类别", width = 90, align = "left", halign = "center", formatter = "", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting itemClsName = new Entity.t_sys_grid_column_setting() { flag = gridFlag, field = "item_clsname", title = "类别名称", width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            // Both sale columns start hidden and unprinted (hidden "1", isPrint "0"), unlike the
            // cost columns.
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting salePrice = new Entity.t_sys_grid_column_setting() { flag = gridFlag, field = "sale_price", title = "零售价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 13, operId = "" };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting saleAmount = new Entity.t_sys_grid_column_setting() { flag = gridFlag, field = "sale_amount", title = "零售金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 14 ,operId=""};
            var rights = os.GetPriceRights(operId);//查看价格权限
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.HQ))
            {
                cols.Add(saleAmt);
                if (gridFlag == "RptBreakageQueryTop") //序时表
                {
                    cols.Add(inPrice);
                    cols.Add(itemClsNo);
                    cols.Add(itemClsName);
                }
                // RptBreakageQuerySumGroup is not in this test, so it never gets the sale columns.
                if (gridFlag.Equals("RptBreakageQueryTop") || gridFlag.Equals("RptBreakageQuerySum"))//序时表和汇总表
                {
                    cols.Add(salePrice);
                    cols.Add(saleAmount);
                }
            }
            else
            {
                if (rights.Contains(Domain.Admin.Contract.PriceGrantType.Branch))//门店能看到进价
                {
                    if (gridFlag == "RptBreakageQueryTop") //序时表
                    {
                        cols.Add(inPrice);
                        cols.Add(itemClsNo);
                        cols.Add(itemClsName);
                    }
                    // The loss amount is added after the Top cost columns here, while in the HQ
                    // branch it comes first; order within cols differs, but orderIndex is the
                    // same.
                    cols.Add(saleAmt);
                }

                // Checked apart from Branch, so an operator with only BranchSale rights on the Top
                // or Sum grid gets the sale columns but no loss amount.
                if (rights.Contains(Domain.Admin.Contract.PriceGrantType.BranchSale) &&
                (gridFlag.Equals("RptBreakageQueryTop") || gridFlag.Equals("RptBreakageQuerySum")))//序时表和汇总表
                {
                    cols.Add(salePrice);
                    cols.Add(saleAmount);
                }
            }
        }
    }
}
