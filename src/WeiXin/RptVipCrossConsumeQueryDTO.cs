/*
 * Holds one report row; property names match the query's column aliases, such as vip_tel for
 * mobile. The nullable date and amount accept NULL columns.
 */
using System;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptVipCrossConsumeQueryDTO : Core.BaseReportDTO
    { 
        public string branch_no { get; set; } 
        public string branch_name { get; set; }
        public string vip_branch_no { get; set; }
        public string vip_branch_name { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string vip_tel { get; set; }
        public string flow_no { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? pay_amount { get; set; }
        public string pay_name { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string voucher_no { get; set; }
    }
}
