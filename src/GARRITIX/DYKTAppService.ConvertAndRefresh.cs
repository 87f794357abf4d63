/*
 * Builds item and detail DTOs from DistinctInnerItemInfo records and recomputes their derived
 * quantity and amount fields. The two convert methods copy the record's fields and look up class
 * and supplier names in the repository. The refresh methods derive large_qty, sub_amt, sale_total,
 * tax_amt and avg_rate from quantities, prices, spec and tax, so they must run after those inputs
 * are set. The import overload first writes mapped DataRow columns onto the detail and then
 * applies the same arithmetic, so the derived fields reflect the imported values.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService

    {




        /// <summary>
        /// Builds the item DTO. spec and tax are taken from the purchase_spec and purchase_tax
        /// fields, and cost_price is taken from avg_cost.
        /// </summary>
        protected override DYKTItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            DYKTItemDTO dto = new DYKTItemDTO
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
                sale_price = item.sale_price,
                product_area = item.product_area,
                stock_qty = item.stock_qty,
                item_clsno = item.item_clsno,
                main_supcust = item.main_supcust,
                box_conn_qty = item.box_conn_qty
            };

            // These lookups use the shared Repository. package_ratio and main_supcustname
            // dereference the FirstOrDefault result directly, so a missing item or supplier row
            // throws a NullReferenceException. A missing class only leaves item_clsname null
            // because of the ?. operator.
            dto.package_ratio = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == dto.item_no).package_ratio;
            // Only supplier rows whose supcust_flag is "S" match.
            dto.main_supcustname = Repository.t_bd_supcust_info.FirstOrDefault(e => e.supcust_flag == "S" && e.supcust_no == dto.main_supcust).sup_name;
            dto.item_clsname = Repository.t_bd_item_cls.FirstOrDefault(e => e.item_clsno == dto.item_clsno)?.item_clsname;

            return dto;
        }

        /// <summary>
        /// Builds a detail line on a newly created EvmetorRepository. Here a missing class or
        /// supplier yields an empty name instead of null or an exception. package_ratio is copied
        /// straight from the record, and every quantity and amount starts at 0 with an empty memo.
        /// </summary>
        protected override DYKTDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var r = new EvmetorRepository();
            var clsDto = r.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            string itemClsname = clsDto == null ? "" : clsDto.item_clsname;
            var supCustDto = r.t_bd_supcust_info.FirstOrDefault(t => t.supcust_flag == "S" && t.supcust_no == item.main_supcust);
            string mainSupName = supCustDto == null ? "" : supCustDto.sup_name;
            return new DYKTDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                product_area = item.product_area,
                large_qty = 0,
                real_qty = 0,
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                package_ratio = item.package_ratio,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                item_clsno = item.item_clsno,
                item_clsname = itemClsname,
                main_supcust = item.main_supcust,
                main_supcustname = mainSupName
            };
        }

        protected override void RefreshScanDetailDTO(DYKTDetailDTO d)
        {
            // Divides by spec, or by 1 when spec is null or 0. For example, real_qty 24 with spec
            // 12 gives 2, and with spec 0 it gives 24.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            // Counts only real_qty, not send_qty. For example, price 3 × real_qty 24 = 72.
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Counts both real_qty and send_qty at sale price. For example, sale_price 5 × (24 +
            // 2) = 130.
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            // Extracts the tax contained in the tax-inclusive sub_amt. For example, with tax 0.2,
            // 72 × 0.2 / 1.2 = 12.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal saleTotal = d.sale_total.GetValueOrDefault(0);
            // The margin share of sale_total, for example (130 − 72) / 130 ≈ 0.446. When
            // sale_total is 0 the divisor is 1, so the result is −sub_amt.
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        /// <summary>
        /// Applies the same formulas as RefreshScanDetailDTO to an item DTO.
        /// </summary>
        protected override void RefreshItemDTO(DYKTItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal saleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        protected override void RefreshImportDetailDTO(DYKTDetailDTO d)
        {
            // Compares the string exactly, so only "0" forces large_qty to 0. Any other value,
            // including null, falls through to the spec division.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal saleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        /// <summary>
        /// Copies each mapped import column onto the detail before recomputing the totals. Each map
        /// is applied in list order, so a later map with the same dest overwrites an earlier one.
        /// Maps whose dest matches no case are ignored.
        /// </summary>
        protected override void RefreshImportDetailDTO(DYKTDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "send_qty":
                        // DataRow's string indexer throws when the source column is absent from
                        // the row's table.
                        d.send_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[columnMap.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;
                }
            }
            // This step runs after the mapping loop so that large_qty and the amounts use the
            // imported real_qty, send_qty and price.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal saleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }
    }
}
