/*
 * Holds card, member, branch and point-amount fields with no logic of its own, extending
 * BaseReportDTO. All numeric fields are nullable decimals, so an absent value stays null rather
 * than becoming 0.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptScoreQueryDTO : BaseReportDTO
    {
        public string card_no{ get; set;}
        public string vip_name{ get; set;}
        public decimal? acc_num{ get; set;}
        public decimal? accXFJF { get; set; }
        public decimal? accJFJL { get; set; }
        public decimal? accQDJF { get; set; }
        public decimal? dec_num{ get; set;}
        public decimal? now_acc_num{ get; set;}
        public decimal? consum_amt{ get; set;}
        public string card_id{ get; set;}
        public string type_name{ get; set;}
        public string branch_no{ get; set;}
        public string branch_name{ get; set;}
        public string mobile{ get; set;}
    }
}
