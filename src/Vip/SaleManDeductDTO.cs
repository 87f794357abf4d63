/*
 * A salesperson's deduction setting: the branch numbers, the detail tiers and the master entity
 * rows, with sale_id, flag, memo and min_sale.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SaleManDeductDTO
    {
        public List<string> branchNoList { get; set; }
        public List<SaleManDeductDetailDTO> deduct_detail { get; set; }
        public List<t_vip_saleman_deduct_set> deduct_master { get; set; }
        public string flag { get; set; }
        public string memo { get; set; }
        public decimal? min_sale { get; set; }
        public string sale_id { get; set; }
    }
}
