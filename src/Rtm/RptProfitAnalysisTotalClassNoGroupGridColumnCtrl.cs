/*
 * Applies the class profit column rules to the grid flagged RptProfitAnalysisTotalClassNoGroup.
 * The base handling runs first. Then six freshly built column definitions are filtered by the
 * operator's price rights, and two system settings gate the tax and stock amount columns. Compared
 * with RptProfitAnalysisTotalClassGridColumnCtrl, only the flag text and the sortable value of
 * so_amt and avg_cost_amt differ. The two files therefore need matching edits to keep their grids
 * alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 类别利润分析（不分机构汇总）-列显示处理
    /// </summary>
    public class RptProfitAnalysisTotalClassNoGroupGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 按操作员权限处理列权限集合
        /// </summary>
        /// <param name="operId">操作员Id</param>
        /// <param name="cols">列权限集合</param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Called first so that the base result comes before the appended columns.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService opvSrv = new OperGrantService();
            // so_amt is sortable here, as is every fixed column in this file; only the stock
            // column leaves sortable empty.
            t_sys_grid_column_setting tcolSaleAmt = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassNoGroup",
                field = "so_amt",
                title = "销售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            t_sys_grid_column_setting tcolDecTaxSaleAmt = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassNoGroup",
                field = "not_tax_inPrice",
                title = "不含税销售金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // sale_tax holds a rate, so it takes the rate formatter while the amounts beside it
            // take amount.
            t_sys_grid_column_setting tcolSaleTax = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassNoGroup",
                field = "sale_tax",
                title = "税率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "rate",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = "",
            };
            t_sys_grid_column_setting tcolSaleTaxAmt = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassNoGroup",
                field = "sale_tax_amt",
                title = "税额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = "",
            };
            t_sys_grid_column_setting tcolCostAmt = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassNoGroup",
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = "",
            };
            t_sys_grid_column_setting tcolProfitAmt = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassNoGroup",
                field = "avg_profit_amt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = "",
            };
            // Rights are fetched once per call. If the operator holds none of the three rights,
            // cols stays as the base left it.
            List<PriceGrantType> priceRights = opvSrv.GetPriceRights(operId);
            ISysSettingService _sysSettingSrv = new SysSettingService();
            // The gross_profit_sale setting switches the three tax columns as a group on both
            // sales-side paths.
            bool showTax = _sysSettingSrv.ShowSysVarId("gross_profit_sale");//税扣销售收入类别出现
            // The rptprofit_stockamt value must equal "1" for the stock column to appear, and then
            // only on the SaleRight path.
            bool isShowStockAmt = _sysSettingSrv.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1";
            if (priceRights.Contains(PriceGrantType.SaleRight))
            {
                cols.Add(tcolSaleAmt);
                cols.Add(tcolCostAmt);
                cols.Add(tcolProfitAmt);
                if (isShowStockAmt)
                {
                    // The flag comes from cols[0], which is this report's flag when the incoming
                    // list was empty, since so_amt was added just above. Its orderIndex of 18 is
                    // higher than any other index here.
                    t_sys_grid_column_setting tcolStockAmt = new t_sys_grid_column_setting()
                    {
                        flag = cols[0].flag,
                        field = "stock_amt",
                        title = "库存金额",
                        width = 79,
                        align = "right",
                        halign = "center",
                        formatter = "amount",
                        editor = "",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 18,
                        operId = ""
                    };
                    cols.Add(tcolStockAmt);
                }
                if (showTax)
                {
                    cols.Add(tcolDecTaxSaleAmt);
                    cols.Add(tcolSaleTax);
                    cols.Add(tcolSaleTaxAmt);
                }
            }
            else
            {
                // PurPriceRight alone gives so_amt and, with tax display on, the tax trio: four
                // columns in all.
                if (priceRights.Contains(PriceGrantType.PurPriceRight))
                {
                    cols.Add(tcolSaleAmt);
                    if (showTax)
                    {
                        cols.Add(tcolDecTaxSaleAmt);
                        cols.Add(tcolSaleTax);
                        cols.Add(tcolSaleTaxAmt);
                    }
                }
                // CostRight alone gives avg_cost_amt and avg_profit_amt. Both rights together
                // yield the SaleRight set without the stock column, in a different order.
                if (priceRights.Contains(PriceGrantType.CostRight))
                {
                    cols.Add(tcolCostAmt);
                    cols.Add(tcolProfitAmt);
                }
            }
        }
    }
}
