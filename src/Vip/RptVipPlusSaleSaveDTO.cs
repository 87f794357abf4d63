/*
 * A report row per plus sale record. It holds the card and member with mobile, flow and branch,
 * sale_amt and real_amt, the plus code and name, operator and salesman, the begin–end period and a
 * memo.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleSaveDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string mobile { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? real_amt { get; set; }
        public string memo { get; set; }
        public string plus_no { get; set; }
        public string plus_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        /// <summary>
        /// return_flowno is a string kept apart from flow_no; each field is filled on its own.
        /// </summary>
        public string return_flowno { get; set; }
    }
}
