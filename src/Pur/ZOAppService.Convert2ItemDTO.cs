/*
 * Turns one DistinctInnerItemInfo record into a ZOItemDTO. It first copies the record's fields,
 * several of them under new names. It then fills the package ratio, brand name and class name
 * through three separate reads from the repository.
 */
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService
    {

        /// <summary>
        /// Each call does three repository reads on top of the field copy, so converting many items
        /// repeats those reads for every item.
        /// </summary>
        protected override ZOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // The source names differ from the DTO names: purchase_spec fills both spec and
            // purchase_spec, purchase_tax fills tax and avg_cost fills cost_price. The
            // package_ratio lookup below matches on dto.item_no, so this initializer must run
            // first.
            ZOItemDTO dto = new ZOItemDTO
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
                  pro_code7 = item.pro_code7,
                  pro_code8 = item.pro_code8,
                  pro_code9 = item.pro_code9,
                  stock_type = item.stock_type,
                  price = item.price,
                  cost_price = item.avg_cost,
                  sale_price = item.sale_price,
                  stock_qty = item.stock_qty,
                  place_no = item.place_no,
                  place_name = item.place_name,
                  purchase_spec = item.purchase_spec,
                  product_area = item.product_area,
                  item_englishname=item.item_englishname
            };
            // The item lookup assumes a matching row exists in t_bd_item_info. With no match,
            // FirstOrDefault returns null and the property read throws. A missing brand in
            // t_bd_item_brand or class in t_bd_item_cls leaves that name null.
            dto.package_ratio = this.Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == dto.item_no).package_ratio;
            // If several brand rows share the code, FirstOrDefault takes the first row the query
            // returns.
            dto.item_brandname = this.Repository.t_bd_item_brand.Where(p => p.item_brand == item.item_brand).Select(p => p.item_brandname).FirstOrDefault();
            // The class name is matched on item_clsno in the same way as the brand.
            dto.item_clsname = this.Repository.t_bd_item_cls.Where(p => p.item_clsno == item.item_clsno).Select(p => p.item_clsname).FirstOrDefault();

            // Every call builds and returns a new DTO, and nothing is cached between calls.
            return dto;
        }
    }
}
