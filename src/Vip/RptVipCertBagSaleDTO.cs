/*
 * Holds one row of the certificate-bag sales report; each property name matches a column alias
 * produced by the report's select so results map by name.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipCertBagSaleDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string type_name { get; set; }
        public string certbags_id { get; set; }
        public string certbags_name { get; set; }
        public decimal? certbags_price { get; set; }
        /// <summary>
        /// Non-nullable, unlike the price, because the select returns sale_num directly from the
        /// flow row.
        /// </summary>
        public int sale_num { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_name { get; set; }
        public string sale_name { get; set; }
    }
}
