/*
 * Adjusts the day profit analysis grid columns to the operator's price rights after the base rules
 * run. A Normal right appends sales amount, cost, gross profit and profit rate. Without Normal,
 * OnlyAmt appends only the sales amount and Hide appends the other three. In that same path, when
 * Hide is absent, any existing kb_sale_amt column is also taken out of the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    class RptDayProfitAnalysisClassGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Created once in the constructor and reused by every call on this instance.
        /// </summary>
        private IOperGrantService _operGrantSrv;
        public RptDayProfitAnalysisClassGridColumnCtrl()
        {
            _operGrantSrv = new OperGrantService();
        }
        public override void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            
            // The flag is the fixed report name rather than a value copied from the list.
            // orderIndex 9 to 12 places the four columns in sequence.
            var col1 = new t_sys_grid_column_setting() { flag = "RptDayProfitAnalysisClass", field = "so_amt", title = "销售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            var col2 = new t_sys_grid_column_setting() { flag = "RptDayProfitAnalysisClass", field = "avg_cost_amt", title = "销售成本", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            var col3 = new t_sys_grid_column_setting() { flag = "RptDayProfitAnalysisClass", field = "avg_profit_amt", title = "毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            // Only this column uses the percent formatter; the other three use amount.
            var col4 = new t_sys_grid_column_setting() { flag = "RptDayProfitAnalysisClass", field = "avg_percent", title = "毛利率", width = 80, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            //采购价格权限
            var operRigts = _operGrantSrv.GetPriceRights(operId);

            // With Normal, all four columns are added and the kb_sale_amt removal below is
            // skipped.
            if (operRigts.Contains(PriceGrantType.Normal))//采购价格普通权限
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
                cols.Add(col4);
            }
            else
            {
                // These checks are independent, not exclusive: rights holding both OnlyAmt and
                // Hide add all four columns.
                if (operRigts.Contains(PriceGrantType.OnlyAmt))//采购价格只显示发生额权限
                {
                    cols.Add(col1);
                }

                if (operRigts.Contains(PriceGrantType.Hide))//采购价格不显示权限
                {
                    cols.Add(col2);
                    cols.Add(col3);
                    cols.Add(col4);
                }

                // For example, rights holding only OnlyAmt add so_amt and remove kb_sale_amt. An
                // empty set adds nothing and still removes it.
                if (!operRigts.Contains(PriceGrantType.Hide))
                {
                    // Find returns only the first match, so at most one kb_sale_amt entry is
                    // removed per call.
                    var col =cols.Find(c => c.field == "kb_sale_amt");
                    if (col != null) cols.Remove(col);
                }
            }
        }
    }
}
