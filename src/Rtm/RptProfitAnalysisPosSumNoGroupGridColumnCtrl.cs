/*
 * Decides which columns an operator sees in the per-voucher profit grid. After the base handling
 * runs, eight column definitions flagged RptProfitAnalysisPosSumNoGroup are built. The ones
 * allowed by the operator's price rights from OperGrantService are then appended to the caller's
 * list. Their field names are the aliases produced by RptProfitAnalysisPosSumNoGroupAppService, so
 * a renamed alias needs the same change here.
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
    /// 利润分析查询（不机构汇总）-列显示处理
    /// </summary>
    public class RptProfitAnalysisPosSumNoGroupGridColumnCtrl : BaseGridColumnCtrl
    {
        private ISysSettingService _sysSetSrv;
        public RptProfitAnalysisPosSumNoGroupGridColumnCtrl()
        {
            this._sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// Changes cols in place and returns nothing. New column objects are built on every call,
        /// so nothing carries over from one operator to the next.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the columns below are appended after whatever it
            // leaves in the list.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService opvSrv = new OperGrantService();
            // The seven amount columns are right aligned with the amount formatter and orderIndex
            // values from 5 to 11; the salesperson column has orderIndex 4.
            t_sys_grid_column_setting tcolSaleAmt = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisPosSumNoGroup",
                field = "sale_amt",
                title = "销售额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = "",
            };
            t_sys_grid_column_setting tcolCostAmt = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisPosSumNoGroup",
                field = "cost_amt",
                title = "成本额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "",
            };
            t_sys_grid_column_setting tcolProfitAmt = new t_sys_grid_column_setting()
            { flag = "RptProfitAnalysisPosSumNoGroup", field = "profit_Amt", title = "毛利额", isPrint = "1", width = 90, align = "right", halign = "center", editor = "", sortable = "1", hidden = "0", checkbox = "0", styler = "", orderIndex = 7, operId = "", formatter = "amount" };
            t_sys_grid_column_setting tcolLqAmt = new t_sys_grid_column_setting()
            { flag = "RptProfitAnalysisPosSumNoGroup", field = "lq_amt", title = "礼券付款金额", isPrint = "1", width = 90, align = "right", halign = "center", editor = "", sortable = "1", hidden = "0", checkbox = "0", styler = "", orderIndex = 8, operId = "", formatter = "amount" };
            t_sys_grid_column_setting tcolVipAmt = new t_sys_grid_column_setting()
            { flag = "RptProfitAnalysisPosSumNoGroup", field = "vip_amt", title = "积分付款金额", isPrint = "1", width = 90, align = "right", halign = "center", editor = "", sortable = "1", hidden = "0", checkbox = "0", styler = "", orderIndex = 9, operId = "", formatter = "amount" };
            // The two columns net of voucher and points payments are wider, at 130 and 120, than
            // the 90 used by the other columns.
            t_sys_grid_column_setting tcolNoLqSaleAmt = new t_sys_grid_column_setting()
            { flag = "RptProfitAnalysisPosSumNoGroup", field = "nolq_sale_amt", title = "扣除礼券积分后销售额", isPrint = "1", width = 130, align = "right", halign = "center", editor = "", sortable = "1", hidden = "0", checkbox = "0", styler = "", orderIndex = 10, operId = "", formatter = "amount" };
            t_sys_grid_column_setting tcolNoLqProfitAmt = new t_sys_grid_column_setting()
            { flag = "RptProfitAnalysisPosSumNoGroup", field = "nolq_profit_Amt", title = "扣除礼券积分后毛利", isPrint = "1", width = 120, align = "right", halign = "center", editor = "", sortable = "1", hidden = "0", checkbox = "0", styler = "", orderIndex = 11, operId = "", formatter = "amount" };
            // The salesperson column is the only text column here: left aligned, with no formatter
            // and an empty editable value.
            t_sys_grid_column_setting tcolSaleman = new t_sys_grid_column_setting()
            { flag = "RptProfitAnalysisPosSumNoGroup", field = "sale_name", title = "营业员", isPrint = "1", width = 90, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "0", styler = "", orderIndex = 4, editable = "", operId = "" };

            // SaleRight alone unlocks all eight columns. Without it, the sale-side and cost-side
            // groups are granted separately below.
            List<PriceGrantType> priceRights = opvSrv.GetPriceRights(operId);
            if (priceRights.Contains(PriceGrantType.SaleRight))
            {
                cols.Add(tcolSaleAmt);
                cols.Add(tcolCostAmt);
                cols.Add(tcolProfitAmt);
                cols.Add(tcolLqAmt);
                cols.Add(tcolVipAmt);
                cols.Add(tcolNoLqSaleAmt);
                cols.Add(tcolNoLqProfitAmt);
                cols.Add(tcolSaleman);
            }
            else
            {
                // PurPriceRight shows the sale amount, both payment amounts, the sale amount net
                // of those payments and the salesperson.
                if (priceRights.Contains(PriceGrantType.PurPriceRight))
                {
                    cols.Add(tcolSaleAmt);
                    cols.Add(tcolLqAmt);
                    cols.Add(tcolVipAmt);
                    cols.Add(tcolNoLqSaleAmt);
                    cols.Add(tcolSaleman);
                }
                // CostRight shows cost, profit, profit net of the payments and the salesperson. An
                // operator with none of the three rights gets none of these columns.
                if (priceRights.Contains(PriceGrantType.CostRight))
                {
                    cols.Add(tcolCostAmt);
                    cols.Add(tcolProfitAmt);
                    cols.Add(tcolNoLqProfitAmt);
                    cols.Add(tcolSaleman);
                }
            }
        }
    }
}
