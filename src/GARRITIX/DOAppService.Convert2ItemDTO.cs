/*
 * Builds a DOItemDTO from a DistinctInnerItemInfo record by copying its item fields, then fills in
 * the supplier, class and brand names by querying the repository's lookup tables. Each name is
 * filled only when its source code is non-empty and exactly one lookup row matches.
 */
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        protected override DOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            DOItemDTO result = null;
            // Most fields copy across unchanged, but spec and tax come from the purchase_ fields
            // and cost_price comes from avg_cost.
            result = new DOItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,//追加售价
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                 place_no = item.place_no,
                place_name = item.place_name,
            };

            if (!string.IsNullOrEmpty(item.main_supcust))
            {

                // The supplier number is set before the lookup, so it stays filled even when no
                // name is found.
                result.supcust_no = item.main_supcust;
                // Only rows with supcust_flag "S" are matched; zero or duplicate matches leave
                // sup_name unset.
                var reader_7 = this.Repository.t_bd_supcust_info.Where(t => (t.supcust_no == item.main_supcust && t.supcust_flag == "S")).Select(t => new { t.sup_name }).ToList();
				if( reader_7.Count==1 )result.sup_name = reader_7[0].sup_name ;
            }

            if (!string.IsNullOrEmpty(item.item_clsno))
            {

                // As with the supplier, the class number is kept even when the name lookup fails.
                result.item_clsno = item.item_clsno;
				var reader_7 = this.Repository.t_bd_item_cls.Where(t => (t.item_clsno == item.item_clsno)).Select(t => new { t.item_clsname }).ToList();
				if( reader_7.Count==1 )result.item_clsname = reader_7[0].item_clsname ;
            }

            if (!string.IsNullOrEmpty(item.item_brandname))
            {
				// The guard tests item_brandname but the query matches on item_brand;
				// item_brandname stays at its default unless exactly one brand row is found.
				var reader_7 = this.Repository.t_bd_item_brand.Where(t => (t.item_brand == item.item_brand)).Select(t => new { t.item_brandname }).ToList();
				if( reader_7.Count==1 )result.item_brandname = reader_7[0].item_brandname ;
            }

            return result;
        }
    }
}
