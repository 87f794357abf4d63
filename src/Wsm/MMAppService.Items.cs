/*
 * Fills item details into the order lines in place. It loads every distinct item number in one
 * query, with left joins to class and brand, and then copies the fields onto each line that
 * matches. The list is not replaced, so the changes reach the caller through the same DTO objects.
 */
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class MMAppService
    {
        /// <summary>
        /// 商品资料 of the milk-order lines: each line gets its item's name, own code, size, unit, purchase spec, class and
        /// brand (with their names), main supplier, origin, days and package ratio. Lines of unknown items stay as they are.
        /// </summary>
        public void CompleteItemInfo(ref List<MMDetailDTO> DetailDtos)
        {
            // Distinct keeps the query's item list short when many lines share an item.
            List<string> itemNos = DetailDtos.Select(d => d.item_no).Distinct().ToList();
            // Each join is a group join followed by DefaultIfEmpty, which makes it a left outer
            // join. An item with no matching class or brand row is still returned.
            var items = (from i in Repository.t_bd_item_info
                         where itemNos.Contains(i.item_no)
                         join c in Repository.t_bd_item_cls on i.item_clsno equals c.item_clsno into cls
                         from c in cls.DefaultIfEmpty()
                         join b in Repository.t_bd_item_brand on i.item_brand equals b.item_brand into brands
                         from b in brands.DefaultIfEmpty()
                         select new
                         {
                             // The projection keeps only the fields copied below. The class and
                             // brand names are null when the joined row is missing.
                             i.item_no, i.item_name, i.item_subno, i.item_size, i.unit_no, i.purchase_spec, i.item_clsno, i.item_brand,
                             i.main_supcust, i.product_area, i.valid_days, i.package_ratio,
                             item_clsname = c.item_clsname, item_brandname = b.item_brandname
                         }).ToList();
            // Lines are updated in list order, one item lookup per line.
            foreach (MMDetailDTO d in DetailDtos)
            {
                // This is a linear search over the loaded rows. If the joins return several rows
                // for one item number, the first one is used.
                var item = items.FirstOrDefault(i => i.item_no == d.item_no);
                // A line whose item was not found keeps all its current values.
                if (item == null)
                    continue;
                d.item_name = item.item_name;
                d.item_subno = item.item_subno;
                d.item_size = item.item_size;
                d.unit_no = item.unit_no;
                // spec is the only field that keeps an existing value: purchase_spec fills it only
                // when it is null. Every other field is overwritten, even with a null from the
                // item row.
                d.spec = d.spec ?? item.purchase_spec;
                d.item_clsno = item.item_clsno;
                d.item_clsname = item.item_clsname;
                d.item_brand = item.item_brand;
                d.item_brandname = item.item_brandname;
                d.main_supcust = item.main_supcust;
                d.product_area = item.product_area;
                d.valid_days = item.valid_days;
                d.package_ratio = item.package_ratio;
            }
        }
    }
}
