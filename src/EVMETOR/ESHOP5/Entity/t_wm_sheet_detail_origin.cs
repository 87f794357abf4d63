/*
 * Row keyed by a code-supplied flow_id. Apart from item_no, row_id and sheet_no, each column
 * repeats a column of the same name and type in t_wm_sheet_detail. The two classes share no base,
 * and neither copies values into the other, so their rows change independently. row_id is a
 * nullable decimal, not an integer.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_wm_sheet_detail_origin
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public decimal flow_id { get; set; }
        public decimal? come_num { get; set; }
        public decimal? cost_price { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public decimal? large_qty { get; set; }
        public string memo { get; set; }
        public string memo1 { get; set; }
        public string memo2 { get; set; }
        public decimal? num1 { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? orgi_price { get; set; }
        public decimal? package_ratio { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? row_id { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? send_qty { get; set; }
        public string sheet_no { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? tax { get; set; }
        public DateTime? valid_date { get; set; }
        public decimal? valid_price { get; set; }
    }
}
