/*
 * Adds the amount, cost and profit columns of the convert-goods profit grid to a column list
 * supplied by the caller, choosing which ones from the operator's price rights. Once the base
 * handling has run, nine column settings are built: amount, cost and profit for each of sale, POS
 * and wholesale. They are appended to cols in place, and nothing is returned. All rights add all
 * nine. Otherwise sale rights add the three amount columns, purchase rights add the three cost
 * columns, and only the two together add the three profit columns.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisConvertGoodsGridColumnCtrl : BaseGridColumnCtrl
    {

        public RptProfitAnalysisConvertGoodsGridColumnCtrl()
        {

        }
        public override void DealColumnsWithOperRights(String operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs on cols before any column here is appended, so whatever it
            // leaves in the list comes ahead of these nine.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService _operGrantSrv = new OperGrantService();
            //销售信息：
            t_sys_grid_column_setting saleAmt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisConvertGoods", field = "sale_amt", title = "销售金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting saleCostAmt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisConvertGoods", field = "sale_cost_amt", title = "销售成本", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            // The profit columns are the only ones here that set editable and sortable to "1". The
            // amount and cost columns leave sortable empty.
            t_sys_grid_column_setting saleProfitAmt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisConvertGoods", field = "sale_profit_amt", title = "毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };

            //POS销售信息：
            t_sys_grid_column_setting posAmt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisConvertGoods", field = "pos_amt", title = "POS销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            t_sys_grid_column_setting posCostAmt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisConvertGoods", field = "pos_cost_amt", title = "POS销售成本", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting posProfitAmt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisConvertGoods", field = "pos_profit_amt", title = "POS销售毛利", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 16, operId = "" };

            //批发销售信息：
            t_sys_grid_column_setting soAmt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisConvertGoods", field = "so_amt", title = "批发金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            t_sys_grid_column_setting soCostAmt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisConvertGoods", field = "so_cost_amt", title = "批发成本", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            t_sys_grid_column_setting soProfitAmt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisConvertGoods", field = "so_profit_amt", title = "批发毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 21, operId = "" };


            // Rights are read fresh on every call, so a change to an operator's rights shows up on
            // the next grid load.
            List<PriceGrantType> rights = _operGrantSrv.GetPriceRights(operId);
            // AllGrant wins outright, and SaleGrant and PurchaeGrant are not consulted. The
            // columns go in grouped by channel: sale, then POS, then wholesale.
            if (rights.Contains(PriceGrantType.AllGrant))
            {
                cols.Add(saleAmt);
                cols.Add(saleCostAmt);
                cols.Add(saleProfitAmt);
                cols.Add(posAmt);
                cols.Add(posCostAmt);
                cols.Add(posProfitAmt);
                cols.Add(soAmt);
                cols.Add(soCostAmt);
                cols.Add(soProfitAmt);
            }
            else
            {
                // Here the columns go in grouped by kind instead: amounts, then costs, then
                // profits. The list order therefore differs from the AllGrant case, and only
                // orderIndex keeps the intended position. For example, SaleGrant alone gives
                // sale_amt, pos_amt and so_amt, with no cost or profit columns.
                if (rights.Contains(PriceGrantType.SaleGrant))
                {
                    cols.Add(saleAmt);
                    cols.Add(posAmt);
                    cols.Add(soAmt);
                }
                if (rights.Contains(PriceGrantType.PurchaeGrant))
                {
                    cols.Add(saleCostAmt);
                    cols.Add(posCostAmt);
                    cols.Add(soCostAmt);
                }
                // Profit columns need both rights at once; either right on its own leaves them
                // out. An operator with none of the three rights gets none of the nine columns.
                if (rights.Contains(PriceGrantType.SaleGrant) && rights.Contains(PriceGrantType.PurchaeGrant))
                {
                    cols.Add(saleProfitAmt);
                    cols.Add(posProfitAmt);
                    cols.Add(soProfitAmt);
                }
            }
        }
    }
}
