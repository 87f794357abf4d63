/*
 * Appends price-related columns for the RptSaleClsRateDTO amount and share fields to a grid column
 * list, based on the operator's price rights. DealColumnsWithOperRights first lets the base class
 * process the list. It then builds eight column definitions, each an amount or a share for retail,
 * wholesale, sales total or gross profit, and each takes the flag of the first existing column.
 * The rights returned by OperGrantService.GetPriceRights decide which definitions are appended:
 * the combined right adds all eight, and otherwise each separate right adds its own columns. The
 * list passed in is changed in place.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleMaxClsRateGridColumnCtrl : BaseGridColumnCtrl
    {
        private string gridFlag;

        public RptSaleMaxClsRateGridColumnCtrl()
        {

        }

        /// <summary>
        /// Stores the grid flag given by the caller. The parameterless constructor leaves it null.
        /// </summary>
        public RptSaleMaxClsRateGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        /// <summary>
        /// cols must already hold at least one column, because every new column copies
        /// cols[0].flag. An empty list makes the first definition throw an index exception.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base processing runs before the price columns are added, so it only sees the
            // columns that were already in the list.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService operSrv = new OperGrantService();
            //获取自定义列设置
            var priceCol = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "pos",
                title = "零售金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                editable = "",
                operId = ""
            };
            // Each share column uses the "percent" formatter and has the orderIndex right after
            // its amount column, e.g. pos is 4 and rate_pos is 5.
            var priceRateCol = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "rate_pos",
                title = "零售占比",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                editable = "",
                operId = ""
            };
            var costCol = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "so",
                title = "批发金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                editable = "",
                operId = ""
            };
            // This is 110 wide, unlike the 100 of the other columns, to fit the longer title.
            var operProfitCol = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "rate_so",
                title = "批发销售占比",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                editable = "",
                operId = ""
            };
            var orgCostCol = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "totalall",
                title = "销售金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                editable = "",
                operId = ""
            };

            var orgCostRateCol = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "rate_all",
                title = "销售占比",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                editable = "",
                operId = ""
            };
            var marginCol = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "profit",
                title = "毛利",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                editable = "",
                operId = ""
            };
            // Unlike the other seven definitions, sortable and checkbox are empty strings here
            // rather than "1" and "0".
            var marginRateCol = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "rate_profit",
                title = "毛利占比",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                editable = "",
                operId = ""
            };
            //价格权限
            var priceGrantList = operSrv.GetPriceRights(operId);
            // The combined right adds all eight columns in one step. The else branch means no
            // column object is added twice, even if the separate rights are also granted.
            if (priceGrantList.Contains(PriceGrantType.售价_进价_毛利))
            {
                cols.Add(priceCol);
                cols.Add(priceRateCol);
                cols.Add(costCol);
                cols.Add(operProfitCol);
                cols.Add(orgCostCol);
                cols.Add(orgCostRateCol);
                cols.Add(marginCol);
                cols.Add(marginRateCol);
            }
            else
            {
                //售价
                if (priceGrantList.Contains(PriceGrantType.售价))
                {
                    // The separate rights are checked independently and add up. For example, 售价
                    // together with 毛利 yields pos, rate_pos, totalall, rate_all, profit and
                    // rate_profit, six columns. With none of the four rights, no price column is
                    // added.
                    cols.Add(priceCol);
                    cols.Add(priceRateCol);
                    cols.Add(orgCostCol);
                    cols.Add(orgCostRateCol);
                }
                //进价
                if (priceGrantList.Contains(PriceGrantType.进价))
                {
                    // The wholesale amount and share columns depend on the 进价 right.
                    cols.Add(costCol);
                    cols.Add(operProfitCol);
                }
                //毛利
                if (priceGrantList.Contains(PriceGrantType.毛利))
                {
                    cols.Add(marginCol);
                    cols.Add(marginRateCol);
                }
            }
        }
    }
    }
