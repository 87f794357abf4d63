/*
 * Describes a price rule line adding item_no, price_type, baseprice_type, oper_type, oper_code,
 * compute_sign, compute_val, dec_num, lastnum_type and memo to BaseSheetDetail.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_pc_price_auto_detail : BaseSheetDetail
    {
        public string baseprice_type { get; set; }
        public string compute_sign { get; set; }
        /// <summary>
        /// compute_val is the only non-nullable numeric here, so it reads 0 when unset. Entity
        /// Framework fails to load a row whose column holds null.
        /// </summary>
        public decimal compute_val { get; set; }
        public decimal? dec_num { get; set; }
        public string item_no { get; set; }
        public string lastnum_type { get; set; }
        public string memo { get; set; }
        public string oper_code { get; set; }
        public string oper_type { get; set; }
        public string price_type { get; set; }
        public decimal? row_id { get; set; }
    }
}
