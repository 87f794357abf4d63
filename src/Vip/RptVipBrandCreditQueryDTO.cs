/*
 * A report row per branch: grant_amt, consum_amt and remain_amt, the grant type and a begin–end
 * period. remain_amt is stored as given; this class computes nothing from the other two amounts.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipBrandCreditQueryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? grant_amt { get; set; }
        public decimal? consum_amt { get; set; }
        public decimal? remain_amt { get; set; }
        public string grant_type { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
    }
}
