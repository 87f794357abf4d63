using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class MDAppService
    {
        /// <summary>The open requisitions (DY) a transfer can be made from, whose number or memo holds the query text.</summary>
        private IQueryable<MDVoucherNoDTO> imVoucherNoPQueryable(string query)
        {
            return SheetNoLists.PmVouchers<MDVoucherNoDTO>(Repository, "DY", query);
        }

        /// <summary>The open transfer requests (AP) a transfer can be made from.</summary>
        private IQueryable<MDVoucherNoDTO> imVoucherNoIQueryable(string query)
        {
            return SheetNoLists.ImVouchers<MDVoucherNoDTO>(Repository, query);
        }

        private List<object> Convert2SheetNoDTO1(IQueryable<t_im_sheet_master> masters)
        {
            return SheetNoLists.Of<GARRITIXSheetNoDTO1>(Repository, masters);
        }

        private List<object> Convert2SheetNoDYDTO(IQueryable<t_pm_sheet_master> masters)
        {
            return SheetNoLists.Of<GARRITIXSheetNoDTO1>(Repository, masters);
        }

        private List<object> Convert2SheetNoPIDTO(IQueryable<t_pm_sheet_master> masters)
        {
            return SheetNoLists.OfPI(Repository, masters);
        }

        /// <summary>
        /// The lines of the quick receipt (DI) of an approved transfer: each line with a quantity, as sent, at the
        /// transfer's price, with the receiving branch's sale price (RefreshDIDetailPrice).
        /// </summary>
        private List<t_im_sheet_detail> CreateQuickDIDetail(t_im_sheet_master diMaster, List<t_im_sheet_detail> details)
        {
            List<t_im_sheet_detail> lines = details.Where(d => d.real_qty.GetValueOrDefault() > 0).Select(d => new t_im_sheet_detail
            {
                sheet_no = diMaster.sheet_no,
                row_id = d.row_id,
                item_no = d.item_no,
                item_barcode = d.item_barcode,
                qty = d.real_qty,
                real_qty = d.real_qty,
                large_qty = d.large_qty,
                valid_price = d.valid_price,
                price = d.price,
                sale_price = d.sale_price,
                sub_amt = d.real_qty * d.valid_price,
                tax = d.tax,
                produce_date = d.produce_date,
                valid_date = d.valid_date,
                memo = d.memo
            }).ToList();
            if (lines.Any()) RefreshDIDetailPrice(diMaster, lines);
            return lines;
        }

        /// <summary>The columns the approval of a quick receipt writes.</summary>
        private List<Expression<Func<t_im_sheet_master, object>>> GetDIMasterApproveProperties()
        {
            return new List<Expression<Func<t_im_sheet_master, object>>> { e => e.approve_flag, e => e.confirm_man, e => e.work_date };
        }
    }
}
