/*
 * Describes a check-record line with item_no, item_barcode, row_id and three nullable quantities,
 * c_qty, f_qty and m_qty, on top of BaseSheetDetail.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_checkrecord_detail : BaseSheetDetail
    {
        public decimal? c_qty { get; set; }
        public decimal? f_qty { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public decimal? m_qty { get; set; }
        public decimal? row_id { get; set; }
    }
}
