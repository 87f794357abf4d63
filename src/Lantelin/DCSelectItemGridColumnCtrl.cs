/*
 * Adjusts an item-selection grid's columns for one operator through IGridColumnCtrl. The method
 * inserts a store day-clean column and an item-type column into the caller's existing list. It
 * then appends a stock column only when the operator has stock rights, which it asks a new
 * OperGrantService about on each call. The list is changed in place, so the caller must pass its
 * already built column list, and that list needs at least four entries for the inserts to succeed.
 */
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    using Entity;
    using System.Collections.Generic;
    using EVMETOR.ESHOP5.Application.Core;

    public class DCSelectItemGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var operGrantService = new Domain.Admin.Implement.OperGrantService();
            var PriceRightses = operGrantService.GetPriceRights(operId);

            t_sys_grid_column_setting t_sys_grid_column_setting = new t_sys_grid_column_setting
            {
                flag = "SelectItemGrid",
                //操作员号
                operId = "",
                //栏位名
                field = "day_clean_text",
                //标题
                title = "门店日清",
                //宽度
                width = 80,
                //对齐方式
                align = "right",
                //表头对齐方式
                halign = "center",
                //格式化函数
                formatter = "",
                //编辑格式
                editor = "",
                //是否可排序
                sortable = "1",
                //是否隐藏
                hidden = "0",
                styler = "",
                checkbox = "",
                //是否需要打印
                isPrint = "1",
                //序号
                orderIndex = 3
            };

        

            // Index 4 places this column fifth. List.Insert throws ArgumentOutOfRangeException if
            // cols holds fewer than four entries, and four entries is allowed because the item is
            // then appended at the end.
            cols.Insert(4, t_sys_grid_column_setting);

            var PriceRightsesEx = operGrantService.GetPriceRights(operId);

            t_sys_grid_column_setting t_sys_grid_column_settingEx = new t_sys_grid_column_setting
            {
                flag = "SelectItemGrid",
                //操作员号
                operId = "",
                //栏位名
                field = "combine_sta_name",
                //标题
                title = "商品类型",
                //宽度
                width = 80,
                //对齐方式
                align = "right",
                //表头对齐方式
                halign = "center",
                //格式化函数
                formatter = "",
                //编辑格式
                editor = "",
                //是否可排序
                sortable = "1",
                //是否隐藏
                hidden = "0",
                styler = "",
                checkbox = "",
                //是否需要打印
                isPrint = "1",
                //序号
                orderIndex = 3
            };



            // Inserting at the same index pushes day_clean_text from index 4 to index 5, so
            // combine_sta_name ends up before it. Both settings carry orderIndex 3, so only their
            // list position tells them apart here.
            cols.Insert(4, t_sys_grid_column_settingEx);

            t_sys_grid_column_setting t_sys_grid_column_setting3 = new Entity.t_sys_grid_column_setting
            {
                flag = "SelectItemGrid",
                //操作员号
                operId = "",
                //栏位名
                field = "stock_qty",
                //标题
                title = "库存",
                //宽度
                width = 60,
                //对齐方式
                align = "right",
                //表头对齐方式
                halign = "center",
                //格式化函数
                formatter = "qty",
                //编辑格式
                editor = "",
                //是否可排序
                sortable = "1",
                //是否隐藏
                hidden = "0",
                styler = "",
                checkbox = "",
                //是否需要打印
                isPrint = "1",
                //序号
                orderIndex = 4
            };
            // The stock column goes after every column already in the list, including any added by
            // the caller. An operator without stock rights gets no stock column at all.
            bool hasStockRight = operGrantService.HasStockRight(operId);
            if (hasStockRight)
                cols.Add(t_sys_grid_column_setting3);  
        }
    }
}
