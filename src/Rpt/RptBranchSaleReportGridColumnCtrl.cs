/*
 * Adds money columns to the branch sale report grid according to the operator's price rights.
 * DealColumnsWithOperRights first lets the base class process the list. It then builds five column
 * settings and appends the ones the rights allow, and it removes kb_sale_amt when cost rights are
 * absent. The list passed in is changed in place and must hold at least one entry, because every
 * new column copies its flag from the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Grid column controller for this report; only the operator-rights step is overridden.
    /// </summary>
    public class RptBranchSaleReportGridColumnCtrl : BaseGridColumnCtrl
    {
            #region 覆盖处理列权限
        /// <summary>
        /// Mutates cols in place. An empty list throws on cols[0] before any rights are read,
        /// because all five new settings take their flag from it.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //先调用基类处理
            base.DealColumnsWithOperRights(operId, cols);

            //再处理自动生成的代码
            #region 自动生成代码
            OperGrantService operGrantSrv = new OperGrantService();
          

            // orderIndex 3 to 7 sets the relative order of the five added columns. All five have
            // right-aligned cells and centred headers, and all are visible and printable.
            t_sys_grid_column_setting newItem = new t_sys_grid_column_setting
            {
             
                flag = cols[0].flag,
                field = "so_amt",       // 销售金额 so_amt 
                title = "销售金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            t_sys_grid_column_setting newItem2 = new t_sys_grid_column_setting
            {

                flag = cols[0].flag,
                field = "avg_cost_amt",       // 销售成本 avg_cost_amt 
                title = "销售成本",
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
                orderIndex = 4,
                operId = ""
            };

            t_sys_grid_column_setting newItem3 = new t_sys_grid_column_setting
            {

                flag = cols[0].flag,
                field = "avg_profit_amt",       // 销售毛利 avg_profit_amt
                title = "毛利",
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
                orderIndex = 5,
                operId = ""
            };

            // profit_rate is the only column with the percent formatter. It is appended only in
            // the AllPrice branch; the Sale and Cost branches never add it.
            t_sys_grid_column_setting newItem4 = new t_sys_grid_column_setting
            {

                flag = cols[0].flag,
                field = "profit_rate",       // 毛利率 profit_rate
                title = "毛利率",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            t_sys_grid_column_setting newItem5 = new t_sys_grid_column_setting
            {

                flag = cols[0].flag,
                field = "netmargin_amt",       // 销售净利润 netmargin_amt 
                title = "净利润",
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
                orderIndex = 7,
                operId = ""
            };


            List<PriceGrantType> pgrantTypes = operGrantSrv.GetPriceRights(operId);
            // AllPrice takes precedence: when it is present, the Sale and Cost checks are skipped
            // and all five columns are added.
            if (pgrantTypes.Contains(PriceGrantType.AllPrice))
            {
                cols.Add(newItem);
                cols.Add(newItem2);
                cols.Add(newItem3);
                cols.Add(newItem4);
                cols.Add(newItem5);
            }
            else
            {
                if (pgrantTypes.Contains(PriceGrantType.Sale))
                {
                    cols.Add(newItem);
                }
                // Sale and Cost are tested separately. An operator holding both gets so_amt plus
                // the cost, profit and net-profit columns, four columns in total.
                if (pgrantTypes.Contains(PriceGrantType.Cost))
                {
                    cols.Add(newItem2);
                    cols.Add(newItem3);
                    cols.Add(newItem5);
                }
                else
                {
                    // Find returns the first column whose field is kb_sale_amt, or null. Only that
                    // first match is removed, and nothing happens when there is none.
                    t_sys_grid_column_setting A = cols.Find(c => c.field == "kb_sale_amt");
                    if (A != null)
                        cols.Remove(A);
                }
            }

            #endregion
        }
        #endregion
    }
}
