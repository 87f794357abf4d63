/*
 * Supplies a fixed column layout for an item-selection grid through the IGridColumnSpec contract.
 * Spec empties the caller's list and refills it with three column settings: item number, name and
 * size. The caller owns the list and sees the result only through this in-place change, since
 * nothing is returned. No operator or database data is read, so every operator gets the same three
 * columns.
 */
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    using Domain.Admin.Contract;
    using Domain.Admin.Implement;
    using Entity;
    using System.Collections.Generic;

    /// <summary>
    /// 综合商品查询 商品选择列 配置
    /// </summary>
    public class DCReportSelectItemsGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// Replaces whatever the caller put in cols, so any columns built before this call are
        /// lost. All three settings share the same flag, have an empty operId, are visible (hidden
        /// "0") and are printable (isPrint "1").
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            cols.Clear();

            // The item number column is first in the list and has orderIndex 2.
            t_sys_grid_column_setting t_sys_grid_column_setting1 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                //操作员号
                operId = "",
                //栏位名
                field = "item_no",
                //标题
                title = "货号",
                //宽度
                width = 105,
                //对齐方式
                align = "left",
                //表头对齐方式
                halign = "center",
                //格式化函数
                formatter = "",
                //编辑格式
                editor = "",
                //是否可排序
                sortable = "",
                //是否隐藏
                hidden = "0",
                styler = "",
                checkbox = "",
                //是否需要打印
                isPrint = "1",
                //序号
                orderIndex = 2
            };

            // The name column is the widest at 196, against 105 for the number and 75 for the
            // size, for a total width of 376.
            t_sys_grid_column_setting t_sys_grid_column_setting2 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                //操作员号
                operId = "",
                //栏位名
                field = "item_name",
                //标题
                title = "品名",
                //宽度
                width = 196,
                //对齐方式
                align = "left",
                //表头对齐方式
                halign = "center",
                //格式化函数
                formatter = "",
                //编辑格式
                editor = "",
                //是否可排序
                sortable = "",
                //是否隐藏
                hidden = "0",
                styler = "",
                checkbox = "",
                //是否需要打印
                isPrint = "1",
                //序号
                orderIndex = 4
            };

            // Size is last, with orderIndex 5. The values 2, 4 and 5 rise in the same order the
            // columns are added but leave gaps at 1 and 3.
            t_sys_grid_column_setting t_sys_grid_column_setting3 = new Entity.t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                //操作员号
                operId = "",
                //栏位名
                field = "item_size",
                //标题
                title = "规格",
                //宽度
                width = 75,
                //对齐方式
                align = "left",
                //表头对齐方式
                halign = "center",
                //格式化函数
                formatter = "",
                //编辑格式
                editor = "",
                //是否可排序
                sortable = "",
                //是否隐藏
                hidden = "0",
                styler = "",
                checkbox = "",
                //是否需要打印
                isPrint = "1",
                //序号
                orderIndex = 5
            };

            // Adding in this order leaves cols with exactly three entries: item_no at index 0,
            // item_name at 1 and item_size at 2.
            cols.Add(t_sys_grid_column_setting1);
            cols.Add(t_sys_grid_column_setting2);
            cols.Add(t_sys_grid_column_setting3);
        }
    }
}
