/*
 * Describes one member row for the report as plain auto-properties. It holds identity and contact
 * strings, four nullable sale dates, and the branch, operation date and sales person tied to the
 * member.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipDevelopmentTransformationInfoDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string vip_sex { get; set; }
        public DateTime? birthday { get; set; }
        public string mobile { get; set; }
        public string live_place { get; set; }
        /// <summary>
        /// All four sale dates are nullable DateTime values, so any of them can be left empty
        /// instead of holding a placeholder date.
        /// </summary>
        public DateTime? saledate_one { get; set; }
        public DateTime? saledate_two { get; set; }
        public DateTime? saledate_three { get; set; }
        public DateTime? saledate_last { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
    }
}
