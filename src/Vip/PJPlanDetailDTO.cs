/*
 * Carries a plan head: number, name, memo, vip_type, period and operator. It also holds the paired
 * chk_ and send_ fields (acc and amt each, plus chk_cert) and the plan's rows as
 * PJPlanDetailCodeDTO.
 */
using System.Collections.Generic;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class PJPlanDetailDTO
    {
        public DateTime? begin_date { get; set; }
        public string chk_acc { get; set; }
        public decimal? chk_amt { get; set; }
        public string chk_cert { get; set; }
        /// <summary>
        /// This property has no initializer, so the list stays null until a caller assigns it.
        /// </summary>
        public List<PJPlanDetailCodeDTO> detail { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string oper_name { get; set; }
        public string plan_memo { get; set; }
        public string plan_name { get; set; }
        public string plan_no { get; set; }
        public string send_acc { get; set; }
        public decimal? send_amt { get; set; }
        public string vip_type { get; set; }
    }
}
