/*
 * Full view of a plan: name, memo, dates, operator with name, and member type. It also holds the
 * chk_ and send_ settings and three child lists: coupon lines in detail, projects and stored. All
 * the values are nullable or reference types, so any field left unset stays null.
 */
using System.Collections.Generic;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CompleteMaterialPlanDetailDTO
    {
        public DateTime? begin_date { get; set; }
        public string chk_acc { get; set; }
        public decimal? chk_amt { get; set; }
        public string chk_cert { get; set; }
        public string chk_stored { get; set; }
        /// <summary>
        /// The list is not created here, so it stays null until a caller sets it; code that reads
        /// it must allow for null.
        /// </summary>
        public List<CompleteMaterialPlanCertDTO> detail { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string oper_man_name { get; set; }
        public string plan_memo { get; set; }
        public string plan_name { get; set; }
        public string plan_no { get; set; }
        public List<CompleteMaterialPlanProjectDTO> projects { get; set; }
        public string send_acc { get; set; }
        public decimal? send_amt { get; set; }
        public string send_type { get; set; }
        public List<CompleteMaterialPlanStoredDTO> stored { get; set; }
        public string vip_type { get; set; }
    }
}
