/*
 * Describes a t_im sheet header adding audit and order status, check_flag and md_flag to
 * BaseBusinessMaster. It also holds two approval groups, area_appr_ and other_appr_, each with a
 * date, flag and man. Other columns cover supcust_no, d_branch_no, db_no, order_man, pay_date,
 * reason_no, sale_way, package_list and voucher_no.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_sheet_master : BaseBusinessMaster
    {
        public DateTime? area_appr_date { get; set; }
        public string area_appr_flag { get; set; }
        public string area_appr_man { get; set; }
        public string audit_status { get; set; }
        public string check_flag { get; set; }
        public string d_branch_no { get; set; }
        public string db_no { get; set; }
        public string md_flag { get; set; }
        public string order_man { get; set; }
        public string order_status { get; set; }
        public DateTime? other_appr_date { get; set; }
        public string other_appr_flag { get; set; }
        public string other_appr_man { get; set; }
        /// <summary>
        /// package_list is a single string column. Nothing here defines its format.
        /// </summary>
        public string package_list { get; set; }
        public DateTime? pay_date { get; set; }
        public string reason_no { get; set; }
        public string sale_way { get; set; }
        public string supcust_no { get; set; }
        public string voucher_no { get; set; }
    }
}
