/*
 * Recomputes the derived quantities and amounts of a sales order detail row after an import, and
 * loads a sheet's detail lines with profit figures added. The two RefreshImportDetailDTO overloads
 * share the same formulas; the second first copies mapped spreadsheet columns into the row and
 * then recalculates, so the totals reflect the imported values. GetDetailBySheetNo chooses its
 * source table by the master's approval flag.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Wsm;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        #region 解析导入

        /// <summary>
        ///  导入更新订单明细
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshImportDetailDTO(SODetailDTO d)
        {
            // When box_conn_qty is "0" there are no large units; otherwise real_qty is divided by
            // spec, with a null or zero spec treated as 1, e.g. real_qty 24 and spec 12 give 2.
            d.large_qty = (d.box_conn_qty == "0") ? decimal.Zero : (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));

            // Treats sub_amt as tax-inclusive and extracts the tax part, e.g. sub_amt 113 at tax
            // 0.13 gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);

            d.total_qty = (d.real_qty ?? 0) + (d.send_qty ?? 0);

            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.send_amt = (d.send_qty ?? 0) * (d.valid_price ?? 0);

            // Uses the same inclusive base as tax_amt, so 113 at 0.13 gives 100, and tax_amt plus
            // untaxed_income equals sub_amt.
            d.untaxed_income = (d.sub_amt ?? 0) / ((d.tax ?? 0) + 1);
            // Here only a null spec falls back to 1, so a spec of 0 gives a com_price of 0, unlike
            // the large_qty division.
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);

        }

        /// <summary>
        ///  导入更新订单明细
        /// </summary>
        /// <param name="d"></param>
        /// <param name="columnMaps"></param>
        /// <param name="importData"></param>
        protected override void RefreshImportDetailDTO(SODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // A dest name that matches no case is ignored.
            foreach (var item in columnMaps)
            {
                switch (item.dest)
                {
                    case "send_qty":
                        // Quantities are added to the row's existing value rather than replacing
                        // it, so two column maps with the same dest sum their cells.
                        d.send_qty = d.send_qty.TryDec() + importData[item.source].TryDec();
                        break;
                    case "real_qty":
                        d.real_qty = d.real_qty.TryDec() + importData[item.source].TryDec();
                        break;
                    case "valid_price":
                        // Prices, unlike quantities, overwrite the current value.
                        d.valid_price = importData[item.source].TryDec();
                        break;
                    case "orgi_price":
                        d.orgi_price = importData[item.source].TryDec();
                        break;
                    case "item_barcode":
                        // The barcode is only taken for rows whose stock_type is "P".
                        if (!string.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P"))
                            d.item_barcode = importData[item.source].TryStr();
                        break;
                    case "produce_date":
                        // Dates are imported for stock_type "P", or for any row when
                        // IgnoreItemBatch returns true.
                        if ((!string.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P")) || _ssSetSrv.IgnoreItemBatch())
                            d.produce_date = importData[item.source].TryDateTime();
                        break;
                    case "valid_date":
                        if ((!string.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P")) || _ssSetSrv.IgnoreItemBatch())
                            d.valid_date = importData[item.source].TryDateTime();
                        break;
                    case "num1":
                        d.num1 = importData[item.source].TryDec();
                        break;
                    case "cost_price":
                        d.cost_price = importData[item.source].TryDec();
                        break;
                    default:
                        break;
                }
            }

            // The totals are recalculated after the mapping loop so they use the imported
            // quantities and prices; sub_amt must be set before tax_amt and untaxed_income read
            // it.
            d.large_qty = (d.box_conn_qty == "0") ? decimal.Zero : (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);

            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.total_qty = (d.real_qty ?? 0) + (d.send_qty ?? 0);
            d.send_amt = (d.send_qty ?? 0) * (d.valid_price ?? 0);

            // num1 falls back to 1 when no value is present.
            d.num1 = d.num1 ?? 1;
            d.untaxed_income = (d.sub_amt ?? 0) / ((d.tax ?? 0) + 1);
            // cost_amt is computed before cost_price is defaulted, relying on its own null
            // fallback.
            d.cost_amt = (d.cost_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.cost_price = d.cost_price ?? 0;
            d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);
        }

        public override List<t_wm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // For an approved sheet, the rows are read from the origin table and projected into
            // new detail objects.
            if (GetMaster(sheetNo).approve_flag == "1")
            {
                var origins = Repository.t_wm_sheet_detail_origin.Where(p => p.sheet_no == sheetNo).ToList();
                // With sub_amt 100, cost_price 8, real 10 and send 2, avg_amt is 100 − 96 = 4;
                // with valid_price 10, profit_per is 4 / 100 = 0.04; with orgi_price 12,
                // discounted_amt is 144 − 100 = 44.
                return origins.Select(d => new t_wm_sheet_detail()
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
                    avg_amt = d.sub_amt - (d.cost_price * (d.real_qty + d.send_qty)),
                    profit_per = d.valid_price * d.real_qty == 0 ? 0 : (d.sub_amt - (d.cost_price * (d.real_qty + d.send_qty))) / (d.valid_price * d.real_qty),
                    discounted_amt = (d.orgi_price * (d.real_qty + d.send_qty) - d.sub_amt),
                    item_barcode = d.item_barcode,
                    produce_date = d.produce_date,
                    valid_date = d.valid_date
                }).ToList();
            }
            else
            {
                var detailApp = Repository.t_wm_sheet_detail;
                var list = detailApp.Where(p => p.sheet_no == sheetNo).ToList();
                // For an unapproved sheet, the loaded detail rows are given the same three
                // computed fields in place and returned.
                list.ForEach(d =>
                {
                    d.avg_amt = d.sub_amt - (d.cost_price * (d.real_qty + d.send_qty));
                    d.profit_per = d.valid_price * d.real_qty == 0 ? 0 : (d.sub_amt - (d.cost_price * (d.real_qty + d.send_qty))) / (d.valid_price * d.real_qty);
                    d.discounted_amt = (d.orgi_price * (d.real_qty + d.send_qty) - d.sub_amt);
                });
                return list;
            }
        }
        #endregion
    }
}
