/*
 * A report row per member purchase. It holds the card type and type name, the card and the
 * member's contact fields, operator, flow number and branch, and sale_money and sale_qty with two
 * dates.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleVipDetailDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public string type_name { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_qty { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        /// <summary>
        /// birthday is a DateTime? here, while RptVipInfoQueryDTO keeps it as a string.
        /// </summary>
        public DateTime? birthday { get; set; }
        public string vip_add { get; set; }
        public string vip_tel { get; set; }
        public string mobile { get; set; }
        public string oper_name { get; set; }
        public string flow_no { get; set; }
        public string branch_name { get; set; }
        public DateTime? oper_dtdate { get; set; }
    }
}
