/*
 * Extends the base grid-column handling for the wholesale ranking grid by adding the cost and
 * margin columns. These columns are added only when the operator's price rights include 进价 or 扣率.
 * Each added column is tagged with the grid flag passed to the constructor and is not tied to an
 * operator.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleRankingGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Stamped onto the added columns; the parameterless constructor leaves it null.
        /// </summary>
        private string gridFlag;
        public RptWholesaleRankingGridColumnCtrl() { }
        public RptWholesaleRankingGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            // Fixed positions 12 and 13 set where the cost and margin columns appear.
            int orderIndex1 = 12;
            int orderIndex2 = 13;
            OperGrantService _operGrantSrv = new OperGrantService();
            List<PriceGrantType> priceGrantTypes = _operGrantSrv.GetPriceRights(operId);
            t_sys_grid_column_setting cost_amt_col = new t_sys_grid_column_setting { flag = gridFlag, field = "cost_amt", title = "成本金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = orderIndex1, operId = "" };
            t_sys_grid_column_setting avg_set_col = new t_sys_grid_column_setting { flag = gridFlag, field = "avg_amt", title = "毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = orderIndex2, operId = "" };
            // Either right adds the same two columns. Without both rights neither column is added,
            // which hides cost and margin.
            if (priceGrantTypes.Contains(PriceGrantType.进价))
            {
                cols.Add(cost_amt_col);
                cols.Add(avg_set_col);
            }
            else if (priceGrantTypes.Contains(PriceGrantType.扣率))
            {
                cols.Add(cost_amt_col);
                cols.Add(avg_set_col);
            }
        }
    }
}
