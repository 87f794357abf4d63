/*
 * Recalculates the derived quantities and amounts of sales order detail rows during import, and
 * loads a sheet's detail rows with profit figures added. One RefreshImportDetailDTO overload
 * recomputes only from values already on the DTO. The other first copies or adds mapped columns
 * from an imported DataRow, then runs the same calculations plus cost fields. GetDetailBySheetNo
 * picks its source table by the master's approve flag and fills avg_amt, profit_per and
 * discounted_amt on each row it returns.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService
    {
        /// <summary>
        /// Recomputes every derived field from the DTO's current values; null inputs count as zero
        /// except where a default of 1 is given.
        /// </summary>
        protected override void RefreshImportDetailDTO(SODetailDTO d)
        {
            // A box_conn_qty of "0" forces large_qty to 0; otherwise large_qty is real_qty divided
            // by spec, with a null or zero spec counted as 1, so real_qty 24 with spec 12 gives 2.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            // Amounts are treated as tax-inclusive: with sub_amt 113 and tax 0.13, tax_amt is
            // 113*0.13/1.13 = 13 and untaxed_income below is 113/1.13 = 100.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            d.total_qty = d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0);
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.send_amt = d.send_qty.GetValueOrDefault(0) * d.valid_price.GetValueOrDefault(0);
            d.untaxed_income = d.sub_amt.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            // Here a null spec counts as 1, but a spec of 0 yields a com_price of 0, unlike the
            // divisor in the large_qty branch.
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }
        /// <summary>
        /// Applies each column map to the DTO in list order, then recomputes the derived fields
        /// once, so the amounts reflect every mapped column.
        /// </summary>
        protected override void RefreshImportDetailDTO(SODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    // Quantities are added onto what the DTO already holds, so two maps targeting
                    // send_qty, or a second refresh of the same DTO, add up rather than replace.
                    case "send_qty":
                         d.send_qty = d.send_qty.TryDec()+importData[map.source].TryDec();
                        break;
                    case "real_qty":
                        d.real_qty = d.real_qty.TryDec() + importData[map.source].TryDec();
                        break;
                    // Prices and the other scalar fields overwrite, so with duplicate maps for one
                    // destination the last one wins.
                    case "valid_price":
                        d.valid_price = importData[map.source].TryDec();
                        break;
                    case "orgi_price":
                        d.orgi_price = importData[map.source].TryDec();
                        break;
                    case "item_barcode":
                        // The barcode is taken only for stock_type "P"; for other stock types the
                        // mapped column is ignored.
                        if (!string.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P"))
                            d.item_barcode = importData[map.source].TryStr();
                        break;
                    case "produce_date":
                        // Batch dates are also accepted for items that are not "P" when
                        // IgnoreItemBatch returns true.
                        if ((d.stock_type != null && d.stock_type.Equals("P"))||_ssSetSrv.IgnoreItemBatch()) d.produce_date = importData[map.source].TryDateTime();
                        break;
                    case "valid_date":
                        if ((d.stock_type != null && d.stock_type.Equals("P")) || _ssSetSrv.IgnoreItemBatch()) d.valid_date = importData[map.source].TryDateTime();
                        break;
                    case "num1":
                        d.num1 = importData[map.source].TryDec();
                        break;
                    case "cost_price":
                        d.cost_price = importData[map.source].TryDec();
                        break;
                    // Destinations not named in this switch leave the DTO unchanged.
                    default:
                        break;
                }
            }
            if (d.box_conn_qty=="0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty =d.real_qty.GetValueOrDefault(0)/(d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.total_qty = d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0);
            d.send_amt = d.send_qty.GetValueOrDefault(0) * d.valid_price.GetValueOrDefault(0);
            // Unlike the first overload, this one defaults num1 to 1, fills a null cost_price with
            // 0, and computes cost_amt as cost_price times the sum of real and send quantities.
            d.num1 = d.num1.GetValueOrDefault(1);
            d.untaxed_income = d.sub_amt.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            d.cost_amt = d.cost_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.cost_price = d.cost_price.GetValueOrDefault(0);
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);

        }
      
        /// <summary>
        /// Returns the detail rows of one sheet with gross profit, profit ratio and discount amount
        /// filled in; the source table depends on whether the master is approved.
        /// </summary>
        public override List<t_wm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            //如果已经审单了，那么查询差异表中
            if (GetMaster(sheetNo).approve_flag== "1")
            {
                // After approval the rows come from t_wm_sheet_detail_origin and are copied into
                // new t_wm_sheet_detail objects, with the profit fields computed in the
                // projection.
                var list = Repository.t_wm_sheet_detail_origin.Where(p => p.sheet_no == sheetNo).ToList();
                // Worked figures: sub_amt 100, cost_price 6, real_qty 10, send_qty 2, valid_price
                // 10 and orgi_price 12 give avg_amt 100-72 = 28, profit_per 28/100 = 0.28 and
                // discounted_amt 144-100 = 44. profit_per is 0 when valid_price*real_qty is 0.
                return list.Select(d =>
                    new t_wm_sheet_detail()
                    {
                        flow_id = d.flow_id,
                        sheet_no = d.sheet_no,
                        item_no = d.item_no,
                        orgi_price = d.orgi_price,
                        valid_price = d.valid_price,
                        order_qty = d.order_qty,
                        real_qty = d.real_qty,
                        large_qty = d.large_qty,
                        sub_amt = d.sub_amt,
                        tax = d.tax,
                        cost_price = d.cost_price,
                        send_qty = d.send_qty,
                        sale_price = d.sale_price,
                        memo = d.memo,
                        num1 = d.num1,
                        come_num = d.come_num,
                        memo1 = d.memo1,
                        memo2 = d.memo2,
                        row_id = d.row_id,
                        item_barcode = d.item_barcode,
                        produce_date = d.produce_date,
                        valid_date = d.valid_date,
                        avg_amt=d.sub_amt-d.cost_price*(d.real_qty+d.send_qty),
                        profit_per=d.valid_price * d.real_qty == 0 ? 0 : (d.sub_amt - d.cost_price * (d.real_qty + d.send_qty)) / (d.valid_price * d.real_qty),// 直供 (合计金额-原始成本价格*(正货数量+赠送数量)）/（有效价格*正货数量）
                        discounted_amt=d.orgi_price*(d.real_qty+d.send_qty)-d.sub_amt// 直供 原始价格*（正货数量+赠送数量）-合计金额
                    }).ToList();
            }
            else
            {
                // Before approval the rows are read from t_wm_sheet_detail, and the same three
                // figures are written onto the loaded objects themselves rather than onto copies.
                var list= Repository.t_wm_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
                list.ForEach(d => { d.avg_amt=d.sub_amt-d.cost_price*(d.real_qty+d.send_qty);
                    d.profit_per=d.valid_price*d.real_qty == 0 ? 0 : (d.sub_amt - d.cost_price * (d.real_qty + d.send_qty)) / (d.valid_price * d.real_qty);// 直供 (合计金额-原始成本价格*(正货数量+赠送数量）)/（有效价格*正货数量）
                    d.discounted_amt = d.orgi_price * (d.real_qty + d.send_qty) - d.sub_amt;});// 直供 原始价格*（正货数量+赠送数量）-合计金额
                return list;
            }
        }
    }
}
