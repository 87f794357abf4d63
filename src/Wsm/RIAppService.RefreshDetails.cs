/*
 * Recomputes the derived quantity and amount fields on receipt detail and item DTOs, and loads a
 * sheet's detail rows. All three refresh paths share the formulas for large_qty, sale_amt,
 * tax_amt, orgi_amt, send_amt and com_price. The scan and item refreshes keep the incoming sub_amt
 * and count only real_qty in total_qty, and, when the item_batch_date setting is "1", fill batch
 * barcode and dates from stock. The import refreshes recompute sub_amt first and add send_qty to
 * total_qty; the overload taking column maps first merges an imported DataRow into the DTO.
 * GetDetailBySheetNo chooses its source table by the master's approve_flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService
    {	
		protected override void RefreshScanDetailDTO(RIDetailDTO d)
        {
            // A box_conn_qty of "0" forces large_qty to 0. Otherwise large_qty counts cases, e.g.
            // real_qty 24 with spec 12 gives 2. A null or stored zero spec counts as 1.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0M;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0)/(d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            // Only real_qty counts here; send_qty is left out, unlike the import refreshes.
            d.total_qty = d.real_qty.GetValueOrDefault(0);
            // Both real and sent quantities are priced, e.g. sale_price 2 with real_qty 10 and
            // send_qty 2 gives 24.
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            // Extracts the tax already included in sub_amt, which this method does not recompute,
            // e.g. sub_amt 113 and tax 0.13 give 113 * 0.13 / 1.13 = 13. A null tax gives 0.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));

            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.send_amt = d.valid_price.GetValueOrDefault(0) * (d.send_qty.GetValueOrDefault(0));
            // Price per case. A null spec counts as 1, but a stored spec of 0 gives a com_price of
            // 0, unlike the large_qty guard above.
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
           
            // The setting defaults to "0" when absent, which skips the stock lookup.
            if (sysSetSrv.GetSystemValByVarId("item_batch_date", "0") == "1")
            {
                // Matches stock rows whose branch_no starts with the current branch number and
                // whose trimmed item_no equals this item's. The newest valid_date comes first.
                var list = this.Repository.t_im_barcode_stock.Where(t =>
                            t.branch_no.Substring(0, 4) == _curBranchNo
                            && t.item_no.Trim() == d.item_no.Trim())
                .OrderByDescending(t => t.valid_date).ToList();
                // The query runs for every stock type, but only "P" items take its result. The
                // first row is the one with the latest valid_date.
                if (d.stock_type == "P" && list.Count > 0)
                {
                    d.item_barcode = list[0].item_barcode;
                    // Dates are copied as stored here, whereas RefreshItemDTO formats them as
                    // yyyy-MM-dd strings.
                    d.produce_date = list[0].produce_date;
                    d.valid_date = list[0].valid_date;
                }
            }
        }

        /// <summary>
        /// Applies the same formulas and batch lookup as RefreshScanDetailDTO, but to an item DTO.
        /// </summary>
        protected override void RefreshItemDTO(RIItemDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0M;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.total_qty = d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));

            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.send_amt = d.valid_price.GetValueOrDefault(0) * (d.send_qty.GetValueOrDefault(0));
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
            
           
            if (sysSetSrv.GetSystemValByVarId("item_batch_date", "0") == "1")
            {
                var list = this.Repository.t_im_barcode_stock
                .Where(t => t.branch_no.Substring(0, 4) == _curBranchNo && t.item_no.Trim() == d.item_no.Trim()).OrderByDescending(t => t.valid_date).ToList();
                if (d.stock_type == "P" && list.Count > 0)
                {
                    d.item_barcode = list[0].item_barcode;
                    // Converts each stock date and writes it as a yyyy-MM-dd string on the item
                    // DTO.
                    d.produce_date = Convert.ToDateTime(list[0].produce_date).ToString("yyyy-MM-dd");
                    d.valid_date = Convert.ToDateTime(list[0].valid_date).ToString("yyyy-MM-dd");
                }
            }
        }


        /// <summary>
        /// Recomputes sub_amt before tax_amt so the tax reads the new value, e.g. valid_price 5 and
        /// real_qty 10 give sub_amt 50, and tax 0.25 then gives 50 * 0.25 / 1.25 = 10.
        /// </summary>
        protected override void RefreshImportDetailDTO(RIDetailDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0M;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            // Unlike the scan and item refreshes, sent quantity is included in the total.
            d.total_qty = d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0);
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.send_amt = (d.send_qty.GetValueOrDefault(0) * d.valid_price.GetValueOrDefault(0));
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }

        /// <summary>
        /// Merges one imported row into the DTO through the column maps, then recomputes the
        /// derived fields exactly as the parameterless overload does.
        /// </summary>
        protected override void RefreshImportDetailDTO(RIDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Each map's dest names the DTO field and its source names the DataRow column. Dest
            // values not listed below are ignored.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    // Quantities are added to the DTO's current value, so two maps with the same
                    // dest, or repeated calls, accumulate. Prices overwrite instead.
                    case "send_qty": d.send_qty = d.send_qty.TryDec() + importData[map.source].TryDec(); break; 
                    case "real_qty": d.real_qty = d.real_qty.TryDec() + importData[map.source].TryDec(); break;
                    case "valid_price": d.valid_price = importData[map.source].TryDec(); break;
                    case "orgi_price": d.orgi_price = importData[map.source].TryDec(); break;

                    // The barcode is taken only for stock type "P"; for other types the column is
                    // skipped.
                    case "item_barcode":
                        if (!string.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P"))
                            d.item_barcode = importData[map.source].TryStr();
                        break;
                    case "produce_date":
                        // Dates are also taken for non-"P" items when IgnoreItemBatch returns
                        // true.
                        if ((!string.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P")) || _ssSetSrv.IgnoreItemBatch())
                            d.produce_date = importData[map.source].TryDateTime();
                        break;
                    case "valid_date":
                        if ((!string.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P")) || _ssSetSrv.IgnoreItemBatch())
                            d.valid_date = importData[map.source].TryDateTime();
                        break;
                }
            }
            // Runs after the merge so the derived fields reflect the imported quantities and
            // prices.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0M;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.total_qty = d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0);
            d.send_amt = (d.send_qty.GetValueOrDefault(0) * d.valid_price.GetValueOrDefault(0));
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }

        /// <summary>
        /// Approved sheets read their rows from t_wm_sheet_detail_origin. Other sheets read the
        /// live t_wm_sheet_detail table.
        /// </summary>
        public override List<t_wm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            var sheet = this.GetMaster(sheetNo);
            if (sheet.approve_flag == "1")
            {
                List<t_wm_sheet_detail_origin> orgins = this.Repository.t_wm_sheet_detail_origin.Where(p => p.sheet_no == sheetNo).ToList();
                // Each origin row is copied field by field into a new t_wm_sheet_detail. Any
                // detail field not assigned below keeps the value a new object starts with.
                return orgins.Select(d =>
                {
                    t_wm_sheet_detail detail = new t_wm_sheet_detail();
                    detail.flow_id = d.flow_id;
                    detail.sheet_no = d.sheet_no;
                    detail.item_no = d.item_no;
                    detail.orgi_price = d.orgi_price;
                    detail.valid_price = d.valid_price;
                    detail.order_qty = d.order_qty;
                    detail.real_qty = d.real_qty;
                    detail.large_qty = d.large_qty;
                    detail.sub_amt = d.sub_amt;
                    detail.tax = d.tax;
                    detail.cost_price = d.cost_price;
                    detail.send_qty = d.send_qty;
                    detail.sale_price = d.sale_price;
                    detail.memo = d.memo;
                    detail.num1 = d.num1;
                    detail.come_num = d.come_num;
                    detail.memo1 = d.memo1;
                    detail.memo2 = d.memo2;
                    detail.row_id = d.row_id;
                    detail.item_barcode = d.item_barcode;
                    detail.produce_date = d.produce_date;
                    detail.valid_date = d.valid_date;
                    return detail;
                }).ToList();
            }
            else
            {
                return this.Repository.t_wm_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
            }
        }
    }
}
