/*
 * One report row per card record. It holds the card and member, two branch pairs
 * (oper_branch_no/oper_branch_name and branch_no/branch_name), the operation type, operator,
 * ope_date and flow number, consum_amt, and the text fields oper_des and memo.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveComsumQueryDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string card_type { get; set; }
        public string oper_branch_no { get; set; }
        public string oper_branch_name { get; set; }
        public string oper_type { get; set; }
        public string oper_name { get; set; }
        public DateTime? ope_date { get; set; }
        public string flow_no { get; set; }
        public decimal? consum_amt { get; set; }
        public string oper_des { get; set; }
        public string memo { get; set; }
        public string vip_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
}
