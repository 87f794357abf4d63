/*
 * Builds the price-related grid columns of the RptSaleAnalysisItemWeixin report and appends them
 * to a column list the caller supplies, choosing which ones by the operator's price rights. Seven
 * column settings are created on every call. The rights returned by OperGrantService then decide
 * which of them reach the list, and the rest are discarded. Columns already in the list are left
 * untouched.
 */
namespace EVMETOR.ESHOP5.Application.WeiXin
{
    using System.Collections.Generic;
    using Entity;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;

    /// <summary>
    /// Implements IGridColumnCtrl, so grid setup can pass this class its column list and let it add
    /// the columns that depend on rights.
    /// </summary>
    public class RptSaleAnalysisItemWeixinColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place and returns nothing; when no branch matches, cols is unchanged.
        /// The added settings carry an empty operId, not the one passed in, which is used only to
        /// look up rights.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // All seven settings share the same flag, alignment and amount formatter. They differ
            // only in field, title, width and orderIndex: 17 here, then 21, 24, 28, 30, 31 and 32.
            var sale_branch_price = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisItemWeixin",
                field = "sale_branch_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };

            var sale_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisItemWeixin",
                field = "sale_amt",
                title = "销售金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };

            var ret_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisItemWeixin",
                field = "ret_amt",
                title = "退货金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 24,
                operId = ""
            };
            var sum_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisItemWeixin",
                field = "sum_amt",
                title = "金额小计",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 28,
                operId = ""
            };

            var not_tax_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisItemWeixin",
                field = "not_tax_amt",
                title = "不含税金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 30,
                operId = ""
            };

            var tax_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisItemWeixin",
                field = "tax_amt",
                title = "税额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 31,
                operId = ""
            };

            // Kept apart from the sale-side columns: it is the only column added under the
            // cost-price right and the only one left out under the sale-price right.
            var price = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisItemWeixin",
                field = "price",
                title = "进价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 32,
                operId = ""
            };

            var grantService = new OperGrantService();
            // Only three rights are checked below; any other value in the returned collection adds
            // nothing.
            var priceRights = grantService.GetPriceRights(operId);
            // The branches are tested in order and only the first match adds columns. An operator
            // holding both 销售价型 and 成本价型 but not 全部 therefore gets the six sale-side columns and
            // no price column.
            if (priceRights.Contains(PriceGrantType.全部))
            {
                // The Add order differs from orderIndex: sale_branch_price (17) is added after
                // sum_amt (28). Anything that relies on list position rather than orderIndex sees
                // this order.
                cols.Add(sale_amt);
                cols.Add(ret_amt);
                cols.Add(sum_amt);
                cols.Add(sale_branch_price);
                cols.Add(not_tax_amt);
                cols.Add(tax_amt);
                cols.Add(price);
            }
            else if (priceRights.Contains(PriceGrantType.销售价型))
            {
                cols.Add(sale_amt);
                cols.Add(ret_amt);
                cols.Add(sum_amt);
                cols.Add(sale_branch_price);
                cols.Add(not_tax_amt);
                cols.Add(tax_amt);
            }
            else if (priceRights.Contains(PriceGrantType.成本价型))
            {
                // Cost-price rights alone expose only the price column; none of the sale amount
                // columns are added.
                cols.Add(price);
            }
        }
    }
}
