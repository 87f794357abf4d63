/*
 * Holds one row of the card change query, with property names matching the select's column
 * aliases; the numeric members are nullable so NULL column values can be carried.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipCardChangeQueryDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string type_name { get; set; }
        public string oper_des { get; set; }
        public string new_cardno { get; set; }
        public string vip_name { get; set; }
        /// <summary>
        /// Holds the yyyy-mm-dd text produced by the query, not a DateTime.
        /// </summary>
        public string oper_date { get; set; }
        public string branch_name { get; set; }
        public decimal? consum_amt { get; set; }
        public int? consum_count { get; set; }
        public decimal? dec_num { get; set; }
        public decimal? acc_num { get; set; }
    }
}
