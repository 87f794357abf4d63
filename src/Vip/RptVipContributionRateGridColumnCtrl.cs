/*
 * Adjusts the grid column list for a VIP contribution report. After the base class processes the
 * columns for the operator, two extra columns are appended: consumption gross profit with the
 * amount formatter and its rate with the percent formatter. They are added only when the operator
 * holds purchase-price or retail-price rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipContributionRateGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Copied into the flag of each added column; the parameterless constructor leaves it null.
        /// </summary>
        private string gridFlag;
        /// <summary>
        /// 构造方法
        /// </summary>
        public RptVipContributionRateGridColumnCtrl() { }

        public RptVipContributionRateGridColumnCtrl(string gridFlag) { this.gridFlag = gridFlag; }
        /// <summary>
        /// 根据操作员权限控制是否显示Grid里的某一列
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first, so it never sees the two columns built below; they are
            // appended after whatever it leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);

            //毛利
            t_sys_grid_column_setting column1 =
                new t_sys_grid_column_setting()
                {
                    flag = gridFlag, //标志
                    field = "sale_profit", //字段名称
                    title = "消费毛利", //标题
                    width = 100, //宽度
                    align = "right", //横向对齐方式
                    halign = "center", //列标题对齐方式
                    formatter = "amount", //输出格式处理
                    editor = "", //列编辑器
                    sortable = "1", //是否排序
                    hidden = "0", //是否隐藏
                    checkbox = "0", //是否复选框
                    isPrint = "1", //是否打印
                    styler = "", //前台处理样式用        
                    orderIndex = 6,   //列顺序标识 
                    operId = ""  //操作员
                };

            //毛利率
            t_sys_grid_column_setting column2 =
                new t_sys_grid_column_setting()
                {
                    flag = gridFlag, //标志
                    field = "profit_rate", //字段名称
                    title = "消费毛利率", //标题
                    width = 100, //宽度
                    align = "right", //横向对齐方式
                    halign = "center", //列标题对齐方式
                    formatter = "percent", //输出格式处理
                    editor = "", //列编辑器
                    sortable = "1", //是否排序
                    hidden = "0", //是否隐藏
                    checkbox = "0", //是否复选框
                    isPrint = "1", //是否打印
                    styler = "", //前台处理样式用        
                    orderIndex = 7,   //列顺序标识 
                    operId = ""  //操作员
                };

            // A new service instance is created on each call to read the operator's price rights.
            OperGrantService operServ = new OperGrantService();
            List<PriceGrantType> priceRights = operServ.GetPriceRights(operId);
            // Either price right is enough. With neither, cols keeps only what the base call left,
            // so the profit columns are not shown. orderIndex 6 and 7 place the two columns among
            // the others.
            if (priceRights.Contains(PriceGrantType.WithPurchasePrice) || priceRights.Contains(PriceGrantType.WithRetailPrice))
            {
                cols.Add(column1);
                cols.Add(column2);
            }
        }
    }
}
