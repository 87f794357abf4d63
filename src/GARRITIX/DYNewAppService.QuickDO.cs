using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYNewAppService
    {
        /// <summary>
        /// The lines of the quick distribution sheet (DO) of an approved requisition: each requisition line with a
        /// quantity, at its price, with the receiving store's sale price (RefreshDIDetailPrice).
        /// </summary>
        private List<t_im_sheet_detail> CreateQuickDIDetail(t_im_sheet_master doMaster, List<t_pm_sheet_detail> details)
        {
            List<t_im_sheet_detail> lines = details.Where(d => d.real_qty.GetValueOrDefault() > 0).Select(d => new t_im_sheet_detail
            {
                sheet_no = doMaster.sheet_no,
                row_id = d.row_id,
                item_no = d.item_no,
                item_barcode = d.item_barcode,
                qty = d.real_qty,
                real_qty = d.real_qty,
                order_qty = d.real_qty,
                large_qty = d.large_qty,
                valid_price = d.valid_price,
                sale_price = d.sale_price,
                sub_amt = d.real_qty * d.valid_price,
                tax = d.tax,
                produce_date = d.produce_date,
                valid_date = d.valid_date,
                memo = d.memo
            }).ToList();
            if (lines.Any()) RefreshDIDetailPrice(doMaster, lines);
            return lines;
        }

        /// <summary>The columns the approval of the quick distribution sheet writes.</summary>
        private List<Expression<Func<t_im_sheet_master, object>>> GetDIMasterApproveProperties()
        {
            return new List<Expression<Func<t_im_sheet_master, object>>> { e => e.approve_flag, e => e.confirm_man, e => e.work_date };
        }
    }
}
