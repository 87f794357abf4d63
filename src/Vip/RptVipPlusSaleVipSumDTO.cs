/*
 * A report row per member card. It holds the card type and name, the member's contact fields,
 * operator, salesman and branch, sale_money and oper_date, with sale_count and day_notconsume as
 * nullable ints.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleVipSumDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public string type_name { get; set; }
        public decimal? sale_money { get; set; }
        public int? sale_count { get; set; }
        /// <summary>
        /// Being an int?, day_notconsume stays null when no value is given, which is not the same
        /// as 0.
        /// </summary>
        public int? day_notconsume { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public DateTime? birthday { get; set; }
        public string vip_add { get; set; }
        public string vip_tel { get; set; }
        public string mobile { get; set; }
        public string oper_name { get; set; }
        public string sale_name { get; set; }
        public string branch_name { get; set; }
        public DateTime? oper_date { get; set; }
    }
}
