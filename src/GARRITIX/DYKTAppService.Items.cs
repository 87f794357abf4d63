using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService
    {
        /// <summary>
        /// The items of the selection list as the sheet shows them: the main supplier's name, the purchase spec as
        /// spec, the purchase tax as tax and the average cost as cost price.
        /// </summary>
        private List<DYKTItemDTO> Convert2ItemDTO_New(List<DYKTItemDTO> items)
        {
            List<string> sups = items.Select(s => s.main_supcust).Where(s => s != null).Distinct().ToList();
            Dictionary<string, string> names = Repository.t_bd_supcust_info.Where(s => s.supcust_flag == "S" && sups.Contains(s.supcust_no))
                .Select(s => new { s.supcust_no, s.sup_name }).ToList().GroupBy(s => s.supcust_no).ToDictionary(g => g.Key, g => g.First().sup_name);
            foreach (DYKTItemDTO item in items)
            {
                if (item.main_supcust != null && names.ContainsKey(item.main_supcust)) item.main_supcustname = names[item.main_supcust];
                item.spec = item.purchase_spec;
                item.tax = item.purchase_tax;
                item.cost_price = item.avg_cost;
            }
            return items;
        }

        /// <summary>淘汰: the item is retired (sale_flag "2") at the supplying branch, as the requisition (DY) reads it.</summary>
        private bool IsOutOfGoods(string itemNo, string branchNo)
        {
            return new DYAppService().IsOutOfGoods(itemNo, branchNo);
        }

        /// <summary>停购: the item's purchase is stopped (sale_flag "3") at the supplying branch.</summary>
        private bool IsNoBuyOfGoods(string itemNo, string branchNo)
        {
            return new DYAppService().IsNoBuyOfGoods(itemNo, branchNo);
        }
    }
}
