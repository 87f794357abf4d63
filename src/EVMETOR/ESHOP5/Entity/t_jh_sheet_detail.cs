/*
 * Describes a jh sheet line that carries its own branch_no, d_branch_no, package_no and
 * voucher_no, plus order_qty, real_qty, org_real_qty and large_qty. Nothing in this class ties
 * those branch values to its header, so lines of one sheet can name different branches.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_jh_sheet_detail : BaseSheetDetail
    {
        public string branch_no { get; set; }
        public string d_branch_no { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public decimal? large_qty { get; set; }
        public string memo { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? org_real_qty { get; set; }
        public string package_no { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? row_id { get; set; }
        public DateTime? valid_date { get; set; }
        public string voucher_no { get; set; }
    }
}
