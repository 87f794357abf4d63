/*
 * Adds purchase price and sale price columns to a grid's column list according to an operator's
 * price rights. After the base class processes the list for that operator, two column settings are
 * built with this instance's grid flag. Each is appended only if OperGrantService reports the
 * matching right or ALL.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 零售商品数量统计报表显示字段控制
    /// </summary>
    public class RptSalePurGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Copied into the flag of both added columns; the parameterless constructor leaves it
        /// null.
        /// </summary>
        private string gridFlag; // 数据表格的flag
        #region 初始化统计字段表格显示结构
        public RptSalePurGridColumnCtrl()
        { }
        public RptSalePurGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }
        #endregion

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base class handles the list first, so the price columns are appended after
            // whatever it leaves.
            base.DealColumnsWithOperRights(operId, cols);
            // orderIndex 5 and 6 place purchase price just before sale price; both are visible,
            // sortable, printable and right-aligned.
            t_sys_grid_column_setting priceCol = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "price",
                title = "进价",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "price",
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
            t_sys_grid_column_setting salePriceCol = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "sale_price",
                title = "销售价",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                editable = "",
                operId = ""
            };
            OperGrantService grantService = new OperGrantService();
            List<PriceGrantType> grantTypes = grantService.GetPriceRights(operId);
            // ALL adds both columns; otherwise INPUT_PRICE and SALE_PRICE each add their own, and
            // with neither right the list gets no price column.
            if (grantTypes.Contains(PriceGrantType.ALL))
            {
                cols.Add(priceCol);
                cols.Add(salePriceCol);
            }
            else
            {
                if (grantTypes.Contains(PriceGrantType.INPUT_PRICE))
                {
                    cols.Add(priceCol);
                }
                if (grantTypes.Contains(PriceGrantType.SALE_PRICE))
                {
                    cols.Add(salePriceCol);
                }
            }
        }
    }
}
