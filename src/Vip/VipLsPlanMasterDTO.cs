/*
 * Plain data holder for a plan master row. Because it derives from BaseReportDTO, it can also
 * serve as a report row. It holds the plan's flags, dates and operators, plus three child lists:
 * branches, send certificates and statistics certificates. Each child type repeats plan_no, which
 * ties its rows back to this plan. None of the lists is set here, so each one stays null until it
 * is filled.
 */
using System.Collections.Generic;
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipLsPlanMasterDTO : BaseReportDTO
    {
        public string approve_flag { get; set; }
        public DateTime? begin_date { get; set; }
        public string branch_flag { get; set; }
        public List<VipLsPlanBranchDTO> branchs { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string plan_memo { get; set; }
        public string plan_name { get; set; }
        public string plan_no { get; set; }
        public List<VipLsSendCertDTO> send_certs { get; set; }
        public List<VipLsStatisticsCertDTO> statistics_certs { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        /// <summary>
        /// This is nullable, so a plan with no recorded count keeps null and not zero.
        /// </summary>
        public decimal? usedcert_num { get; set; }
        public string vip_type { get; set; }
    }
}
