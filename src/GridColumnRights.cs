using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// The column rights the grid controls apply after BaseGridColumnCtrl has taken out the price
    /// columns: a column that shows an amount at a price the operator may not see, or a stock the
    /// operator may not see, goes too. The groups name the fields of the grids that carry such
    /// amounts; a grid without one of these fields keeps all its columns.
    /// </summary>
    internal static class GridColumnRights
    {
        /// <summary>Amounts of a sheet's lines and totals, at the sheet's price.</summary>
        public static readonly string[] SheetAmounts = { "sub_amt", "sheet_amt", "total_amt", "tax_amt", "not_tax_amt", "order_amt", "sub_notax_amt" };

        /// <summary>Amounts at the purchase price (receipts and returns).</summary>
        public static readonly string[] PurchaseAmounts = { "pi_amt", "ro_amt", "in_amt", "pi_nottax_amt", "pi_amt_notax" };

        /// <summary>Cost and what follows from it: profit and profit rates.</summary>
        public static readonly string[] CostAndProfit = { "cost_amt", "avg_cost_amt", "avg_cost_amt_notax", "not_tax_cost_amt", "profit_amt",
            "avg_profit_amt", "avg_profitamt", "profit_rate", "avg_rate", "profit_per", "profit_amtper", "sale_profit", "mi_cost_amt",
            "mo_cost_amt", "oo_cost_amt", "diff_cost_amt" };

        /// <summary>Stock valued at cost.</summary>
        public static readonly string[] StockCostAmounts = { "init_amt", "settle_amt", "nottax_amt", "nosettle_amt", "stock_amt", "stock_price",
            "compute_settle_amt", "cost_change_amt", "adj_amt", "check_amt" };

        /// <summary>Stock valued at the retail price.</summary>
        public static readonly string[] RetailValues = { "init_amt2", "settle_amt2" };

        /// <summary>Amounts at the delivery (distribution) price.</summary>
        public static readonly string[] DeliveryAmounts = { "send_amt", "do_amt", "di_amt" };

        /// <summary>What is owed to and paid to suppliers.</summary>
        public static readonly string[] PayableAmounts = { "pay_amt", "paid_amt", "unpaid_amt", "balance_amt" };

        /// <summary>Amounts at member prices.</summary>
        public static readonly string[] VipAmounts = { "vip_amt" };

        /// <summary>Stock quantities.</summary>
        public static readonly string[] StockQty = { "stock_qty", "branch_stock_qty", "real_stock_qty" };

        /// <summary>
        /// Takes the columns of the fields out of the list unless the operator holds the price
        /// right (All holds every one). With gridFlag only the columns of that grid are looked at.
        /// </summary>
        public static void RequirePriceRight(IOperGrantService grants, string operId, List<t_sys_grid_column_setting> cols, PriceGrantType right, string gridFlag, params string[][] fields)
        {
            if (cols == null || cols.Count == 0) return;
            List<PriceGrantType> rights = grants.GetPriceRights(operId) ?? new List<PriceGrantType>();
            if (rights.Contains(PriceGrantType.All) || rights.Contains(right)) return;
            Remove(cols, gridFlag, fields);
        }

        /// <summary>Takes the columns of the fields out of the list unless the operator may see stock.</summary>
        public static void RequireStockRight(IOperGrantService grants, string operId, List<t_sys_grid_column_setting> cols, string gridFlag, params string[][] fields)
        {
            if (cols == null || cols.Count == 0 || grants.HasStockRight(operId)) return;
            Remove(cols, gridFlag, fields);
        }

        private static void Remove(List<t_sys_grid_column_setting> cols, string gridFlag, string[][] fields)
        {
            var names = new HashSet<string>(fields.SelectMany(f => f), StringComparer.OrdinalIgnoreCase);
            cols.RemoveAll(c => c.field != null && names.Contains(c.field.Trim()) && (gridFlag == null || c.flag == gridFlag));
        }
    }
}
