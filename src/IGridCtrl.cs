/*
 * Declares contracts for adjusting grid column settings: one filters columns by an operator's
 * rights, one applies display preferences to a column list, and one adapts default, per-sheet and
 * print columns for special customers. Every method returns void and receives the column list
 * itself, so an implementation does its work by changing that list. ColumnDataType classifies a
 * column's data as number, text or date.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
namespace EVMETOR.ESHOP5.Application
{
    #region 字段权限
    public interface IGridColumnCtrl
    {
        /// <summary>
        /// operId selects whose rights apply; cols is the same list the caller keeps using
        /// afterwards.
        /// </summary>
        void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols);
    }
    /// <summary>
    /// 数据格式类型
    /// </summary>
    public enum ColumnDataType
    {
        number = 0,
        text = 1,
        date = 2
    }
    #endregion

    #region 字段偏好配置
    public interface IGridColumnSpec
    {
        void Spec(IList<t_sys_grid_column_setting> cols);
    }

    public interface IGridColumnCtrlExtend
    {
        /// <summary>
        /// 处理默认列到特殊客户
        /// </summary>
        /// <param name="cols"></param>
        /// <param name="gridFlag"></param>
        void DealDefaultColumns2SpecialCustomer(List<t_sys_grid_column_setting> cols, string gridFlag);
        void DealDefaultPrintColumns2SpecialCustomer(List<PrintGridColumnDTO> retCols, string page_id);
        void DealColumns2SpecialCustomer(List<t_sys_grid_column_setting> retCols, string gridFlag, string sheetType, string operId);
        void DealPrintColumns2SpecialCustomer(List<PrintGridColumnDTO> retCols, string page_id);

    }
    #endregion
}
