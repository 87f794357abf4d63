/*
 * Decides, per operator, which cost and amount columns the monthly goods-class analysis grid gets,
 * on top of what the base column control already does. DealColumnsWithOperRights first lets the
 * base class process the caller's column list, then builds twelve column settings, reads the
 * operator's price rights through OperGrantService, and appends the permitted settings to that
 * same list. The 销售成本 right grants all twelve at once. Otherwise the 零售, 批发, 零售成本价 and 进货价 rights
 * each add their own group, and in that path lacking 批发 also strips a kb_sale_amt column if one is
 * present.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 控制情况
    /// </summary>
    public class RptMonthJXCClassAnalysisGridColumnCtrl: BaseGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place and returns nothing, so callers see the added and removed columns
        /// in the list they passed; operId goes both to the base method and to the price-rights
        /// lookup.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base pass runs first, so the kb_sale_amt lookup further down sees the list as
            // the base left it, and the columns appended here come after whatever the base put in.
            base.DealColumnsWithOperRights(operId, cols);

            // A new service per call. The twelve settings that follow are built on every call,
            // even those the rights check then leaves out. All are right-aligned amount columns
            // with a centered header, sortable, visible and printable, widths 80, 100 for the
            // transfer and other cost columns, and 120 for the tax-exclusive cost; each carries a
            // fixed orderIndex that stays the same whichever branch below appends it.
            OperGrantService grantServ = new OperGrantService();

            //sr_so(批发金额）  sr_cost(销售成本) sr_oi(期初成本金额) sr_pi(采购金额) sr_pos(门店零售金额）
            //sr_indbm（调入金额）sr_outdbm（调出金额）sr_oo（其他金额）sr_cost_change（成本调整金额）sr_profit （销售毛利）
            //sr_outdbmcost(调出成本金额) sr_indbmcost(调入成本金额) sr_oocost（其他成本金额）

            t_sys_grid_column_setting colSo = new t_sys_grid_column_setting
            {
                field = "so_amt",
                title = "批发金额",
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
                orderIndex = 12,
                operId = ""
            };
            //sr_cost(销售成本)
            t_sys_grid_column_setting colCost = new t_sys_grid_column_setting
            {
                field = "avg_cost_amt",
                title = "销售成本",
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
                orderIndex = 15,
                operId = ""
            };
            //sr_oi(期初成本金额)
            t_sys_grid_column_setting colOi = new t_sys_grid_column_setting
            {
                field = "init_amt",
                title = "期初成本金额",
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
                orderIndex = 7,
                operId = ""
            };
            //sr_pi(采购金额)
            t_sys_grid_column_setting colPi = new t_sys_grid_column_setting
            {
                field = "pi_amt",
                title = "采购金额",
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
                orderIndex = 10,
                operId = ""
            };
            //sr_pos(门店零售金额）
            t_sys_grid_column_setting colPos = new t_sys_grid_column_setting
            {
                field = "pos_amt",
                title = "pos金额",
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
                orderIndex = 14,
                operId = ""
            };
            // sr_cost_change（成本调整金额）
            t_sys_grid_column_setting colCost_change = new t_sys_grid_column_setting
            {
                field = "cost_change_amt",
                title = "成本调整金额",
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
                orderIndex = 25,
                operId = ""
            };
            //sr_oo（其他金额）
            t_sys_grid_column_setting colOo = new t_sys_grid_column_setting
            {
                field = "oo_amt",
                title = "其它金额",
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
                orderIndex = 21,
                operId = ""
            };
            //sr_outdbmcost(调出成本金额)
            t_sys_grid_column_setting colMocost = new t_sys_grid_column_setting
            {
                field = "mo_cost_amt",
                title = "调出成本金额",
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
                orderIndex = 36,
                operId = ""
            };
            //sr_indbmcost(调入成本金额)
            t_sys_grid_column_setting colMicost = new t_sys_grid_column_setting
            {
                field = "mi_cost_amt",
                title = "调入成本金额",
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
                orderIndex = 37,
                operId = ""
            };
            //sr_oocost（其他成本金额）
            t_sys_grid_column_setting colOocost = new t_sys_grid_column_setting
            {
                field = "oo_cost_amt",
                title = "其他成本金额",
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
                orderIndex = 38,
                operId = ""
            };
            //sr_profit （销售毛利）
            t_sys_grid_column_setting colProfit = new t_sys_grid_column_setting
            {
                field = "avg_profit_amt",
                title = "销售毛利",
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
                orderIndex = 35,
                editable = "",
                operId = ""
            };
            //添加不含税销售成本字段
            t_sys_grid_column_setting colmCostNotax = new t_sys_grid_column_setting
            {
                field = "avg_cost_amt_notax",
                title = "不含税销售成本",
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
                orderIndex = 16,
                operId = ""
            };

            // Only membership is tested below, so duplicates or the order of the returned rights
            // make no difference.
            List<PriceGrantType> priceGrant = grantServ.GetPriceRights(operId);
            // The 销售成本 right is decisive: it adds all twelve columns and none of the other rights
            // is checked.
            if (priceGrant.Contains(PriceGrantType.销售成本))
            {
                // Each setting is appended exactly once in this branch, and the append order does
                // not follow orderIndex: so_amt at 12 is added before init_amt at 7.
                cols.Add(colSo);        //批发金额
                cols.Add(colOi);        //初期成本
                cols.Add(colPi);        //采购金额
                cols.Add(colCost);      //a    销售成本
                cols.Add(colMocost);    //调出成本金额
                cols.Add(colMicost);    //调入成本金额
                cols.Add(colOocost);    //其它成本金额
                cols.Add(colPos);       //p    POS金额
                cols.Add(colOo);        //o    其它金额
                cols.Add(colCost_change);//成本调整金额
                cols.Add(colProfit);    //销售毛利
                cols.Add(colmCostNotax);//不含税销售成本
            }
            else
            {
                // Without 销售成本, the four checks below are independent and their results combine;
                // for example, rights 零售 and 进货价 append pos_amt, fail the 批发 check and so remove
                // kb_sale_amt, skip so_amt, then append pi_amt.
                if (priceGrant.Contains(PriceGrantType.零售))
                {
                    cols.Add(colPos);       //p    POS金额
                }
                // 批发 brings nine columns, including sales cost, opening cost and gross profit, but
                // not so_amt, which in this path depends only on 零售成本价.
                if (priceGrant.Contains(PriceGrantType.批发))
                {
                    cols.Add(colOo);        //o    其它金额
                    cols.Add(colCost_change);//成本调整金额
                    cols.Add(colMocost);    //调出成本金额
                    cols.Add(colMicost);    //调入成本金额
                    cols.Add(colOocost);
                    cols.Add(colCost);      //销售成本
                    cols.Add(colOi);        //初期成本
                    cols.Add(colProfit);
                    cols.Add(colmCostNotax);
                }
                else
                {
                    // Find returns the first column whose field is kb_sale_amt, or null if there
                    // is none, and Remove then takes out only that one instance.
                    t_sys_grid_column_setting colKbSaleAmt =
                        cols.Find((c) => c.field == "kb_sale_amt");
                    if (colKbSaleAmt != null)   //有就去掉。没有就不管了
                        cols.Remove(colKbSaleAmt);
                }

                // so_amt, titled 批发金额, is tied here to the 零售成本价 right rather than to 批发.
                if (priceGrant.Contains(PriceGrantType.零售成本价))
                {
                    cols.Add(colSo);        //批发金额
                }
                // No two groups in this path share a column, so no setting is appended twice in
                // one call; pi_amt, when granted, is the last one added.
                if (priceGrant.Contains(PriceGrantType.进货价))
                {
                    cols.Add(colPi);        //采购金额
                }
            }
        }
    }
}
