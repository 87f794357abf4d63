/*
 * Describes the header of a comb_split sheet that itself names one item_no and barcode with qty,
 * price and produce/valid dates. Beside these it holds branch, db_no, confirm_man, confirmFlag,
 * sheet_amt, trans_no and work_date.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_comb_split_master : BaseSheetMaster
    {
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string confirm_man { get; set; }
        /// <summary>
        /// confirmFlag is the only camel-case name here. By convention it maps to a column of
        /// exactly that spelling.
        /// </summary>
        public string confirmFlag { get; set; }
        public string db_no { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public decimal? price { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? qty { get; set; }
        public decimal? sheet_amt { get; set; }
        public string trans_no { get; set; }
        public DateTime? valid_date { get; set; }
        public DateTime? work_date { get; set; }
    }
}
