/*
 * Maps one row per sheet_no, holding its supcust_no and voucher_no as plain strings.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_pm_sheet_master_dx
    {
        [Key]
        public string sheet_no { get; set; }
        public string supcust_no { get; set; }
        public string voucher_no { get; set; }
    }
}
