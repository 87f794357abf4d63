/*
 * Builds and recalculates TG line-item DTOs inside the partial TGAppService. The
 * Convert2TDetailDTO overloads turn DistinctInnerItemInfo rows into detail DTOs with quantities
 * and amounts set to zero. The refresh methods then derive large_qty, sub_amt, sale_total, tax_amt
 * and avg_rate from price, sale_price, real_qty, spec and tax. The DataRow import overload first
 * writes mapped spreadsheet columns into the DTO and then applies the same arithmetic. FreshDeatil
 * and FreshItem are lighter and recompute only sub_amt.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.AutoMapper;
using System.Linq.Expressions;
using System.Data;


namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class TGAppService
    {
        /// <summary>
        /// Projects the query and materialises it with ToList. Purchase-side fields are renamed on
        /// the way (purchase_spec to spec, purchase_tax to tax, avg_cost to cost_price). Quantities
        /// and amounts start at 0 and memo starts empty, so a later refresh call has to fill them
        /// in.
        /// </summary>
        protected override List<TGDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.Select(item =>
                    new TGDetailDTO()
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
                        stock_type = item.stock_type,//库存类型
                        product_area = item.product_area,//产地
                        valid_days = item.valid_days,//有效期天数

                        large_qty = 0,
                        real_qty = 0,
                        sale_price = item.sale_price,
                        price = item.price,
                        cost_price = item.avg_cost,
                        sub_amt = 0,
                        sale_total = 0,
                        tax_amt = 0,
                        memo = "",
                        box_conn_qty = item.box_conn_qty
                    }).ToList();
        }

        /// <summary>
        /// Single-item counterpart of the list overload above with the same field mapping. A
        /// mapping change made in one overload needs the same change in the other.
        /// </summary>
        protected override TGDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new TGDetailDTO()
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
                stock_type = item.stock_type,//库存类型
                product_area = item.product_area,//产地
                valid_days = item.valid_days,//有效期天数

                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                box_conn_qty = item.box_conn_qty
            };
        }
        /// <summary>
        /// The three flag and amount parameters are not used. Only sub_amt is recomputed, with a
        /// null price or quantity counted as 0. For example, price 2.5 and real_qty 4 give sub_amt
        /// 10.
        /// </summary>
        protected override void FreshDeatil(TGDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }

        protected override void RefreshScanDetailDTO(TGDetailDTO d)
        {
            // box_conn_qty is a string, and only the exact text "0" turns off the box count. Any
            // other value, including null, takes the division branch.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                // A spec of 0 or null divides by 1, so large_qty then equals real_qty. The decimal
                // division is not rounded, so real_qty 30 with spec 12 gives 2.5.
                d.large_qty = (d.real_qty.GetValueOrDefault(0)) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }    
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Treats sub_amt as tax-inclusive and extracts the tax part as amount × rate / (1 +
            // rate). For example, sub_amt 113 with tax 0.13 gives tax_amt 13.
            d.tax_amt = (d.sub_amt.GetValueOrDefault(0)) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal saleTotalAmt = d.sale_total.GetValueOrDefault(0);
            // Margin relative to the sale total: sale_total 200 with sub_amt 150 gives 0.25. When
            // sale_total is 0 the divisor becomes 1, so avg_rate equals -sub_amt instead of
            // throwing.
            d.avg_rate = (saleTotalAmt - d.sub_amt.GetValueOrDefault(0)) / (saleTotalAmt == 0 ? 1 : saleTotalAmt);
        }

        /// <summary>
        /// TGItemDTO counterpart of FreshDeatil: only sub_amt is recomputed and the flags are not
        /// read.
        /// </summary>
        protected override void FreshItem(TGItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }

        /// <summary>
        /// Uses the same box count, amount, tax and margin formulas as RefreshScanDetailDTO,
        /// applied to a TGItemDTO. Keep the two in step.
        /// </summary>
        protected override void RefreshItemDTO(TGItemDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0)/ (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = (d.sub_amt.GetValueOrDefault(0)) * d.tax.GetValueOrDefault(0)/(d.tax.GetValueOrDefault(0)+1);
            decimal saleTotalAmt = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotalAmt - d.sub_amt.GetValueOrDefault(0)) / (saleTotalAmt == 0 ? 1 : saleTotalAmt);
        }

        /// <summary>
        /// Recomputes derived values for an imported detail that already holds its quantities. It
        /// uses the same formulas as the scan refresh.
        /// </summary>
        protected override void RefreshImportDetailDTO(TGDetailDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0)/(d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = (d.sub_amt.GetValueOrDefault(0)) * d.tax.GetValueOrDefault(0)/ (d.tax.GetValueOrDefault(0) + 1);
            decimal saleTotalAmt = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotalAmt - d.sub_amt.GetValueOrDefault(0)) / (saleTotalAmt == 0 ? 1 : saleTotalAmt);
        }

        protected override void RefreshImportDetailDTO(TGDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Mapped columns are applied in list order, and dest names not listed in the switch
            // are ignored. The totals below are computed after the loop so that they use the final
            // imported values.
            foreach (ImportColumnMap col in columnMaps)
            {
                switch (col.dest)
                {
                    case "db_no":
                        // "出库" (outbound) sets db_no to "-" and "入库" (inbound) sets it to "+". Any
                        // other text leaves db_no as it was.
                        if (importData[col.source].ToString() == "出库")
                        {
                            d.db_no = SIConverter.TryStr("-");
                        }
                        else if (importData[col.source].ToString() == "入库")
                        {
                            d.db_no = SIConverter.TryStr("+");
                        }
                        break;
                    case "real_qty":
                        // The imported quantity is added to the existing real_qty, so repeated
                        // rows or a column mapped twice accumulate. A negative result is clamped
                        // to 0: existing 5 plus imported -8 gives -3, which becomes 0.
                        d.real_qty = (SIConverter.TryDec(d.real_qty) + SIConverter.TryDec(importData[col.source]));
                        if (d.real_qty < 0)
                        {
                            d.real_qty = 0;
                        }
                        break;
                    case "price":
                        // Unlike quantity, price is overwritten by the imported value rather than
                        // added.
                        d.price = SIConverter.TryDec(importData[col.source]);
                        break;
                    case "item_barcode":
                        // The barcode is kept only for stock_type "P". Any other stock type stores
                        // an empty string even when the column has a value.
                        d.item_barcode = d.stock_type == "P" ? SIConverter.TryStr(importData[col.source]) : "";
                        break;
                    case "produce_date":
                        // Production and validity dates come straight from the mapped cells
                        // through SIConverter.TryDateTime.
                        d.produce_date = SIConverter.TryDateTime(importData[col.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[col.source]);
                        break;
                }
            }
            // After the mapped columns are applied, the same box count, amount, tax and margin
            // recalculation as the other refresh methods runs on the updated values.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal saleTotalAmt = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotalAmt - d.sub_amt.GetValueOrDefault(0)) / (saleTotalAmt == 0 ? 1 : saleTotalAmt);
        }
    }
}
