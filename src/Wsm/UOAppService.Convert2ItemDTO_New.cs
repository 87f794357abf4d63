/*
 * Builds a fresh order line from an incoming SOItemDTO. It copies most fields as they are and
 * moves purchase_spec, sale_tax and avg_cost into spec, tax and cost_price. Category and brand
 * names come from lookups through a local EvmetorRepository. package_ratio comes from the
 * item_info row read through the class's Repository member.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Objects;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Wsm;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {

        /// <summary>
        /// 转换为单据明细
        /// 会从数据库查询类别名称、品牌名称和包装比例
        /// </summary>
        private SOItemDTO Convert2ItemDTO_New(SOItemDTO item)
        {
            // Only the category and brand lookups use this instance; the package_ratio query goes
            // through Repository.
            var db = new EvmetorRepository();
            // Matches on item_clsno alone; when several rows share a code, whichever the query
            // yields first is used.
            var cls = db.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            // A missing category gives an empty name, not null, so callers always receive a string
            // here.
            var item_clsname = cls == null ? "" : cls.item_clsname;
            var brand = db.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            // Same rule as the category: no brand row means an empty brand name.
            var item_brandname = brand == null ? "" : brand.item_brandname;
            // valid_price is base_price when num1 is null, otherwise base_price times num1 (2.50 ×
            // 4 gives 10.00), and null if base_price is null. Null stock_qty and avg_cost become
            // 0, and cost_amt always starts at 0.
            var ret = new SOItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_rem = item.item_rem,
                unit_no = item.unit_no,
                item_size = item.item_size,
                spec = item.purchase_spec,

                base_price = item.base_price,
                tax = item.sale_tax,
                sale_price = item.sale_price,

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
                stock_qty = item.stock_qty??0,
                item_clsno = item.item_clsno,
                item_clsname = item_clsname,
                item_brand = item.item_brand,
                item_brandname = item_brandname,
                cost_price = item.avg_cost ?? 0,
                item_supcust = item.item_supcust,
                cost_amt = 0,

                main_supcust = item.main_supcust,
                product_area = item.product_area,

                valid_days = item.valid_days,
                not_sale_days = item.not_sale_days,
                place_no = item.place_no,
                place_name = item.place_name,
                valid_price = item.num1 == null ? item.base_price : (item.base_price == null || item.num1 == null ? (decimal?)null : (item.base_price.GetValueOrDefault() * item.num1.GetValueOrDefault())),
                vip_price = item.vip_price,
                box_conn_qty = item.box_conn_qty,


            };
            // Read from the item_info row for item_no; without one it stays null.
            ret.package_ratio = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == ret.item_no)?.package_ratio;
            // The incoming item is left unchanged; only this new object carries the looked-up
            // names.
            return ret;

        }
    }
}
