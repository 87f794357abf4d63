/*
 * Adjusts the grid columns of the branch item sales analysis for one operator, changing the
 * caller's list in place. An operator without supplier rights loses the sup_name column. The four
 * amount columns (sales, returns, gifts, subtotal) are appended only when the operator has
 * AllGrant or SaleGrant price rights. Quantity columns are not touched here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 门店商品销售分析
    /// </summary>
    public class RptSaleAnalysisItemBranchColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 初始化数据库连接
        /// </summary>
        private EvmetorRepository rep = new EvmetorRepository();

        #region IGridColumnCtrl 成员

        /// <summary>
        /// 处理页面表格的权限相关列
        /// </summary>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(String operId, List<t_sys_grid_column_setting> cols)
        {
            // The four amount columns share flag "RptSaleAnalysisItemBranch" and take orderIndex
            // 11 to 14.
            t_sys_grid_column_setting saleAmt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemBranch", field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting retAmt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemBranch", field = "ret_amt", title = "退货金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting givAmt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemBranch", field = "giv_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting sumAmt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemBranch", field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            OperGrantService _operGrantSrv = new OperGrantService();
            // The supplier-name column is removed only when SupGrantFlag returns false for this
            // operator.
            if (!_operGrantSrv.SupGrantFlag(operId))
            {
                // The loop keeps the last column whose field is sup_name, and that column is what
                // gets passed to Remove. If no column matches, the fresh empty setting is passed
                // instead.
                t_sys_grid_column_setting supName = new t_sys_grid_column_setting();
                foreach (var item in cols)
                {
                    if (item.field == "sup_name")
                    {
                        supName = item;
                    }
                }
                cols.Remove(supName);
            }
           
            List<PriceGrantType> rights = _operGrantSrv.GetPriceRights(operId);
            // AllGrant and SaleGrant both add the same four columns. An operator with only
            // purchase rights, or with no price rights, gets none of the amount columns.
            if (rights.Contains(PriceGrantType.AllGrant))
            {
                cols.Add(saleAmt);
                cols.Add(retAmt);
                cols.Add(givAmt);
                cols.Add(sumAmt);
            }
            else if (rights.Contains(PriceGrantType.SaleGrant))
            {
                cols.Add(saleAmt);
                cols.Add(retAmt);
                cols.Add(givAmt);
                cols.Add(sumAmt);
            }
        }

        #endregion
    }
}
