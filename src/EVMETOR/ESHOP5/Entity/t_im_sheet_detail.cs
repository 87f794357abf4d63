using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_sheet_detail : BaseBusinessDetail
    {
        public string barcode { get; set; }
        public string db_no { get; set; }
        public string item_barcode { get; set; }
        public decimal? large_qty { get; set; }
        public string memo { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public decimal? num3 { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? orgi_price { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal? price { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? qty { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? recive_qty { get; set; }
        public string rowid { get; set; }
        public decimal? s_qty { get; set; }
        public string s_scale { get; set; }
        public string s_unit_no { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? tax { get; set; }
        /// <summary>
        /// The sheet type is the master's (t_im_sheet_master.trans_no); the table has no such column, since the reports
        /// join master and detail and name trans_no unqualified. Set by the quick DI receipt, not stored.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string trans_no { get; set; }
        public DateTime? valid_date { get; set; }
        public decimal? valid_price { get; set; }
    }
}
