/*
 * Holds one row of a VIP card report, with branch, card, holder and status as text and a remaining
 * amount, on top of the BaseReportDTO fields.
 */
using System;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipResidualAmountQueryDetailsDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string card_type { get; set; }
        public string vip_name { get; set; }
        public string card_status { get; set; }
        /// <summary>
        /// Nullable, so a row can carry no amount at all, which is distinct from zero.
        /// </summary>
        public Decimal? residual_amt { get; set; }
    }
}
