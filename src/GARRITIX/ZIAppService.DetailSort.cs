/*
 * Picks the sort key for detail rows from a column name and builds item DTOs from inner item
 * records. The first method gives an expression tree over t_zm_sheet_detail entities. The second
 * gives a compiled delegate over ZIDetailDTO objects. Both start from the base class result and
 * replace it only for the column names they list. Convert2ItemDTO copies fields from the item
 * record and then fills the package ratio, brand name and category name from repository tables.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Pur;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService

    {

        /// <summary>
        /// 创建表体OrderBy表达式
        /// </summary>
        protected override Expression<Func<t_zm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base result is the default. Any order value not matched below, including null,
            // returns it unchanged. Matching is exact and case-sensitive, so "Sale_Price" falls
            // through to the base.
            Expression<Func<t_zm_sheet_detail, object>> expression = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                // Each case sorts on the entity property with the same name as the key, so the key
                // string and the property name have to change together.
                case "sale_price":
                    expression = e => e.sale_price;
                    break;
                case "sale_total":
                    expression = e => e.sale_total;
                    break;
                case "large_qty":
                    expression = e => e.large_qty;
                    break;
                case "tax":
                    expression = e => e.tax;
                    break;
                case "send_qty":
                    expression = e => e.send_qty;
                    break;
                case "orgi_price":
                    expression = e => e.orgi_price;
                    break;
                case "valid_price":
                    expression = e => e.valid_price;
                    break;
                case "send_amt":
                    expression = e => e.send_amt;
                    break;
                case "stock_type":
                    expression = e => e.stock_type;
                    break;
                case "item_barcode":
                    expression = e => e.item_barcode;
                    break;
                case "produce_date":
                    expression = e => e.produce_date;
                    break;
                case "valid_date":
                    expression = e => e.valid_date;
                    break;
                case "package_ratio":
                    expression = e => e.package_ratio;
                    break;
                
            }
            // The result is the listed override or, failing that, whatever the base method
            // produced.
            return expression;
        }



        /// <summary>
        /// 根据表体排序字段创建表达式
        /// </summary>
        protected override Func<ZIDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // This delegate covers a different set of keys than the entity expression. Here
            // large_qty, tax, orgi_price and valid_price fall back to the base, and item_clsname
            // is handled only here. For example, "tax" sorts through the base delegate, while
            // "item_clsname" sorts on the DTO's category name.
            Func<ZIDetailDTO, object> expression = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    expression = (ZIDetailDTO e) => e.sale_price;
                    break;
                case "sale_total":
                    expression = (ZIDetailDTO e) => e.sale_total;
                    break;
                case "send_qty":
                    expression = (ZIDetailDTO e) => e.send_qty;
                    break;
                case "send_amt":
                    expression = (ZIDetailDTO e) => e.send_amt;
                    break;
                case "stock_type":
                    expression = (ZIDetailDTO e) => e.stock_type;
                    break;
                case "item_barcode":
                    expression = (ZIDetailDTO e) => e.item_barcode;
                    break;
                case "produce_date":
                    expression = (ZIDetailDTO e) => e.produce_date;
                    break;
                case "package_ratio":
                    expression = (ZIDetailDTO e) => e.package_ratio;
                    break;
                case "valid_date":
                    expression = (ZIDetailDTO e) => e.valid_date;
                    break;
                // item_clsname is filled in by Convert2ItemDTO from the category table, so this
                // key is handled only for DTOs.
                case "item_clsname": 
                    expression = (ZIDetailDTO e) => e.item_clsname;
                    break;
            }
            // Like the entity version, this returns the base delegate when no case matched.
            return expression;
        }


        /// <summary>
        /// 将内部物品信息集信息生成ItemDTO
        /// </summary>
        protected override ZIItemDTO Convert2ItemDTO(DistinctInnerItemInfo iteminfo)
        {
            // Several fields take differently named sources: spec and tax come from the purchase_
            // fields, and cost_price comes from avg_cost. A null item_price becomes 0. pro_code7
            // to pro_code9 fall back to an empty string, while pro_code1 to pro_code6 keep a null
            // source as it is.
            var dto = new ZIItemDTO()
            {
                item_no = iteminfo.item_no,
                item_name = iteminfo.item_name,
                item_rem = iteminfo.item_rem,
                item_supcust = iteminfo.item_supcust,
                item_subno = iteminfo.item_subno,
                item_size = iteminfo.item_size,
                item_price = iteminfo.item_price ?? 0,

                spec = iteminfo.purchase_spec,
                tax = iteminfo.purchase_tax,
                unit_no = iteminfo.unit_no,
                valid_days = iteminfo.valid_days,

                pro_code1 = iteminfo.pro_code1,
                pro_code2 = iteminfo.pro_code2,
                pro_code3 = iteminfo.pro_code3,
                pro_code4 = iteminfo.pro_code4,
                pro_code5 = iteminfo.pro_code5,
                pro_code6 = iteminfo.pro_code6,
                pro_code7 = iteminfo.pro_code7 ?? "",
                pro_code8 = iteminfo.pro_code8 ?? "",
                pro_code9 = iteminfo.pro_code9 ?? "",
                stock_type = iteminfo.stock_type,

                price= iteminfo.price,
                cost_price= iteminfo.avg_cost,
                sale_price=iteminfo.sale_price,
                stock_qty=iteminfo.stock_qty,
                place_no=iteminfo.place_no,
                place_name=iteminfo.place_name
            };
            // Each of these three lookups reads a field from the first matching row. A row is
            // expected for the item number; a missing brand or category row leaves the name null.
            // Every call runs its own repository query for each item converted.
            dto.package_ratio = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == dto.item_no).package_ratio;
            dto.item_brandname = this.Repository.t_bd_item_brand.Where(p => p.item_brand == iteminfo.item_brand).Select(p => p.item_brandname).FirstOrDefault();
            dto.item_brand = iteminfo.item_brand;
            // The category is found through iteminfo.item_clsno, which the DTO never holds, so
            // this lookup has to read from the source record.
            dto.item_clsname = this.Repository.t_bd_item_cls.Where(p => p.item_clsno == iteminfo.item_clsno).Select(p => p.item_clsname).FirstOrDefault();
            // The DTO is returned with every copied field and all three looked-up values filled
            // in.
            return dto;
        }
    }
}
