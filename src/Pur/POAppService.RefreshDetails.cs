/*
 * Turns purchase-order items into detail rows, recomputes each row's derived figures and returns
 * paged detail lists for a sheet. Convert2TDetailDTO copies item data into a fresh row, takes the
 * supplier from the item's main supplier when one matches, and leaves all quantities and amounts
 * at zero. The Refresh methods then derive large_qty, sub_amt, sale_total and tax_amt from
 * real_qty, send_qty, price, sale_price, spec and tax. The import overload first merges mapped
 * spreadsheet columns into the row, then does the same recalculation. GetDetails validates the
 * arguments, fetches the paged sheet rows with their total, and converts them through
 * GetDetailDTO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {
        protected override PODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Looks up the supplier whose number equals the item's main_supcust, keeping only its
            // number and name.
            IQueryable<PODetailDTO> q = this.Repository.t_bd_supcust_info.Where(c => c.supcust_no == item.main_supcust).Select(c => new PODetailDTO() { sup_name = c.sup_name, supcust_no = c.supcust_no });
            // Starts as an empty row, so when no supplier matches, its null fields let supcust_no
            // and sup_name fall back to the item's own values.
            PODetailDTO supcustinfo = new PODetailDTO();

            if (q != null && q.Any())
            {
                var l = q.ToList();
                if (l != null && l.Count > 0)
                {
                    // If several suppliers match, only the first is used.
                    supcustinfo = l[0];
                }
            }

            // Quantities and amounts start at zero and the memo empty. Brand and class names come
            // from separate lookups and stay null when no row matches.
            var d = new PODetailDTO()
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
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                large_qty = 0,
                real_qty = 0,
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                item_brandname = this.Repository.t_bd_item_brand.FirstOrDefault(p => p.item_brand == item.item_brand)?.item_brandname,
                place_name = item.place_name,
                item_clsname = this.Repository.t_bd_item_cls.FirstOrDefault(p => p.item_clsno == item.item_clsno)?.item_clsname,
                box_conn_qty = item.box_conn_qty,
                combine_sta = item.combine_sta,
                supcust_no = supcustinfo.supcust_no ?? item.supcust_no,
                sup_name = supcustinfo.sup_name ?? item.sup_name,
                purchase_spec = item.purchase_spec,
                product_area = item.product_area,
                package_ratio = item.package_ratio,
                measure_flag = this.Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item.item_no).measure_flag,
                item_englishname = item.item_englishname
            };
            return d;
        }

        /// <summary>
        /// large_qty is real_qty divided by spec, with spec taken as 1 when null, so 24 units at
        /// spec 12 give 2. tax_amt treats sub_amt as tax-inclusive: price 11.3, qty 10 and tax 0.13
        /// give sub_amt 113 and tax_amt 113 × 0.13 / 1.13 = 13. sale_total counts sent quantity as
        /// well as real quantity.
        /// </summary>
        protected override void RefreshScanDetailDTO(PODetailDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = ((d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0))); //税额    
        }

        /// <summary>
        /// Uses the same formulas as RefreshScanDetailDTO, applied to an item row instead of a
        /// detail row.
        /// </summary>
        protected override void RefreshItemDTO(POItemDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = ((d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0))); //税额             
        }

        /// <summary>
        /// Same as the scan recalculation, except that a box_conn_qty of the string "0" forces
        /// large_qty to 0 instead of dividing by spec.
        /// </summary>
        protected override void RefreshImportDetailDTO(PODetailDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            }
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = ((d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0))); //税额 
        }

        protected override void RefreshImportDetailDTO(PODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only the send_qty, real_qty and price destinations are handled; any other mapped
            // column is ignored.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "send_qty":
                        // Quantities are added to the row's current value, so several import lines
                        // for one row add up: 5 then 3 give 8.
                        d.send_qty = d.send_qty.TryDec() + importData[map.source].TryDec();
                        break;
                    case "real_qty":
                        d.real_qty = d.real_qty.TryDec() + importData[map.source].TryDec();
                        break;
                    case "price":
                        // Price replaces the previous value rather than accumulating, so the last
                        // mapped price wins.
                        d.price = importData[map.source].TryDec();
                        break;
                }
            }

            // 重算一次
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            }

            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = ((d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0))); //税额 
        }

        /// <summary>
        /// 获取单据列表
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <param name="branchNo">部门号，获取价格用</param>
        /// <returns>单据列表</returns>
        public List<PODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // sheetNo is required. pageIndex must be zero or more and pageSize more than zero when
            // given; either may be left null.
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<PODetailDTO> lResult = new List<PODetailDTO>();

            // Returns the sheet's rows for the requested page and sets total through the out
            // parameter.
            IQueryable<t_pm_sheet_detail> lDetail = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var details = GetDetailDTO(lDetail, branchNo);

            if (details != null && details.Any())
            {
                lResult.AddRange(details);
            }

            return lResult;
        }

        public List<PODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<PODetailDTO> lResult = new List<PODetailDTO>();

            // The sort and direction are passed to the query here and applied again below.
            IQueryable<t_pm_sheet_detail> lDetail = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var details = GetDetailDTO(lDetail, branchNo);

            if (details != null && details.Any())
            {
                lResult.AddRange(details);
            }

            // OrderByDetailDTOList takes the list, then the sort key, then the direction, one call
            // at a time, and sorts the converted rows in memory.
            lResult = OrderByDetailDTOList(lResult)(sort)(asc);
            return lResult;
        }

    }
}
