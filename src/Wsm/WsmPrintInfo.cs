using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// The customer and warehouse lines of the printed wholesale sheets (sales SO/UO): the same keys the sheets read
    /// (sup_addr, sup_tel; address, branch_tel), each empty text when the row holds none, and no key when no row is found.
    /// </summary>
    internal static class WsmPrintInfo
    {
        public static Dictionary<string, string> Customer(EvmetorRepository repository, string custNo)
        {
            var info = new Dictionary<string, string>();
            var customer = repository.t_bd_supcust_info.Where(a => a.supcust_no == custNo && a.supcust_flag == "C")
                .Select(a => new { a.sup_addr, sup_tel = string.IsNullOrEmpty(a.mobile) ? a.sup_tel : a.mobile }).FirstOrDefault();
            if (customer != null)
            {
                info.Add("sup_addr", customer.sup_addr ?? string.Empty);
                info.Add("sup_tel", customer.sup_tel ?? string.Empty);
            }
            return info;
        }

        public static Dictionary<string, string> Branch(EvmetorRepository repository, string branchNo)
        {
            var info = new Dictionary<string, string>();
            var branch = repository.t_bd_branch_info.Where(b => b.branch_no == branchNo).Select(b => new { b.address, b.branch_tel }).FirstOrDefault();
            if (branch != null)
            {
                info.Add("address", branch.address ?? string.Empty);
                info.Add("branch_tel", branch.branch_tel ?? string.Empty);
            }
            return info;
        }
    }

    /// <summary>Lookups in a price list of the wholesale sheets.</summary>
    internal static class WsmPriceList
    {
        /// <summary>The price of the item in the list (0 when the list holds none or no price): UO's cost lookup.</summary>
        public static bool TryGetValue(this List<PriceDTO> prices, string itemNo, out decimal price)
        {
            PriceDTO found = prices == null ? null : prices.FirstOrDefault(p => p.item_no == itemNo && p.price.HasValue);
            price = found == null ? 0 : found.price.Value;
            return found != null;
        }
    }
}
