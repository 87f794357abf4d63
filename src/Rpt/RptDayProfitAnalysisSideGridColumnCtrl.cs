/*
 * Fits the column list of the grid flagged RptDayProfitAnalysisSide to what the operator may see
 * of prices. After the base class has handled the list, DealColumnsWithOperRights builds four
 * amount columns and checks the operator's price rights through the grant service set up in the
 * constructor. It then either appends columns to the caller's list or takes kb_sale_amt out of it.
 * The list is edited in place and nothing is returned.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月进销存情况汇总(供应商)表格控制器
    /// </summary>
    class RptDayProfitAnalysisSideGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 操作人员功能授权服务
        /// </summary>
        private IOperGrantService _operGrantSrv;
        /// <summary>
        /// 构造函数
        /// </summary>
        public RptDayProfitAnalysisSideGridColumnCtrl()
        {
            // The grant service is created per controller instance and serves only the
            // price-rights lookup below.
            _operGrantSrv = new OperGrantService();
        }

        /// <summary>
        /// 根据操作员权限处理列
        /// </summary>
        /// <param name="operId">操作人员代码</param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base processing comes first, so it works on the caller's columns before the price
            // columns exist.
            base.DealColumnsWithOperRights(operId, cols);

            // These columns differ from one another only in field, title, formatter and orderIndex
            // 5 to 8. They are appended at the end of cols whatever their orderIndex says.
            t_sys_grid_column_setting colSaleAmt = new t_sys_grid_column_setting
            {
                flag = "RptDayProfitAnalysisSide",
                field = "sale_amt",
                title = "销售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            t_sys_grid_column_setting colCostAmt = new t_sys_grid_column_setting
            {
                flag = "RptDayProfitAnalysisSide",
                field = "avg_cost_amt",
                title = "销售成本",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            t_sys_grid_column_setting colProfitAmt = new t_sys_grid_column_setting
            {
                flag = "RptDayProfitAnalysisSide",
                field = "avg_profit_amt",
                title = "毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            // avg_percent is shown with the percent formatter; the others use amount.
            t_sys_grid_column_setting colPercent = new t_sys_grid_column_setting
            {
                flag = "RptDayProfitAnalysisSide",
                field = "avg_percent",
                title = "毛利率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            List<PriceGrantType> rights = _operGrantSrv.GetPriceRights(operId);
            // Holding Covert shows sale amount, cost, profit and rate together and bypasses every
            // other check, so kb_sale_amt is left in place.
            if (rights.Contains(PriceGrantType.Covert))
            {
                cols.Add(colSaleAmt);
                cols.Add(colCostAmt);
                cols.Add(colProfitAmt);
                cols.Add(colPercent);
            }
            else
            {
                // Sale and Cost are independent: Sale contributes sale_amt only, Cost contributes
                // the three cost-based columns, and an operator with neither gets no added column.
                if (rights.Contains(PriceGrantType.Sale))
                {
                    cols.Add(colSaleAmt);
                }
                if (rights.Contains(PriceGrantType.Cost))
                {
                    cols.Add(colCostAmt);
                    cols.Add(colProfitAmt);
                    cols.Add(colPercent);
                }
                // Lacking Cost also removes an existing kb_sale_amt column; if none is present
                // nothing changes, and only the first match is removed.
                if (!rights.Contains(PriceGrantType.Cost))
                {
                    var kbSaleAmtCol = cols.Find(c => c.field == "kb_sale_amt");
                    if (kbSaleAmtCol != null)
                        cols.Remove(kbSaleAmtCol);
                }
            }
        }
    }
}
