using System.Collections.Generic;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// The column rights every grid control applies first: a price column the operator may not
    /// see (by the price rights of IOperGrantService.GetPriceRights) is taken out of the list. A
    /// control adds its own columns after this, by the same rights.
    /// </summary>
    public class BaseGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>Prefixes of the earlier or reference value of a price column (old_sale_price ...).</summary>
        private static readonly Regex ValuePrefix = new Regex(@"^(old|new|ref|last)_");

        private static readonly Regex PurchasePrice = new Regex(@"^(in|spe_in|cost|avg_cost|\w+cost|purchase|stockpurchase)_price$");

        private static readonly Regex SalePrice = new Regex(@"^(sale|sale_min|avg_sale|sale_branch|counter)_price$");

        /// <summary>
        /// Removes the price columns whose right the operator does not hold: purchase and cost
        /// prices (Purchase), sale prices (Sale), member prices (VipPrice), wholesale prices
        /// (wholesalePrice, base_price...) and delivery prices (SchemePrice). All holds them all.
        /// </summary>
        public virtual void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            if (cols == null || cols.Count == 0) return;
            List<PriceGrantType> rights = new OperGrantService().GetPriceRights(operId) ?? new List<PriceGrantType>();
            if (rights.Contains(PriceGrantType.All)) return;
            cols.RemoveAll(col =>
            {
                PriceGrantType? right = PriceRightOf(col.field);
                return right.HasValue && !rights.Contains(right.Value);
            });
        }

        /// <summary>The price right a column needs, from its field name; null when it shows no price.</summary>
        private static PriceGrantType? PriceRightOf(string field)
        {
            if (string.IsNullOrEmpty(field)) return null;
            string name = ValuePrefix.Replace(field.Trim().ToLowerInvariant(), string.Empty).TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            if (PurchasePrice.IsMatch(name)) return PriceGrantType.Purchase;
            if (SalePrice.IsMatch(name)) return PriceGrantType.Sale;
            if (name == "vip_price") return PriceGrantType.VipPrice;
            if (name == "base_price") return PriceGrantType.wholesalePrice;
            if (name == "scheme_price") return PriceGrantType.SchemePrice;
            return null;
        }
    }
}
