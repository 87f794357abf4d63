/*
 * Sheet header deriving from BaseBusinessMaster. It adds the strings audit_status and
 * order_status, the payment columns paid_amt, pay_date and pay_way, the discount columns dis_amt
 * and discount, the modified_id and modified_date pair, and several codes. Every value type is
 * nullable.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_wm_sheet_master : BaseBusinessMaster
    {
        public string audit_status { get; set; }
        public string car_id { get; set; }
        public string db_no { get; set; }
        public DateTime? delivery_date { get; set; }
        public decimal? dis_amt { get; set; }
        public decimal? discount { get; set; }
        public DateTime? modified_date { get; set; }
        public string modified_id { get; set; }
        public string order_man { get; set; }
        public string order_status { get; set; }
        public string other { get; set; }
        public string other1 { get; set; }
        public decimal? paid_amt { get; set; }
        public DateTime? pay_date { get; set; }
        public string pay_way { get; set; }
        public string SeasonalOrder { get; set; }
        public string supcust_no { get; set; }
        public DateTime? valid_date { get; set; }
        public string voucher_no { get; set; }
    }
}
