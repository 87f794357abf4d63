/*
 * Adds the baby birthday and due-date columns to the member sales summary grid when the system
 * trade version is "2", after the base class has processed the column list. The columns go into
 * the list passed in.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleQueryVipSumGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Leaves gridFlag null, so both added columns carry a null flag.
        /// </summary>
        public RptVipSaleQueryVipSumGridColumnCtrl() { }


        /// <summary>
        /// Grid identifier written into the flag of each added column.
        /// </summary>
        private string gridFlag;

        public RptVipSaleQueryVipSumGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base processing runs before any columns are appended.
            base.DealColumnsWithOperRights(operId, cols);

            //列顺序 自定义
            int orderIndexCostAmt = 15;
            // Despite their names, these two values place the birthday column at position 15 and
            // the due-date column at 16.
            int orderIndexAvgAmt = 16;

            //交易版本
            var sysSettingService = new Domain.Admin.Implement.SysSettingService();
            string tradeVersion = sysSettingService.GetSystemValByVarId("TradeVersions");

            //宝宝生日
            t_sys_grid_column_setting col_baby_birthday = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "baby_birthday",
                title = "宝宝生日",
                width = 100,
                align = "center",
                halign = "center",
                formatter = "date",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = orderIndexCostAmt,
                operId = ""
            };

            //预产期
            t_sys_grid_column_setting col_pre_birthdate = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "pre_birthdate",
                title = "预产期",
                width = 100,
                align = "center",
                halign = "center",
                formatter = "date",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = orderIndexAvgAmt,
                operId = ""
            };


            // Any trade version other than "2" adds no columns.
            if (tradeVersion == "2")
            {
                cols.Add(col_baby_birthday);
                cols.Add(col_pre_birthdate);
            }

        }


    }


    
}
