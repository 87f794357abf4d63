/*
 * A report row per card: card type, id, number and status, the member's name and mobile, acc_num,
 * real_num, dec_num, last_num and valid_amt, the last and operation dates, the check flag and
 * items, pay_name and branch. It matches RptSpecSaveSendQueryDTO field for field, but the two are
 * separate classes, so changing one leaves the other as it is.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveComsumSaveQueryDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public decimal? acc_num { get; set; }
        public decimal? real_num { get; set; }
        public decimal? dec_num { get; set; }
        public decimal? valid_amt { get; set; }
        public decimal? last_num { get; set; }
        public DateTime? last_date { get; set; }
        public string check_flag { get; set; }
        public string check_items { get; set; }
        public string pay_name { get; set; }
        public DateTime? ope_date { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string card_status { get; set; }
        public string mobile { get; set; }
    }
}
