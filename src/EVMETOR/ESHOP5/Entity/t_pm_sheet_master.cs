/*
 * Describes a pm sheet header adding audit and order status, d_branch_no, db_no, supcust_no,
 * order_man, sale_way and voucher_no to BaseBusinessMaster. It also holds paid_amt with pay_date,
 * valid_date and the modified_id and modified_date pair.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_pm_sheet_master : BaseBusinessMaster
    {
        public string audit_status { get; set; }
        public string d_branch_no { get; set; }
        public string db_no { get; set; }
        public DateTime? modified_date { get; set; }
        public string modified_id { get; set; }
        public string order_man { get; set; }
        public string order_status { get; set; }
        public decimal? paid_amt { get; set; }
        public DateTime? pay_date { get; set; }
        public string sale_way { get; set; }
        public string supcust_no { get; set; }
        public DateTime? valid_date { get; set; }
        public string voucher_no { get; set; }
    }
}
