/*
 * Recomputes the derived quantities and amounts on sheet detail DTOs for scanned, item and
 * imported rows, and loads a sheet's detail rows from one of two tables depending on whether the
 * sheet is approved. Each refresh method writes its results back into the DTO passed in, reading
 * null quantities and prices as zero. The scan and item refreshes can also copy barcode and dates
 * from the newest matching stock row. The three-argument import refresh first merges mapped
 * columns from a DataRow and then runs the same formulas as the one-argument import refresh.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Wsm;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UIAppService

    {
        /// <summary>
        /// sub_amt is read here but never set, so tax_amt depends on whatever sub_amt the row
        /// already carries.
        /// </summary>
        protected override void RefreshScanDetailDTO(RIDetailDTO d)
        {
            // Whole packages come from real_qty only, and this is decimal division with no
            // rounding: 25 / 12 gives 2.083…. A box_conn_qty of "0" forces 0, and a null spec
            // or a spec of 0 counts as 1.
            d.large_qty = d.box_conn_qty == "0" ? 0 : d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value); //整包数
            // total_qty here counts real_qty alone, while the import refreshes add send_qty to it.
            d.total_qty = d.real_qty.GetValueOrDefault(0);
            // sale_amt covers both real and sent quantities: sale_price 3, real_qty 10, send_qty 2
            // gives 3 * 12 = 36.
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) +
                d.send_qty.GetValueOrDefault(0));
            // Pulls the tax share out of a tax-inclusive amount: sub_amt 113 and tax 0.13 give 113
            // * 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);

            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) +
                    d.send_qty.GetValueOrDefault(0));
            // The sent quantity is valued at valid_price, not sale_price.
            d.send_amt = d.valid_price.GetValueOrDefault(0) * d.send_qty.GetValueOrDefault(0);

            // Price per package: valid_price 2.5 with spec 12 gives 30. A null spec counts as 1
            // here, but a spec of 0 gives 0, unlike large_qty, which treats 0 as 1.
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);

            // The setting is read on every call and counts as "0" when it is not set, so batch
            // data is filled only when it is "1".
            if (this.sysSetSrv.GetSystemValByVarId("item_batch_date", "0", true) == "1")
            {
                // Matches stock rows whose branch_no starts with the current branch number and
                // whose trimmed item_no equals the item's. The list is sorted newest valid_date
                // first, so id[0] is the batch that expires latest.
                var id = this.Repository.t_im_barcode_stock.Where(t => t.branch_no.Substring(0, 4) == _curBranchNo && t.item_no.Trim() == d.item_no.Trim())
                    .OrderByDescending(t => t.valid_date).ToList();
                //批次商品回填有效期和生产日期
                if (d.stock_type == "P" && id.Count > 0)
                {
                    // The three values all come from the same stock row, so barcode and dates
                    // always describe one batch.
                    d.item_barcode = id[0].item_barcode;
                    d.produce_date = id[0].produce_date;
                    d.valid_date = id[0].valid_date;
                }
            }
        }

        /// <summary>
        /// Uses the same formulas and batch lookup as RefreshScanDetailDTO. The only difference is
        /// that the dates are stored as "yyyy-MM-dd" strings.
        /// </summary>
        protected override void RefreshItemDTO(RIItemDTO d)
        {
            d.large_qty = d.box_conn_qty == "0" ? 0 : d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value); //整包数
            d.total_qty = d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) +
                d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);

            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) +
                d.send_qty.GetValueOrDefault(0));
            d.send_amt = d.valid_price.GetValueOrDefault(0) * d.send_qty.GetValueOrDefault(0);
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
            if (this.sysSetSrv.GetSystemValByVarId("item_batch_date", "0", true) == "1")
            {
                var id = this.Repository.t_im_barcode_stock.Where(t => t.branch_no.Substring(0, 4) == _curBranchNo && t.item_no.Trim() == d.item_no.Trim())
                    .OrderByDescending(t => t.valid_date).ToList();
                //批次商品回填有效期和生产日期
                if (d.stock_type == "P" && id.Count > 0)
                {
                    d.item_barcode = id[0].item_barcode;
                    // Convert.ToDateTime returns DateTime.MinValue for null, so a missing date
                    // becomes "0001-01-01".
                    d.produce_date = Convert.ToDateTime(id[0].produce_date).ToString("yyyy-MM-dd");
                    d.valid_date = Convert.ToDateTime(id[0].valid_date).ToString("yyyy-MM-dd");
                }
            }
        }

        /// <summary>
        /// Imported items are filtered with the same base where expressions as ordinary queries.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Unlike the scan refresh, this method computes sub_amt itself (valid_price 5 × real_qty
        /// 10 = 50). That line must stay before tax_amt, which reads it.
        /// </summary>
        protected override void RefreshImportDetailDTO(RIDetailDTO d)
        {
            d.large_qty = d.box_conn_qty == "0" ? 0 : d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value); //整包数
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) +
                d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            // Here total_qty includes the sent quantity: real_qty 10 and send_qty 2 give 12.
            d.total_qty = d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0);
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) +
                d.send_qty.GetValueOrDefault(0));
            d.send_amt = d.send_qty.GetValueOrDefault(0) * d.valid_price.GetValueOrDefault(0);
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }

        /// <summary>
        /// Each mapped column is copied from the import row by its dest name. Dest names not listed
        /// in the switch are ignored, and the derived fields are recomputed afterwards.
        /// </summary>
        protected override void RefreshImportDetailDTO(RIDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var colMap in columnMaps)
            {
                switch (colMap.dest)
                {
                    // If the same DTO receives several import rows, the quantities add up: rows
                    // holding 3 and 4 leave 7.
                    case "send_qty":
                        //数量先要累加
                        d.send_qty = d.send_qty.TryDec() + importData[colMap.source].TryDec();
                        break;
                    case "real_qty":
                        d.real_qty = d.real_qty.TryDec() + importData[colMap.source].TryDec();
                        break;
                    // Prices are overwritten, so the last row applied wins.
                    case "valid_price":
                        d.valid_price = importData[colMap.source].TryDec();
                        break;
                    case "orgi_price":
                        d.orgi_price = importData[colMap.source].TryDec();
                        break;
                    case "item_barcode":
                        // A barcode is taken only for batch items, meaning stock_type "P".
                        if (!string.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P"))
                            d.item_barcode = importData[colMap.source].TryStr();
                        break;
                    case "produce_date":
                        // Dates are taken for batch items, or for any item when IgnoreItemBatch()
                        // returns true.
                        if ((!string.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P")) || _ssSetSrv.IgnoreItemBatch())
                            d.produce_date = importData[colMap.source].TryDateTime();
                        break;
                    case "valid_date":
                        if ((!string.IsNullOrEmpty(d.stock_type) && d.stock_type.Equals("P")) || _ssSetSrv.IgnoreItemBatch())
                            d.valid_date = importData[colMap.source].TryDateTime();
                        break;
                }
            }
            // Same formulas as the one-argument RefreshImportDetailDTO, now applied to the merged
            // values. A change to one copy has to be made in the other as well.
            d.large_qty = d.box_conn_qty == "0" ? 0 : d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);  //整包数
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) +
                d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            d.orgi_amt = d.orgi_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) +
                d.send_qty.GetValueOrDefault(0));
            d.total_qty = d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0);
            d.send_amt = d.send_qty.GetValueOrDefault(0) * d.valid_price.GetValueOrDefault(0);
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }

        /// <summary>
        /// Sheets whose approve_flag is "1" are read from t_wm_sheet_detail_origin. All other
        /// sheets are read straight from t_wm_sheet_detail.
        /// </summary>
        public override List<t_wm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            var master = this.GetMaster(sheetNo);
            if (master.approve_flag == "1")
            {
                var origins = this.Repository.t_wm_sheet_detail_origin.Where(p => p.sheet_no == sheetNo).ToList();
                // Copies origin rows into new t_wm_sheet_detail objects field by field. A column
                // that is not listed here comes back with its default value for approved sheets.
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
                    item_barcode = d.item_barcode,
                    produce_date = d.produce_date,
                    valid_date = d.valid_date
                }).ToList();
            }
            else
            {
                // Rows are returned as the repository gives them, with no conversion.
                return this.Repository.t_wm_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
            }
        }

    }
}
