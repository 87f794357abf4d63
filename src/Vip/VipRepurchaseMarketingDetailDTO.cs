/*
 * Plain data holder for one plan's full detail. It holds dates, operator, check and send settings,
 * a nullable purchase_num, and two child lists: certificate rows in detail and branch/plan pairs
 * in jcdetail. Amounts and dates are nullable, so unset values stay null.
 */
using System.Collections.Generic;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipRepurchaseMarketingDetailDTO
    {
        public DateTime? begin_date { get; set; }
        /// <summary>
        /// The branches are held here as a single string, while jcdetail holds them as separate
        /// branch_no rows.
        /// </summary>
        public string branch_list { get; set; }
        public string chk_acc { get; set; }
        public decimal? chk_amt { get; set; }
        public string chk_cert { get; set; }
        public string chk_jc { get; set; }
        public List<VipRepurchaseMarketingCertDTO> detail { get; set; }
        public DateTime? end_date { get; set; }
        public List<VipRepurchaseMarketingJCDTO> jcdetail { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string oper_man_name { get; set; }
        public string plan_memo { get; set; }
        public string plan_name { get; set; }
        public string plan_no { get; set; }
        public decimal? purchase_num { get; set; }
        public string send_acc { get; set; }
        public decimal? send_amt { get; set; }
        public string vip_type { get; set; }
    }
}
