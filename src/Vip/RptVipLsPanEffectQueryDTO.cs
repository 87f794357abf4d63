/*
 * Holds one row of the VIP plan gift certificate report. Each property name matches a column
 * selected by the plan effect query; the money and date properties are nullable.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipLsPanEffectQueryDTO : BaseReportDTO
    {
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string card_id { set; get; }
        public string card_no { set; get; }
        public string card_type { set; get; }
        public string giftcert_no { set; get; }
        public string cert_code { set; get; }
        public decimal? gift_money { set; get; }
        public DateTime? begin_date { set; get; }
        public DateTime? end_date { set; get; }
        public DateTime? oper_date { set; get; }
    }
}
