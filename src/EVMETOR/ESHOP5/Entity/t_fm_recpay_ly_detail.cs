/*
 * Adds to BaseSheetDetail a sale line per item and branch: sale_qty, sale_amount, ac_amount,
 * sup_ly_amount with its sup_ly_rate, tax, num1, num2 and oper_date.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_recpay_ly_detail : BaseSheetDetail
    {
        public decimal? ac_amount { get; set; }
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public DateTime? oper_date { get; set; }
        public string other1 { get; set; }
        public decimal? row_id { get; set; }
        public decimal? sale_amount { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sup_ly_amount { get; set; }
        /// <summary>
        /// sup_ly_rate and sup_ly_amount are both stored; no property here derives one from the
        /// other.
        /// </summary>
        public decimal? sup_ly_rate { get; set; }
        public decimal? tax { get; set; }
    }
}
