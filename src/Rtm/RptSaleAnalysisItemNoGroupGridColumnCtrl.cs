/*
 * Adjusts the column list of the RptSaleAnalysisItemNoGroup grid for one operator, changing the
 * caller's cols list in place. It removes the supplier name column when OperGrantService reports
 * no supplier grant. It appends seven amount and price columns only when the operator holds the
 * purchase-price or the retail-price right. The field names of the appended columns equal the
 * aliases of the query in RptSaleAnalysisItemNoGroupAppService, so renaming one side breaks the
 * other.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析报表-按商品（不分组）
    /// </summary>
    public class RptSaleAnalysisItemNoGroupGridColumnCtrl : IGridColumnCtrl
    {
        /* 最后一个订制的表格列不能为styler="text-algin-right" ,各不影响*/
        /// <summary>
        /// 类中列的权限处理
        /// </summary>
        /// <param name="operId">操作员</param>
        /// <param name="cols">列集合</param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // All seven column definitions are built before any rights are checked. They share the
            // flag, right alignment, centred header, amount formatter, and the sortable, visible
            // and printable settings. They differ only in field, title, width and orderIndex. This
            // one shows the grouped g.sale_price as sale_branch_price at orderIndex 17.
            t_sys_grid_column_setting t001 = new t_sys_grid_column_setting
                                                 {
                                                     flag = "RptSaleAnalysisItemNoGroup",
                                                     field = "sale_branch_price",
                                                     title = "当前零售价",
                                                     width = 80,
                                                     align = "right",
                                                     halign = "center",
                                                     formatter = "amount",
                                                     editor = "",
                                                     sortable = "1",
                                                     hidden = "0",
                                                     checkbox = "0",
                                                     isPrint = "1",
                                                     styler = "",
                                                     orderIndex = 17,
                                                     operId = ""
                                                 };
            // orderIndex 22 here, then 24, 26, 28, 30 and 31 for the next columns. The order of
            // the cols.Add calls below does not follow this sequence.
            t_sys_grid_column_setting t002 = new t_sys_grid_column_setting
                                                 {
                                                     flag = "RptSaleAnalysisItemNoGroup",
                                                     field = "sale_amt",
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
                                                     orderIndex = 22,
                                                     operId = ""
                                                 };
            // ret_amt is the summed return amount from the daily sales rows.
            t_sys_grid_column_setting t003 = new t_sys_grid_column_setting
                                                 {
                                                     flag = "RptSaleAnalysisItemNoGroup",
                                                     field = "ret_amt",
                                                     title = "退货金额",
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
                                                     orderIndex = 24,
                                                     operId = ""
                                                 };
            // giv_amt is the summed gift amount. It is shown on its own and is not part of
            // sum_amt.
            t_sys_grid_column_setting t004 = new t_sys_grid_column_setting
                                                 {
                                                     flag = "RptSaleAnalysisItemNoGroup",
                                                     field = "giv_amt",
                                                     title = "赠送金额",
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
                                                     orderIndex = 26,
                                                     operId = ""
                                                 };
            // sum_amt is the net sale_amt − ret_amt from the query, so gifts are excluded.
            t_sys_grid_column_setting t005 = new t_sys_grid_column_setting
                                                 {
                                                     flag = "RptSaleAnalysisItemNoGroup",
                                                     field = "sum_amt",
                                                     title = "金额小计",
                                                     width = 80,
                                                     align = "right",
                                                     halign = "center",
                                                     formatter = "amount",
                                                     editor = "",
                                                     sortable = "1",
                                                     hidden = "0",
                                                     checkbox = "0",
                                                     isPrint = "1",
                                                     styler = "",
                                                     orderIndex = 28,
                                                     operId = ""
                                                 };
             // not_tax_amt and tax_amt split the net amount by the item's sale_tax, so together
             // they equal sum_amt apart from rounding.
             t_sys_grid_column_setting t006 = new t_sys_grid_column_setting
                                                 {
                                                     flag = "RptSaleAnalysisItemNoGroup",
                                                     field = "not_tax_amt",//不含税金额
                                                     title = "不含税金额",
                                                     width = 80,
                                                     align = "right",
                                                     halign = "center",
                                                     formatter = "amount",
                                                     editor = "",
                                                     sortable = "1",
                                                     hidden = "0",
                                                     checkbox = "0",
                                                     isPrint = "1",
                                                     styler = "",
                                                     orderIndex = 30,
                                                     operId = ""
                                                 };
             // This is the last of the seven columns. Every styler here is empty, which keeps this
             // last column within the rule noted above the method.
             t_sys_grid_column_setting t007 = new t_sys_grid_column_setting
                                                 {
                                                     flag = "RptSaleAnalysisItemNoGroup",
                                                     field = "tax_amt",
                                                     title = "税额",
                                                     width = 80,
                                                     align = "right",
                                                     halign = "center",
                                                     formatter = "amount",
                                                     editor = "",
                                                     sortable = "1",
                                                     hidden = "0",
                                                     checkbox = "0",
                                                     isPrint = "1",
                                                     styler = "",
                                                     orderIndex = 31,
                                                     operId = ""
                                                 };

            // One grant service instance serves both the supplier check and the price-rights
            // lookup.
            OperGrantService ser = new OperGrantService();
            #region 供应商隐身的控制,20160111
            // When the operator has no supplier grant, the sup_name column is taken out. The loop
            // keeps the last column with that field. If there is none, t008 stays a new object
            // that is not in cols, and Remove leaves the list unchanged.
            if (!ser.SupGrantFlag(operId))
            {
                t_sys_grid_column_setting t008 = new t_sys_grid_column_setting();
                foreach (var item in cols)
                {
                    if (item.field == "sup_name")
                    {
                        t008 = item;
                    }
                }
                cols.Remove(t008);
            }
            #endregion
            // PurchasePrice is tested first and RetailPrice second, and either one appends the
            // same seven columns in the same order. An operator with neither right sees none of
            // these amount columns.
            List<PriceGrantType> priceGrantType = ser.GetPriceRights(operId);
            if (priceGrantType.Contains(PriceGrantType.PurchasePrice))
            {
                // Columns are appended after whatever cols already holds, in the order t002 to
                // t005, then t001, t006, t007.
                cols.Add(t002);
                cols.Add(t003);
                cols.Add(t004);
                cols.Add(t005);
                cols.Add(t001);
                cols.Add(t006);
                cols.Add(t007);
            }
            else if (priceGrantType.Contains(PriceGrantType.RetailPrice))
            {
                cols.Add(t002);
                cols.Add(t003);
                cols.Add(t004);
                cols.Add(t005);
                cols.Add(t001);
                cols.Add(t006);
                cols.Add(t007);
            }
        }
    }
}
