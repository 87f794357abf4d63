/*
 * Appends the amount and salesperson columns of the point-of-sale profit summary grid according to
 * the operator's price rights. After the base handling, the override builds eight column settings
 * tagged with this report's flag and adds a subset of them. Price right Zero adds all eight.
 * Otherwise Three adds the sales and payment columns and Two the cost and profit columns. The
 * salesperson column is added under either right but kept to a single entry.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisPosSumGridColumnCtrl : BaseGridColumnCtrl
    {
        private ISysSettingService _sysSetSrv;

        public RptProfitAnalysisPosSumGridColumnCtrl()
        {
            _sysSetSrv = new SysSettingService();
        }
        /// <summary>
        /// cols is extended in place, after whatever the base call left in it. Each added setting
        /// carries an orderIndex from 4 to 11.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var _operGrantSrv = new OperGrantService();

            // sale_amt, cost_amt and profit_Amt take orderIndex 5, 6 and 7, lq_amt and vip_amt
            // take 8 and 9, and the two net-of-payment columns take 10 and 11. All of them are
            // right-aligned, sortable and printed.
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisPosSum",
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
            t_sys_grid_column_setting cost_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisPosSum",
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
            t_sys_grid_column_setting profit_Amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisPosSum",
                field = "profit_Amt",
                title = "毛利额",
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
                orderIndex = 7,
                operId = "",
            };

            t_sys_grid_column_setting lq_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisPosSum",
                field = "lq_amt",
                title = "礼券付款金额",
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
                orderIndex = 8,
                operId = "",
            };
            t_sys_grid_column_setting vip_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisPosSum",
                field = "vip_amt",
                title = "积分付款金额",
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
                orderIndex = 9,
                operId = "",
            };
            // Wider than the other amount columns, at 130, with nolq_profit_Amt at 120. The field
            // names match the DTO properties and the query aliases.
            t_sys_grid_column_setting nolq_sale_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisPosSum",
                field = "nolq_sale_amt",
                title = "扣除礼券积分后销售额",
                width = 130,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = "",
            };
            t_sys_grid_column_setting nolq_profit_Amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisPosSum",
                field = "nolq_profit_Amt",
                title = "扣除礼券积分后毛利",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = "",
            };
            // Has orderIndex 4, ahead of every amount column, and uses no formatter. It is the
            // only column here that assigns editable, set to an empty value.
            t_sys_grid_column_setting sale_name = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisPosSum",
                field = "sale_name",
                title = "营业员",
                width = 90,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                editable = "",
                operId = "",
            };
            // If the rights hold none of Zero, Two or Three, this method adds nothing beyond the
            // base handling.
            var s = _operGrantSrv.GetPriceRights(operId);
            // Zero short-circuits the other rights: all eight columns are added and Two and Three
            // are not checked.
            if (s.Contains(PriceGrantType.Zero))
            {
                cols.Add(sale_amt);
                cols.Add(cost_amt);
                cols.Add(profit_Amt);
                cols.Add(lq_amt);
                cols.Add(vip_amt);
                cols.Add(nolq_sale_amt);
                cols.Add(nolq_profit_Amt);
                cols.Add(sale_name);

            }
            else
            {
                // Three and Two are tested independently. Three alone adds sale_amt, lq_amt,
                // vip_amt, nolq_sale_amt and sale_name, five columns. Three and Two together add
                // the same eight columns as Zero, in a different list order.
                if (s.Contains(PriceGrantType.Three))
                {
                    cols.Add(sale_amt);
                    cols.Add(lq_amt);
                    cols.Add(vip_amt);
                    cols.Add(nolq_sale_amt);
                    cols.Add(sale_name);
                }
                if (s.Contains(PriceGrantType.Two))
                {
                    cols.Add(cost_amt);
                    cols.Add(profit_Amt);
                    cols.Add(nolq_profit_Amt);
                    // sale_name is the only column that both branches add. The same instance was
                    // added under Three, so this check stops it appearing twice when both rights
                    // are held. Two alone still gets it, giving four columns.
                    if (!cols.Contains(sale_name))
                    {
                        cols.Add(sale_name);
                    }
                }
            }
        }
    }
}
