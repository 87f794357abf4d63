/*
 * Keeps one row per supcust_no: contact and tax details, bank account fields, credit, backup and
 * discount amounts, checkout settings, a class code and many text flags. Nullable decimals can
 * leave an amount unset, while the int and bool members always carry a value, 0 or false when
 * never assigned.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_supcust_info
    {
        [Key]
        public string supcust_no { get; set; }
        public string acc_level { get; set; }
        public decimal? backup_amt { get; set; }
        public string branch_grant { get; set; }
        public string autocreate_flag { get; set; }
        /// <summary>
        /// check_out_date and check_out_day are not nullable, so an unset value is stored as 0
        /// rather than null.
        /// </summary>
        public int check_out_date { get; set; }
        public int check_out_day { get; set; }
        public string check_out_flag { get; set; }
        public decimal? credit_amt { get; set; }
        public decimal? discount { get; set; }
        /// <summary>
        /// IS_CUST is a plain bool, so it is false unless set.
        /// </summary>
        public bool IS_CUST { get; set; }
        public string mobile { get; set; }
        public string oper_id { get; set; }
        public string order_flag { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string pay_flag { get; set; }
        /// <summary>
        /// po_cycle is nullable, unlike the two check_out ints above.
        /// </summary>
        public int? po_cycle { get; set; }
        public string py_code { get; set; }
        public string sale_way { get; set; }
        public string sale_way_name { get; set; }
        public string shopcard { get; set; }
        public string sub_no { get; set; }
        public string sup_acct_back { get; set; }
        public string sup_acct_name { get; set; }
        public string sup_acct_no { get; set; }
        public string sup_addr { get; set; }
        public string sup_fax { get; set; }
        public string sup_man { get; set; }
        public string sup_name { get; set; }
        public string sup_tax_no { get; set; }
        public string sup_tel { get; set; }
        public string sup_type { get; set; }
        /// <summary>
        /// supcust_clsno is text, like the key of t_bd_supcust_cls.
        /// </summary>
        public string supcust_clsno { get; set; }
        public string supcust_flag { get; set; }
        public string trans_flag { get; set; }
        public string vip_bind_type { get; set; }
    }
}
